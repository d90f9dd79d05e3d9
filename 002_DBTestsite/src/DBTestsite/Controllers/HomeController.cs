/*
 * Handles the home routes, and each one returns an HTML Response. Pages are built by reading
 * resource templates, putting HeadingRenderer's output in {header} and menu.html in {menu}, then
 * filling the numbered placeholders. The script routes run a file through a PHP or Perl processor
 * and return its output, or its error output, as the page.
 */
using DBServerLibrary.Attributes;
using DBServerLibrary.Processors;
using DBServerLibrary.Server;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace DBTestsite.Controllers
{
    [PathResolutionAttribute(Path = "home", CaseSensitive = false)]
    public class HomeController : DBTestsiteBaseController
    {
        public HomeController() 
        {
        }

        [PathResolutionAttribute(Path = "index", CaseSensitive = false)]
        public Response Index(NameValueCollection query)
        {
            var html = ReadFile(GetResourcePath("index.html")).Replace("{header}", new HeadingRenderer().GetHeading()).Replace("{menu}", ReadFile(GetResourcePath("menu.html")));
            // Both format slots, {0} and {1}, get the same lorem text, which is read twice.
            return new Response(string.Format(html, ReadFile(GetResourcePath(@"text\lorem.txt")), ReadFile(GetResourcePath(@"text\lorem.txt"))), HttpStatusCode.OK, "text/html");
        }

        [PathResolutionAttribute(Path = "info", CaseSensitive = false)]
        public Response PhpInfo()
        {
            // Path.Combine returns the second part unchanged when it is rooted, so
            // AssemblyLocation has no effect here when the resource folder is absolute.
            string src_path = Path.Combine(AssemblyLocation, GetResourcePath("info.php"));
            var processor = new PhpProcessor(src_path);
            string text;
            if (!processor.HasError)
            {
                // Output must be a MemoryStream or the cast throws; its bytes are decoded as
                // UTF-8.
                text = Encoding.UTF8.GetString(((MemoryStream)processor.Output).ToArray());
                return new Response(text, HttpStatusCode.OK, "text/html");
            }
            // Processor errors are sent as the page body with status 200, not an error status.
            string error = Encoding.UTF8.GetString(((MemoryStream)processor.Error).ToArray());
            return new Response(error, HttpStatusCode.OK, "text/html");
        }

        [PathResolutionAttribute(Path = "phptest", CaseSensitive = false)]
        public Response PhpTest()
        {
            string src_path = Path.Combine(AssemblyLocation, GetResourcePath("test.php"));
            var processor = new PhpProcessor(src_path);
            string text;
            if (!processor.HasError)
            {
                // Unlike the info route, this script's output is treated as a template and gets
                // the heading and menu substituted.
                text = Encoding.UTF8.GetString(((MemoryStream)processor.Output).ToArray()).Replace("{header}", new HeadingRenderer().GetHeading()).Replace("{menu}", ReadFile(GetResourcePath("menu.html")));
                return new Response(text, HttpStatusCode.OK, "text/html");
            }
            string error = Encoding.UTF8.GetString(((MemoryStream)processor.Error).ToArray());
            return new Response(error, HttpStatusCode.OK, "text/html");
        }

        [PathResolutionAttribute(Path = "perltest", CaseSensitive = false)]
        public Response PerlTest()
        {
            // The Perl route runs test.shtml; its output and errors are handled as in PhpTest.
            string src_path = Path.Combine(AssemblyLocation, GetResourcePath("test.shtml"));
            var processor = new PerlProcessor(src_path);
            string text;
            if (!processor.HasError)
            {
                text = Encoding.UTF8.GetString(((MemoryStream)processor.Output).ToArray()).Replace("{header}", new HeadingRenderer().GetHeading()).Replace("{menu}", ReadFile(GetResourcePath("menu.html")));
                return new Response(text, HttpStatusCode.OK, "text/html");
            }
            string error = Encoding.UTF8.GetString(((MemoryStream)processor.Error).ToArray());
            return new Response(error, HttpStatusCode.OK, "text/html");
        }

        [PathResolutionAttribute(Path = "time", CaseSensitive = false)]
        public Response Time()
        {
            var time = System.DateTime.Now;
            // Uses the server's local time; the short date and long time follow the current
            // culture's formats.
            var html = ReadFile(GetResourcePath("time.html")).Replace("{date}", time.ToShortDateString()).Replace("{time}", time.ToLongTimeString());
            return new Response(html, HttpStatusCode.OK, "text/html");
        }

        [PathResolutionAttribute(Path = "put", CaseSensitive = false)]
        public Response PutTest()
        {
            // Returns status 302 Found with the text home/index as its content rather than a
            // rendered page.
            return new Response("home/index", HttpStatusCode.Found, "text/html");
        }
    }
}
