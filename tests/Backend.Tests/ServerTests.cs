/*
 * Checks routing and error handling of the server through the shared host: case-insensitive paths,
 * redirects for a missing or unknown action, the library 404 for an unknown site, 404 for PUT and
 * DELETE, and resources served with their type or the site's 404 page.
 */
using System.IO;
using System.Net;
using System.Text;
using Xunit;

namespace Backend.Tests
{
    [Collection("host")]
    public class ServerTests
    {
        readonly HostFixture host;

        public ServerTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void RoutesByPathResolutionIgnoringCase()
        {
            // Upper-case segments still route, since a PathResolution attribute compares without
            // case unless CaseSensitive is set.
            var reply = host.Send("DBWebsite/HOME/INDEX");

            Assert.Equal(HttpStatusCode.OK, reply.Status);
            Assert.Contains("<h2>Welcome</h2>", reply.Body);
            Assert.StartsWith("DBWebService ", reply.Headers[HttpResponseHeader.Server]);
            // Even a first request with no cookie gets an id cookie.
            Assert.StartsWith("id=", reply.Headers[HttpResponseHeader.SetCookie]);
        }

        [Fact]
        public void RedirectsToTheIndexActionOrTheControllersDefaultUri()
        {
            var noAction = host.Send("DBWebsite/home");
            var unknownAction = host.Send("DBWebsite/about/nothing");
            // A trailing slash with an empty action redirects the same way as an unknown action.
            var emptyAction = host.Send("DBWebsite/about/");

            Assert.Equal(HttpStatusCode.Found, noAction.Status);
            Assert.Equal("/dbwebservice/dbwebsite/home/index", noAction.Headers[HttpResponseHeader.Location]);
            Assert.Equal(HttpStatusCode.Found, unknownAction.Status);
            Assert.Equal("/dbwebservice/dbwebsite/about/index", unknownAction.Headers[HttpResponseHeader.Location]);
            Assert.Equal(HttpStatusCode.Found, emptyAction.Status);
            Assert.Equal("/dbwebservice/dbwebsite/about/index", emptyAction.Headers[HttpResponseHeader.Location]);
        }

        [Fact]
        public void UnknownSiteAnswersTheLibraryErrorPage()
        {
            var reply = host.Send("Nosite/home/index");

            Assert.Equal(HttpStatusCode.NotFound, reply.Status);
            // An unknown site gets the library's own page, with an h1 heading, not a site's page.
            Assert.Contains("<h1>Error 404</h1>", reply.Body);
            Assert.Contains("Resource is not found.", reply.Body);
        }

        [Fact]
        public void PutAndDeleteAnswerTheErrorPage()
        {
            foreach (var method in new[] { "PUT", "DELETE" })
            {
                // An empty body is sent so each method goes out with a content type.
                var reply = host.Send("DBWebsite/home/index", method, new byte[0], "text/plain");

                Assert.Equal(HttpStatusCode.NotFound, reply.Status);
                Assert.Contains("Resource is not found.", reply.Body);
            }
        }

        [Fact]
        public void ServesResourcesWithTheirTypeAndMissingOnesAsTheSiteErrorPage()
        {
            var file = File.ReadAllText(Path.Combine(host.Directory, "sites/DBWebsite/Resources/style.css"), Encoding.UTF8);

            var found = host.Send("DBWebsite/res/style.css");
            var missing = host.Send("DBWebsite/res/missing.css");

            // The Content-Type must be exactly "text/css", with no charset suffix.
            Assert.Equal("text/css", found.Headers[HttpResponseHeader.ContentType]);
            Assert.Equal(file, found.Body);
            Assert.Equal(HttpStatusCode.NotFound, missing.Status);
            // A missing resource answers the site's page, with its heading, and a 404 status.
            Assert.Contains("<h1>DBWebsite</h1>", missing.Body);
            Assert.Contains("<h2>Error 404</h2>", missing.Body);
        }
    }
}
