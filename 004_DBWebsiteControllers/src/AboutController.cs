/*
 * Serves the about page. The about.html template gets the shared heading and menu spliced into its
 * {header} and {menu} markers, and the text file is then inserted through string.Format.
 */
using System;
using System.IO;
using System.Net;
using DBServerLibrary.Attributes;
using DBServerLibrary.Controllers;
using DBServerLibrary.Server;
using DBServerLibrary.Content;
using DBServerLibrary;

namespace DBWebsite.Controllers
{
    [DefaultUri("/about/index")]
    [PathResolution(Path = "about", CaseSensitive = false)]
    public class AboutController : DBWebsiteBaseController
    {
        public AboutController()
        {
        }
        /// <summary>
        /// Both markers are replaced before string.Format runs, so the heading and menu text become
        /// part of the format string and may hold only doubled literal braces.
        /// </summary>
        [PathResolution(Path = "index", CaseSensitive = false)]
        public Response Index(Session session)
        {
            // read the about.html
            string content = ReadFile(GetResourcePath("about.html"))
                            .Replace("{header}", new HeadingRenderer().GetHeading())
                            .Replace("{menu}", ReadFile(GetResourcePath("menu.html")));
            // fill in the about text
            return new Response(string.Format(content, ReadFile(GetResourcePath("text\\galviza.txt"))),
                                HttpStatusCode.OK, "text/html");
        }
    }
}
