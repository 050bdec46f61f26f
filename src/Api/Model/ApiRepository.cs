/*
 * Response model for a repository, copied from a RepositoryInfo, with its owner wrapped as an
 * ApiOwner.
 */
using Codice.CM.Common;
using System;
using System.ComponentModel.DataAnnotations;

namespace Codice.Client.Api.Model
{
    public class ApiRepository
    {
        [Required]
        public string Name { get; set; }
        public RepId? RepId { get; set; }
        public Guid? Guid { get; set; }
        public ApiOwner Owner { get; set; }
        public string Server { get; set; }

        public ApiRepository()
        {
            RepId = null;
            Name = null;
            Guid = null;
            Owner = null;
            Server = null;
        }

        public ApiRepository(
            RepositoryInfo repInfo)
        {
            // A null info leaves every property null, as the parameterless constructor does.
            if (repInfo == null)
                return;
            RepId = repInfo.Id;
            Name = repInfo.Name;
            Guid = repInfo.GUID;
            // The owner wrapper does its name lookup at construction time.
            Owner = new ApiOwner(repInfo.Owner);
            Server = repInfo.Server;
        }
    }
}
