/*
 * Turns error messages into JSON ActionResults whose body carries the message and code and whose
 * HTTP status matches that code. The three public builders differ only in the code they pass: 404,
 * 400 or 500.
 */
using System;
using Microsoft.AspNetCore.Mvc;

using Codice.Client.Api.Model;

namespace Codice.Client.Api
{
    internal static class ExceptionsBuilder
    {
        internal static ActionResult BuildNotFoundError(NotFoundException e)
        {
            // The exception message is passed as an argument to a "{0}" template, so braces inside
            // it are not read as format placeholders.
            return BuildNotFoundError("{0}", e.Message);
        }

        internal static ActionResult BuildNotFoundError(string message, params object[] args)
        {
            return BuildException(
                404,
                message,
                args);
        }

        internal static ActionResult BuildBadRequestError(string message, params object[] args)
        {
            return BuildException(
                400,
                message,
                args);
        }

        internal static ActionResult BuildServerError(string message, params object[] args)
        {
            return BuildException(
                500,
                message,
                args);
        }

        static ActionResult BuildException(
            int statusCode,
            string message,
            params object[] args)
        {
            return new JsonResult(
                new ErrorResponse
                {
                    Message = String.Format(message, args),
                    Code = statusCode
                })
            {
                StatusCode = statusCode
            };
        }
    }
}
