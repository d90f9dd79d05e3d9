/*
 * Checks the pages of the DBTestsite module against the one host shared by the "host" collection:
 * heading and menu, the time page, the redirect from put, the php and perl pages, and this site's
 * own 404 page for a missing resource.
 */
using System;
using System.Net;
using Xunit;

namespace Backend.Tests
{
    [Collection("host")]
    public class DBTestsiteTests
    {
        const string Heading = "<h1>DBTestsite</h1>";
        const string Menu = "<a href=\"../home/put\">Put</a>";
        readonly HostFixture host;

        public DBTestsiteTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void IndexAndAboutHaveHeaderMenuAndText()
        {
            var index = host.Send("DBTestsite/home/index").Body;
            var about = host.Send("DBTestsite/about/index").Body;

            Assert.Contains(Heading, index);
            Assert.Contains(Menu, index);
            Assert.Contains("<p>Lorem ipsum", index);
            Assert.Contains(Heading, about);
            Assert.Contains(Menu, about);
            Assert.Contains("<p>This test site is a second module", about);
        }

        [Fact]
        public void TimeShowsTodaysDate()
        {
            // The date is formatted with the test machine's culture, the same machine the host
            // runs on.
            Assert.Contains(DateTime.Now.ToShortDateString(), host.Send("DBTestsite/home/time").Body);
        }

        [Fact]
        public void PutRedirectsHome()
        {
            var reply = host.Send("DBTestsite/home/put");

            Assert.Equal(HttpStatusCode.Found, reply.Status);
            // The Location is all lower case even though the request used "DBTestsite".
            Assert.Equal("/dbwebservice/dbtestsite/home/index", reply.Headers[HttpResponseHeader.Location]);
        }

        [Fact]
        public void ActionsNamedOnlyByTheirAttributesRunPhpAndPerl()
        {
            // Reuses the php and perl checks from DBWebsiteTests with this site's heading.
            DBWebsiteTests.AssertRunsPhpAndPerl(host, "DBTestsite", Heading);
        }

        [Fact]
        public void MissingResourceAnswersThisSitesErrorPage()
        {
            var reply = host.Send("DBTestsite/res/missing.css");

            Assert.Equal(HttpStatusCode.NotFound, reply.Status);
            // This heading comes from the test site's error page; the library's page uses
            // "<h1>Error 404</h1>" instead.
            Assert.Contains("<h2>Test site error 404</h2>", reply.Body);
            Assert.Contains("Resource is not found.", reply.Body);
        }
    }
}
