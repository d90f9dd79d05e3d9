/*
 * Starts the built host under mono, waits until its port accepts connections, and lets tests send
 * HTTP requests to it. Send and Post wrap HttpWebRequest and return a Reply with status, headers
 * and body; Reply.Id reads the session id from Set-Cookie. HostCollection makes every class in the
 * "host" collection share one HostFixture on port 8080; CopiedHost reuses the protected
 * constructor with another folder and port. Dispose writes an empty line to the host's input and
 * kills it if it has not exited within 10 seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Runs the built DBWebHost.exe under mono from a folder until Dispose presses Enter.
    /// </summary>
    public class HostFixture : IDisposable
    {
        /// <summary>
        /// Read from the test assembly's "HostDirectory" metadata; First throws if that entry is
        /// missing.
        /// </summary>
        public static readonly string BuiltHost = typeof(HostFixture).Assembly
            .GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "HostDirectory").Value;

        readonly Process process;

        public HostFixture() : this(BuiltHost, 8080)
        {
        }

        protected HostFixture(string directory, int port)
        {
            Directory = directory;
            // Uses the machine's host name, not localhost; a path such as "DBWebsite/home/index"
            // is appended after "/dbwebservice/".
            BaseUri = string.Format("http://{0}:{1}/dbwebservice/", Dns.GetHostName(), port);
            process = Process.Start(new ProcessStartInfo("mono", "DBWebHost.exe")
            {
                WorkingDirectory = directory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            string line;
            // Output is read until a line starting with "Applying permissions"; a null line means
            // the process ended first, which the assert reports.
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("Applying permissions"))
            {
            }
            Assert.NotNull(line);
            // The permissions are applied before the host opens, so wait until it answers.
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    // The TcpClient constructor connects, so getting past it means the host is
                    // listening.
                    using (new System.Net.Sockets.TcpClient(Dns.GetHostName(), port))
                    {
                        return;
                    }
                }
                catch (System.Net.Sockets.SocketException)
                {
                    System.Threading.Thread.Sleep(200);
                }
            }
        }

        public string Directory { get; private set; }

        public string BaseUri { get; private set; }

        /// <summary>
        /// Sends one request, with the visitor's id cookie when one is given; redirects are not followed,
        /// and an error status is returned like any other.
        /// </summary>
        public Reply Send(string path, string method = "GET", byte[] body = null, string contentType = null, string id = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(BaseUri + path);
            request.Method = method;
            // Redirects stay unfollowed so tests can read the 302 status and its Location header.
            request.AllowAutoRedirect = false;
            if (id != null)
            {
                request.Headers[HttpRequestHeader.Cookie] = "id=" + id;
            }
            if (body != null)
            {
                // The content type is only set when there is a body to carry it.
                request.ContentType = contentType;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            HttpWebResponse answer;
            try
            {
                answer = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                answer = (HttpWebResponse)e.Response;
            }
            using (var response = answer)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                // The body is always read as UTF-8, whatever charset the response names.
                return new Reply(response.StatusCode, response.Headers, reader.ReadToEnd());
            }
        }

        public Reply Post(string path, string form, string id = null)
        {
            // The form must already be URL-encoded by the caller, as with "+" and "%26" in the
            // tests.
            return Send(path, "POST", Encoding.UTF8.GetBytes(form), "application/x-www-form-urlencoded", id);
        }

        public virtual void Dispose()
        {
            process.StandardInput.WriteLine();
            // Waits up to 10 seconds after the empty line before killing the process.
            if (!process.WaitForExit(10000))
            {
                process.Kill();
            }
        }
    }

    public class Reply
    {
        public Reply(HttpStatusCode status, WebHeaderCollection headers, string body)
        {
            Status = status;
            Headers = headers;
            Body = body;
        }

        public HttpStatusCode Status { get; private set; }

        public WebHeaderCollection Headers { get; private set; }

        public string Body { get; private set; }

        /// <summary>
        /// The visitor's session id from the Set-Cookie header.
        /// </summary>
        public string Id
        {
            // For "id=abc; expires=...; path=/", splitting on ';' gives "id=abc" and cutting the
            // "id=" prefix leaves "abc"; with no Set-Cookie header the indexer gives null and
            // Split throws.
            get { return Headers[HttpResponseHeader.SetCookie].Split(';')[0].Substring("id=".Length); }
        }
    }

    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }
}
