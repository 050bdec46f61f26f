// Stand-in for the vendor's client library: an xlink (a link from a directory to a changeset of another repository).
namespace Codice.Client.Commands.Xlinks
{
    public class ClientXlink
    {
        /// <summary>Name of the xlink directory.</summary>
        public string Name { get; set; }

        /// <summary>Path, inside the target changeset, that is mounted (usually "/").</summary>
        public string Root { get; set; } = "/";

        public bool Writable { get; set; }

        /// <summary>The target server is the server of the repository that holds the xlink.</summary>
        public bool RelativeServer { get; set; }

        /// <summary>The target repository name is relative to the repository that holds the xlink.</summary>
        public bool RelativeRepository { get; set; }

        public RepositorySpec RepSpec { get; set; }

        public Guid ChangesetGuid { get; set; }

        public long ChangesetId { get; set; }

        public List<Codice.Client.Common.Xlinks.XlinkExpansionRule> ExpansionRules { get; set; } =
            new List<Codice.Client.Common.Xlinks.XlinkExpansionRule>();

        /// <summary>True when the target changeset could not be found.</summary>
        public bool IsUnresolved { get; set; }

        /// <summary>e.g. "lib -> cs:12@lib@localhost:8087 (writable)".</summary>
        public string GetReadableSpec()
        {
            StringBuilder result = new StringBuilder();
            result.Append(Name).Append(" -> cs:").Append(ChangesetId);

            if (RepSpec != null)
                result.Append('@').Append(RepSpec.ToString());

            if (Writable)
                result.Append(" (writable)");

            return result.ToString();
        }

        public override string ToString()
        {
            return GetReadableSpec();
        }
    }
}
