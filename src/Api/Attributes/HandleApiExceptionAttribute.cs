using Microsoft.AspNetCore.Mvc.Filters;

using Codice.Client.Api.Exceptions;

namespace Codice.Client.Api.Attributes
{
    /// <summary>
    /// Global filter: an exception thrown by an action becomes a JSON ErrorResponse with the
    /// matching status code instead of propagating to the host.
    /// </summary>
    public class HandleApiExceptionAttribute : ExceptionFilterAttribute
    {
        public override void OnException(ExceptionContext context)
        {
            context.Result = ExceptionResultMapper.GetResult(context.Exception);
            context.ExceptionHandled = true;
        }
    }
}
