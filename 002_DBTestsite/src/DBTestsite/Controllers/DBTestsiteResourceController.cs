/*
 * Serves static files under the site's resource folder. The requested path is mapped to platform
 * separators and resolved to an absolute path, then streamed back with a content type chosen from
 * the file; otherwise the answer is 404.
 */
using DBServerLibrary.Attributes;
using DBServerLibrary.Controllers;
using DBServerLibrary.Server;
using System;
using System.IO;
using System.Net;
using DBServerLibrary.Content;

namespace DBTestsite.Controllers
{
    [ResourceControllerAttribute("res")]
    public class DBTestsiteResourceController : DBTestsiteBaseController, IResourceController
    {
        public DBTestsiteResourceController() : base()
        {
        }

        public Response Get(string resource)
        {
            resource = resource.Replace('/', Path.DirectorySeparatorChar);
            string resource_location = System.IO.Path.GetFullPath(System.IO.Path.Combine(AssemblyLocation, ResourceLocation));
            resource = System.IO.Path.GetFullPath(System.IO.Path.Combine(resource_location, resource));
            // The prefix check rejects paths that resolve outside the folder, e.g.
            // "../web.config". The trailing separator stops a sibling folder like "ResourcesX"
            // from matching "Resources".
            if (resource.StartsWith(resource_location + Path.DirectorySeparatorChar) && System.IO.File.Exists(resource))
            {
                var ct = new ContentType(resource);
                string content_type = ct.Name;
                var fs = new FileStream(resource, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                return new Response(fs, HttpStatusCode.OK, content_type);
            }
            return new Response("File not found", HttpStatusCode.NotFound, "text/html");
        }
    }
}
