using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Codice.Client.Api.Attributes
{
    /// <summary>
    /// Answers 400 when model binding or validation failed, with all the error messages joined in
    /// the ErrorResponse message.
    /// </summary>
    public class ValidateModelStateAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            if (context.ModelState.IsValid)
                return;

            context.Result = ExceptionsBuilder.BuildBadRequestError(
                "{0}", GetErrorMessages(context.ModelState));
        }

        static string GetErrorMessages(ModelStateDictionary modelState)
        {
            List<string> messages = new List<string>();

            foreach (ModelStateEntry entry in modelState.Values)
            {
                foreach (ModelError error in entry.Errors)
                    messages.Add(GetErrorMessage(error));
            }

            return string.Join(" ", messages);
        }

        /// <summary>
        /// Binding errors may carry only an exception and no message.
        /// </summary>
        static string GetErrorMessage(ModelError error)
        {
            if (!string.IsNullOrEmpty(error.ErrorMessage))
                return error.ErrorMessage;

            if (error.Exception != null)
                return error.Exception.Message;

            return INVALID_VALUE_MESSAGE;
        }

        const string INVALID_VALUE_MESSAGE = "The request contains an invalid value.";
    }
}
