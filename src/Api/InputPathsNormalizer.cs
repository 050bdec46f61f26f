/*
 * Turns user-supplied paths into absolute paths under a workspace root.
 */
using System.Collections.Generic;
using System.IO;

namespace Codice.Client.Api
{
    internal static class InputPathsNormalizer
    {
        internal static List<string> BuildSelectedPathsList(string wkPath, string[] paths)
        {
            // No paths means the whole workspace: a one-item list holding wkPath.
            if (paths == null || paths.Length == 0)
                return new List<string> { wkPath };

            List<string> selectedPaths = new List<string>();

            foreach (string path in paths)
            {
                selectedPaths.Add(BuildSelectedPath(wkPath, path));
            }

            return selectedPaths;
        }

        internal static string BuildSelectedPath(string wkPath, string path)
        {
            // Null or empty entries in the array become wkPath itself.
            if (string.IsNullOrEmpty(path))
                return wkPath;

            // Rooted paths ignore wkPath. Relative ones are joined to it and normalised, so
            // "src/../a.cs" under root R becomes R/a.cs.
            if (Path.IsPathRooted(path))
                return Path.GetFullPath(path);

            return Path.GetFullPath(Path.Combine(wkPath, path));
        }
    }
}
