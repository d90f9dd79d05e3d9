/*
 * Serves files from the site's resource folder for the res route. A file that is found is streamed
 * with a content type derived from its path; anything else gets a plain 404.
 */
using System;
using System.Net;
using DBServerLibrary.Attributes;
using DBServerLibrary.Controllers;
using DBServerLibrary.Server;
using System.IO;
using DBServerLibrary.Content;

namespace DBWebsite.Controllers
{
    [ResourceController("res")]
    public class DBWebsiteResourceController : DBWebsiteBaseController, IResourceController
    {
        public DBWebsiteResourceController() { }

        public Response Get(string resource)
        {
            // A request such as css/site.css is turned into a path using the platform separator
            // before joining.
            resource = resource.Replace('/', Path.DirectorySeparatorChar);

            // GetFullPath resolves both paths and collapses .. segments, so the check below
            // compares real locations; a rooted ResourceLocation replaces AssemblyLocation in the
            // join.
            string baseDir = Path.GetFullPath(Path.Combine(AssemblyLocation, ResourceLocation));
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, resource));

            if (IsUnderFolder(fullPath, baseDir) && File.Exists(fullPath))
            {
                string contentType = new ContentType(fullPath).Name;
                FileStream fs = new FileStream(fullPath, FileMode.Open, FileAccess.Read);

                // The opened stream is handed to Response and is not disposed here.
                return new Response(fs, HttpStatusCode.OK, contentType);
            }
            else
            {
                return new Response("File not found", HttpStatusCode.NotFound, "text/html");
            }
        }

        private static bool IsUnderFolder(string fullPath, string folder)
        {
            // Appending the separator stops a sibling folder such as resX from matching the base
            // folder res; the comparison ignores case.
            string prefix = folder.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? folder
                : folder + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }
    }
}
