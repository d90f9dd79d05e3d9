/*
 * Builds HTML pages for the home routes. Each action reads a template through the base
 * controller's ReadFile and GetResourcePath, replaces tokens such as {header} and {menu} with the
 * rendered heading and the menu fragment, and wraps the result in a text/html Response. The info
 * and phptest actions run PHP files, and perltest runs an SHTML file through a processor, then
 * decode its Output or Error stream as UTF-8. No state is shared between actions, so every call
 * rereads its files.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Specialized;
using DBServerLibrary.Server;
using DBServerLibrary.Attributes;
using DBServerLibrary;
using DBServerLibrary.Processors;

namespace DBWebsite.Controllers
{
    [PathResolution(Path = "home", CaseSensitive = false)]
    public class HomeController : DBWebsiteBaseController
    {
        public HomeController()
            : base()
        {
        }

        [PathResolution(Path = "index", CaseSensitive = false)]
        public Response Index(Session session, NameValueCollection query)
        {
            // The index template is filled in two stages: named tokens are replaced first, and the
            // result is then used as a composite format string.
            var indexPage = ReadFile(GetResourcePath("index.html"));

            var fullPage = indexPage
                .Replace("{header}", new HeadingRenderer().GetHeading())
                .Replace("{menu}", ReadFile(GetResourcePath("menu.html")));

            var loremText = ReadFile(GetResourcePath("text\\lorem.txt"));

            // Format puts the same lorem text into both {0} and {1}. The heading and menu are
            // substituted before this call, so their text is parsed as format input too, and every
            // literal brace in the template, heading or menu must be doubled or Format throws
            // FormatException.
            var completePage = string.Format(fullPage, loremText, loremText);

            return new Response(completePage, HttpStatusCode.OK, "text/html");
        }

        [PathResolution(Path = "info", CaseSensitive = false)]
        public Response Info(Session session)
        {
            // The script path is anchored at AssemblyLocation, whereas the templates pass
            // GetResourcePath's result straight to ReadFile.
            var phpFile = Path.Combine(AssemblyLocation, GetResourcePath("info.php"));
            var processor = new PhpProcessor(phpFile);

            if (!processor.HasError)
            {
                // The cast requires Output to be a MemoryStream; any other stream type throws
                // InvalidCastException.
                var output = Encoding.UTF8.GetString(((MemoryStream)processor.Output).ToArray());
                return new Response(output, HttpStatusCode.OK, "text/html");
            }
            else
            {
                // The processor's error text becomes the page body with status OK, so a client
                // receives the same status on success and on failure.
                var error = Encoding.UTF8.GetString(((MemoryStream)processor.Error).ToArray());
                return new Response(error, HttpStatusCode.OK, "text/html");
            }
        }

        [PathResolution(Path = "phptest", CaseSensitive = false)]
        public Response Phptest(Session session)
        {
            var phpFile = Path.Combine(AssemblyLocation, GetResourcePath("test.php"));
            var processor = new PhpProcessor(phpFile);

            if (!processor.HasError)
            {
                var output = Encoding.UTF8.GetString(((MemoryStream)processor.Output).ToArray());
                // Tokens are replaced in the script's output rather than in its source, so
                // {header} and {menu} are filled only if the script prints them.
                output = output.Replace("{header}", new HeadingRenderer().GetHeading()).Replace("{menu}", ReadFile(GetResourcePath("menu.html")));
                return new Response(output, HttpStatusCode.OK, "text/html");
            }
            else
            {
                var error = Encoding.UTF8.GetString(((MemoryStream)processor.Error).ToArray());
                return new Response(error, HttpStatusCode.OK, "text/html");
            }
        }

        [PathResolution(Path = "perltest", CaseSensitive = false)]
        public Response Perltest(Session session)
        {
            var shtmlFile = Path.Combine(AssemblyLocation, GetResourcePath("test.shtml"));
            var processor = new PerlProcessor(shtmlFile);

            if (!processor.HasError)
            {
                var output = Encoding.UTF8.GetString(((MemoryStream)processor.Output).ToArray());
                // Applies the same token replacement as phptest, this time to the Perl processor's
                // output.
                output = output.Replace("{header}", new HeadingRenderer().GetHeading()).Replace("{menu}", ReadFile(GetResourcePath("menu.html")));
                return new Response(output, HttpStatusCode.OK, "text/html");
            }
            else
            {
                var error = Encoding.UTF8.GetString(((MemoryStream)processor.Error).ToArray());
                return new Response(error, HttpStatusCode.OK, "text/html");
            }
        }

        [PathResolution(Path = "test", CaseSensitive = false)]
        public Response Test(Session session)
        {
            var fullPage = ReadFile(GetResourcePath("test.html"))
                .Replace("{header}", new HeadingRenderer().GetHeading())
                .Replace("{menu}", ReadFile(GetResourcePath("menu.html")));

            return new Response(fullPage, HttpStatusCode.OK, "text/html");
        }

        [PathResolution(Path = "time", CaseSensitive = false)]
        public Response Time()
        {
            // Uses local server time, formatted with the current culture's short date and long
            // time patterns.
            var now = DateTime.Now;

            var returnPage = ReadFile(GetResourcePath("time.html"));

            returnPage = returnPage.Replace("{date}", now.ToShortDateString())
                .Replace("{time}", now.ToLongTimeString());

            return new Response(returnPage, HttpStatusCode.OK, "text/html");
        }
    }
}
