using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Codice.Client.Api.Attributes
{
    /// <summary>
    /// Answers 400 when a [FromBody] parameter of the action is null. An empty or "null" body
    /// leaves no entry at all in ActionArguments, so a missing entry counts as null too.
    /// </summary>
    public class CheckForNullParametersAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            foreach (ParameterDescriptor parameter in context.ActionDescriptor.Parameters)
            {
                if (!IsBodyParameter(parameter))
                    continue;

                object value;
                if (context.ActionArguments.TryGetValue(parameter.Name, out value) && value != null)
                    continue;

                context.Result = ExceptionsBuilder.BuildBadRequestError(
                    "The request body for parameter '{0}' is missing or null.", parameter.Name);
                return;
            }
        }

        static bool IsBodyParameter(ParameterDescriptor parameter)
        {
            return parameter.BindingInfo != null
                && parameter.BindingInfo.BindingSource == BindingSource.Body;
        }
    }
}
