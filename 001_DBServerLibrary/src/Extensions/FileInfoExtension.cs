/*
 * Adds a FileInfo check that also searches the folders listed in the PATH environment variable.
 * This lets a bare program name such as a configured interpreter count as found.
 */
namespace DBServerLibrary.Extensions {
    using System;
    using System.IO;

    public static class FileInfoExtension {
        public static bool Exists(this FileInfo file) {
            bool foundFile = false;
            var path = file.ToString();
            if (File.Exists(path)) {
                foundFile = true;
            } else {
                var pathlist = Environment.GetEnvironmentVariable("PATH");
                // PATH entries are separated by ';' on Windows and ':' elsewhere; an unset PATH
                // makes this throw.
                var folders = pathlist.Split(Path.PathSeparator);
                var paths = Array.ConvertAll<string, string>(folders, p => p.Trim());
                foreach (var p in paths) {
                    // An absolute path makes Path.Combine return it unchanged, so each PATH folder
                    // is tried only for relative names.
                    var newpath = Path.Combine(p, path);
                    if (File.Exists(newpath)) {
                        foundFile = true;
                        break;
                    }
                }
            }
            return foundFile;
        }
    }
}
