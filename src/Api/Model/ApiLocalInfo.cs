/*
 * Local file-system data for a change: modification time, size and whether the file is missing.
 */
using System;

namespace Codice.Client.Api.Model
{
    public class ApiLocalInfo
    {
        public DateTime ModifiedTime { get; set; }
        public long Size { get; set; }
        public bool IsMissing { get; set; }
    }
}
