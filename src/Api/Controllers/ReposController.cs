/*
 * Manages repositories over HTTP: list, fetch, create, rename and delete, each through the
 * injected IBaseCommandsApi and a static org resolver. Creation picks a command overload by
 * whether the body names a server, and it normalizes that server first. A null result from create
 * or rename becomes a server error.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Codice.Client.Common;
using Codice.Client.Api.Model;
using Codice.Client.Api.Exceptions;
using Codice.Client.Api.Attributes;
using Codice.CM.Common;

namespace Codice.Client.Api.Controllers
{
    [Route("api/v1/repos")]
    public class ReposController : ControllerBase
    {
        static IUnityOrgResolver mUnityOrgResolver = CmConnection.Get().UnityOrgResolver;

        protected IBaseCommandsApi mBaseCommands;

        public ReposController(IBaseCommandsApi baseCommands) 
        { 
            mBaseCommands = baseCommands;
        }

        [HttpGet()]
        [Route("")]
        public List<ApiRepository> Get()
        {
            return mBaseCommands.GetAllRepositories();
        }

        [HttpGet()]
        [Route("{repName}")]
        public ApiRepository Get([FromRoute] string repName)
        {
            return mBaseCommands.GetRepository(repName, mUnityOrgResolver);
        }

        [HttpPost()]
        [Route("")]
        [ValidateModelState]
        [CheckForNullParameters]
        public ActionResult<ApiRepository> Create([FromBody] ApiRepository inputData)
        {
            Model.ApiRepository repository = DoCreateRepository(inputData, mUnityOrgResolver);

            if (repository != null)
                return repository;

            // The {1} placeholder is added only when a server was given, so both arguments can
            // always be passed: Name "docs" with no server reads "Unable to create repository
            // docs".
            string extraMessage = "Unable to create repository {0}";

            if (!string.IsNullOrEmpty(inputData.Server))
                extraMessage += " on server {1}";

            // By now Server holds the resolved value that DoCreateRepository wrote back, so the
            // message shows that value and not the raw input.
            return ExceptionsBuilder.BuildServerError(extraMessage, inputData.Name, inputData.Server);
        }

        [HttpPut()]
        [Route("{oldName}")]
        [ValidateModelState]
        [CheckForNullParameters]
        public ActionResult<ApiRepository> Rename([FromRoute] string oldName,
                                                   [FromBody] ApiRepository repository)
        {
            // The old name comes from the route and the new one from the body's Name.
            ApiRepository result = mBaseCommands.RenameRepository(
                oldName, repository.Name, mUnityOrgResolver);

            if (result == null)
                return ExceptionsBuilder.BuildServerError(
                    "Unable to rename repository '{0}' to '{1}'", oldName, repository.Name);

            return result;
        }

        [HttpDelete()]
        [Route("{repName}")]
        public IActionResult Remove([FromRoute] string repName)
        {
            // The repository is fetched first, and its returned Name, not the route value, is what
            // gets removed.
            ApiRepository apiRepository = Get(repName);

            mBaseCommands.RemoveRepository(apiRepository.Name, mUnityOrgResolver);

            return NoContent();
        }

        Model.ApiRepository DoCreateRepository(
            Model.ApiRepository inputData,
            CM.Common.IUnityOrgResolver unityOrgResolver)
        {
            // With no server given, creation goes through the org-resolver overload.
            if (string.IsNullOrEmpty(inputData.Server))
                return mBaseCommands.CreateRepository(inputData.Name, unityOrgResolver);

            // The normalized server replaces the user's input on inputData itself before the
            // server-specific overload runs.
            inputData.Server = ResolveServer.FromUserInput(
                inputData.Server, unityOrgResolver);

            return mBaseCommands.CreateRepository(inputData.Name, inputData.Server);
        }
    }
}
