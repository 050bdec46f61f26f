/*
 * Describes an xlink mount: its name, mount point, guid, writability and target repository.
 */
using System;

namespace Codice.Client.Api.Model
{
    public class ApiXlinkMount
    {
        public string Name { get; set; }
        public string MountPoint { get; set; }
        public Guid Guid { get; set; }
        public bool IsWritable { get; set; }
        public ApiRepository Repository { get; set; }
    }
}
