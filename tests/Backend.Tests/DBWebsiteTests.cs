/*
 * Checks the DBWebsite module through the shared host: plain pages, form posts, login shared by
 * both sites, file upload, the tic-tac-toe game, php and perl pages, and the site error page.
 * Tests that need state first take a session id from a GET and send it as the id cookie on later
 * requests.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Xunit;

namespace Backend.Tests
{
    [Collection("host")]
    public class DBWebsiteTests
    {
        const string Heading = "<h1>DBWebsite</h1>";
        const string Menu = "<a href=\"../admin/upload\">Upload</a>";
        readonly HostFixture host;

        public DBWebsiteTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// Builds a JSON object and percent-escapes all of it, so the game receives raw JSON as the
        /// body of a form-urlencoded POST, with no field name.
        /// </summary>
        static string Move(string move, string evil)
        {
            return Uri.EscapeDataString("{\"move\":\"" + move + "\",\"evil\":\"" + evil + "\"}");
        }

        [Fact]
        public void PlainPagesHaveHeaderAndMenu()
        {
            foreach (var page in new[] { "home/index", "home/test", "about/index", "products/index", "products/web", "products/other", "games/games" })
            {
                var body = host.Send("DBWebsite/" + page).Body;

                Assert.Contains(Heading, body);
                Assert.Contains(Menu, body);
            }
            Assert.Contains(DateTime.Now.ToShortDateString(), host.Send("DBWebsite/home/time").Body);
        }

        [Fact]
        public void RegisterShowsBothNamesAndRefusesAMissingOne()
        {
            // "+" decodes to a space and "%26" to "&", so the last name is "Lovelace & Byron",
            // shown HTML-encoded as "&amp;".
            var registered = host.Post("DBWebsite/admin/response", "firstname=Ada&lastname=Lovelace+%26+Byron").Body;
            // Without lastname the site answers its error page.
            var refused = host.Post("DBWebsite/admin/response", "firstname=Ada").Body;

            Assert.Contains("First name: Ada", registered);
            Assert.Contains("Last name: Lovelace &amp; Byron", registered);
            Assert.Contains("<h2>Error 404</h2>", refused);
        }

        [Fact]
        public void LoginRedirectsHomeAndWelcomesTheUserOnBothSites()
        {
            // One session id is used for login and for both sites, so the login must be visible on
            // DBTestsite too.
            var id = host.Send("DBWebsite/home/index").Id;

            var login = host.Post("DBWebsite/admin/validate", "username=grace+%26+co", id);
            var next = host.Send("DBWebsite/home/index", id: id);
            var testsite = host.Send("DBTestsite/home/index", id: id);

            Assert.Equal(HttpStatusCode.Found, login.Status);
            Assert.Equal("/dbwebservice/dbwebsite/home/index", login.Headers[HttpResponseHeader.Location]);
            Assert.Contains("Welcome grace &amp; co", next.Body);
            Assert.Contains("Welcome grace &amp; co", testsite.Body);
        }

        [Fact]
        public void UploadSavesTheFileOfALoggedInUserAndReportsIt()
        {
            const string boundary = "----UploadBoundary";
            // The file bytes hold a NUL, 254 and 255, CRLF and "--" followed by CRLF, so the saved
            // file only matches if the upload is kept as raw bytes and cut only at the full
            // boundary line.
            var file = new byte[] { 1, 2, 3, 0, 254, 255, 13, 10, 45, 45, 13, 10 };
            var head = Encoding.UTF8.GetBytes("--" + boundary + "\r\n" +
                "Content-Disposition: form-data; name=\"file\"; filename=\"upload-test.bin\"\r\n" +
                "Content-Type: application/octet-stream\r\n\r\n");
            var tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            var saved = Path.Combine(host.Directory, "sites/DBWebsite/Resources/upload/upload-test.bin");
            // Deleting first keeps a file left by an earlier run from making the refused upload
            // look saved.
            File.Delete(saved);
            var body = head.Concat(file).Concat(tail).ToArray();
            var id = host.Send("DBWebsite/home/index").Id;

            // Before login the upload must be refused with a redirect to the login page and write
            // no file.
            var refused = host.Send("DBWebsite/admin/uploadfile", "POST", body, "multipart/form-data; boundary=" + boundary, id);
            Assert.False(File.Exists(saved));
            host.Post("DBWebsite/admin/validate", "username=grace", id);
            var upload = host.Send("DBWebsite/admin/uploadfile", "POST", body, "multipart/form-data; boundary=" + boundary, id);
            // The completed query value is shown back on the page; no session is needed for this.
            var page = host.Send("DBWebsite/admin/upload?completed=upload-test.bin");
            var named = host.Send("DBWebsite/admin/upload?completed=Ada's.bin");

            Assert.Equal("/dbwebservice/dbwebsite/admin/login", refused.Headers[HttpResponseHeader.Location]);
            Assert.Equal(file, File.ReadAllBytes(saved));
            Assert.Equal("/dbwebservice/dbwebsite/admin/upload?completed=upload-test.bin", upload.Headers[HttpResponseHeader.Location]);
            Assert.Contains("upload-test.bin Uploaded.", page.Body);
            // The apostrophe comes back HTML-encoded as "&#39;".
            Assert.Contains("Ada&#39;s.bin Uploaded.", named.Body);
            File.Delete(saved);
        }

        [Fact]
        public void TicTacToeAnswersTheComputersMoveAndEvilAListOfMoves()
        {
            // The session first opens games/tictactoe, then posts a player move at "0,0" with evil
            // off, switches to the evil page, and posts again with evil on.
            var id = host.Send("DBWebsite/games/tictactoe").Id;
            var move = host.Post("DBWebsite/games/move", Move("0,0", "False"), id).Body;
            host.Send("DBWebsite/games/evil", id: id);
            var evil = host.Post("DBWebsite/games/move", Move("0,0", "True"), id).Body;

            // The normal game answers one computer move with the state.
            Assert.Equal("{\"move\":\"-1,-1\", \"state\":\"Continue\"}", move);
            Assert.StartsWith("{\"moves\":[{\"move\":\"-1,-1\"},", evil);
            Assert.EndsWith("\"state\":\"Win\"}", evil);
        }

        /// <summary>
        /// home/phptest, home/info and home/perltest of a site show what php and perl printed.
        /// </summary>
        internal static void AssertRunsPhpAndPerl(HostFixture host, string site, string heading)
        {
            var php = host.Send(site + "/home/phptest").Body;
            var info = host.Send(site + "/home/info").Body;
            var perl = host.Send(site + "/home/perltest").Body;

            Assert.Contains("Hello from PHP", php);
            // The PHP output must still start its document with a plain LF after the doctype line.
            Assert.Contains("<!DOCTYPE html>\n<html>", php);
            // No NUL character may appear in any of the three pages.
            Assert.DoesNotContain("\0", php + info + perl);
            Assert.Contains(heading, php);
            Assert.Contains("PHP Version", info);
            Assert.Contains("<p>Hello from Perl", perl);
            // The perl page's exec directive must be replaced by what perl printed, leaving no
            // "#exec" text.
            Assert.DoesNotContain("#exec", perl);
        }

        [Fact]
        public void RunsPhpAndPerl()
        {
            AssertRunsPhpAndPerl(host, "DBWebsite", Heading);
        }

        [Fact]
        public void FailedPostShowsTheSiteErrorPageWithAPostReason()
        {
            // Unlike the tic-tac-toe test, this session never opens games/tictactoe before posting
            // a move, and the post is expected to end on the site's 404 page with a "Post "
            // reason.
            var id = host.Send("DBWebsite/home/index").Id;

            var body = host.Post("DBWebsite/games/move", Move("0,0", "False"), id).Body;

            Assert.Contains("<h2>Error 404</h2>", body);
            Assert.Contains("<p>Post ", body);
        }
    }
}
