using System;
using Microsoft.AspNetCore.Mvc;

namespace Codice.Client.Api.Exceptions
{
    /// <summary>
    /// Turns an exception that escaped a controller action into the JSON error sent to the client:
    /// 404 for NotFoundException and its subclasses, 500 for anything else.
    /// </summary>
    internal static class ExceptionResultMapper
    {
        internal static ActionResult GetResult(Exception e)
        {
            if (e is NotFoundException)
                return ExceptionsBuilder.BuildNotFoundError((NotFoundException)e);

            return ExceptionsBuilder.BuildServerError("{0}", e.Message);
        }
    }
}
