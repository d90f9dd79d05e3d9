/*
 * Serves the about page: about.html gets the shared heading and menu, then its {0} slot receives
 * the text of galviza.txt from the resource folder.
 */
using DBServerLibrary.Attributes;
using DBServerLibrary.Server;
using System;
using System.Net;

namespace DBWebsite.Controllers
{
    [PathResolutionAttribute(Path="about", CaseSensitive=false)]
    [DefaultUriAttribute("/about/index")]
    public class AboutController : DBTestsite.Controllers.DBTestsiteBaseController
    {
        public AboutController() : base()
        {
        }

        [PathResolutionAttribute(Path = "index", CaseSensitive = false)]
        public Response Index(Session session)
        {
            var html = ReadFile(GetResourcePath("about.html")).Replace("{header}", new DBTestsite.HeadingRenderer().GetHeading()).Replace("{menu}", ReadFile(GetResourcePath("menu.html")));
            // Literal braces in about.html must be doubled, since the whole page is used as a
            // format string.
            var body = string.Format(html, ReadFile(GetResourcePath(@"text\galviza.txt")));
            return new Response(body, HttpStatusCode.OK, "text/html");
        }
    }
}
