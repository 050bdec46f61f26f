/*
 * Response model for a workspace, copied from a WorkspaceInfo.
 */
using Codice.CM.Common;
using System;
using System.ComponentModel.DataAnnotations;

namespace Codice.Client.Api.Model
{
    public class ApiWorkspace
    {
        [Required]
        public string Name { get; set; }
        public Guid Guid { get; set; }
        public string Path { get; set; }
        public string MachineName { get; set; }

        public ApiWorkspace()
        {
            // A fresh random id is generated for each workspace built this way.
            Guid = Guid.NewGuid();
            Name = null;
            Path = null;
            MachineName = null;
        }

        public ApiWorkspace(WorkspaceInfo wkInfo)
        {
            // A null info leaves Guid at Guid.Empty and the strings null, since this constructor
            // does not run the parameterless one.
            if (wkInfo == null)
                return;
            Guid = wkInfo.Id;
            MachineName = wkInfo.ClientMachine;
            Name = wkInfo.Name;
            Path = wkInfo.ClientPath;
        }
    }
}
