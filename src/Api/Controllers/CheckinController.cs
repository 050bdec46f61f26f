/*
 * Starts a workspace checkin, reports its status and creates a shelveset, each by passing the
 * route's workspace name and the bound body to the injected IBaseCommandsApi. GET and POST on the
 * same checkin route are told apart only by the HTTP verb.
 */
using Microsoft.AspNetCore.Mvc;
using Codice.Client.Api.Model;
using Codice.Client.Api.Operations;

namespace Codice.Client.Api.Controllers
{
    [Route("api/v1/wkspaces/{wkName}")]
    public class CheckinController : ControllerBase
    {
        protected IBaseCommandsApi mBaseCommands;

        /// <summary>
        /// ASP.NET Core's dependency injection supplies the command layer, and the controller keeps
        /// no other state.
        /// </summary>
        public CheckinController(IBaseCommandsApi baseCommands) 
        { 
            mBaseCommands = baseCommands;
        }

        [Route("checkin")]
        [HttpGet]
        public OperationStatus GetCheckinStatus([FromRoute] string wkName)
        {
            return mBaseCommands.GetCheckinStatus(wkName);
        }

        [Route("checkin")]
        [HttpPost]
        public OperationStatus Checkin(
            [FromRoute] string wkName,
            [FromBody] CheckinData checkinData)
        {
            return mBaseCommands.Checkin(wkName, checkinData);
        }

        [Route("shelvesets")]
        [HttpPost]
        public OperationStatus CreateShelveset(
            [FromRoute] string wkName,
            [FromBody] ShelveCreateData shelveCreateData)
        {
            return mBaseCommands.CreateShelveset(wkName, shelveCreateData);
        }
    }
}
