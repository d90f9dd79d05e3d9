/*
 * Handles the admin pages. It renders the register, login and upload templates, stores a posted
 * first and last name in the session, and stores a posted username. It also writes multipart file
 * uploads to the upload resource folder. Form posts are read as URL-encoded bodies. The username
 * set by Validate is what Uploadfile requires before saving files and what HeadingRenderer greets.
 * Uploadfile redirects to upload with a completed query value, which Upload shows as a message.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Collections.Specialized;
using DBServerLibrary.Attributes;
using DBServerLibrary.Server;
using DBServerLibrary.Content;
using DBServerLibrary.Processors;
using System.Web;
using DBServerLibrary;

namespace DBWebsite.Controllers
{
    // admin\register \admin\login \admin\response \admin\upload \admin\uploadfile \admin\validate
    [PathResolution(Path = "admin", CaseSensitive = false)]
    [DefaultUri("/home/index")]
    public class AdminController : DBWebsiteBaseController
    {
        public AdminController()
        {
        }
        [PathResolution(Path = "register", CaseSensitive = false)]
        public Response Register()
        {
            string content = ReadFile(GetResourcePath("register.html"))
                            .Replace("{header}", new HeadingRenderer().GetHeading())
                            .Replace("{menu}", ReadFile(GetResourcePath("menu.html")));

            return new Response(content, HttpStatusCode.OK, "text/html");
        }
        //
        // Demonstrates use of the Secure attribute
        //
        [HttpSecure(Secure = true)]
        [PathResolution(Path = "login", CaseSensitive = false)]
        public Response Login()
        {
            string content = ReadFile(GetResourcePath("login.html"))
                            .Replace("{header}", new HeadingRenderer().GetHeading())
                            .Replace("{menu}", ReadFile(GetResourcePath("menu.html")));

            return new Response(content, HttpStatusCode.OK, "text/html");
        }
        /// <summary>
        /// reads the first and last name posted from the register form
        /// and stores them in the session
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [PathResolution(Path = "response", CaseSensitive = false)]
        public Response Response(Request request)
        {
            // The session is read up front because the stored names must outlive this request for
            // later pages that use the same session.
            Session session = Session.CurrentSession;
            // Stays empty unless an exception is caught, and is passed as the reason text of the
            // error page.
            string message = "";
            if (request.InputStream != null)
            {
                try
                {
                    StreamReader sr = new StreamReader(request.InputStream);
                    string requestBody = sr.ReadToEnd();
                    sr.Close();
                    // A body such as firstname=A&lastname=B becomes a collection keyed firstname
                    // and lastname, with percent escapes and plus signs decoded.
                    NameValueCollection parsedBody = HttpUtility.ParseQueryString(requestBody);
                    // A failed check raises nothing, so control falls through to the error page
                    // with an empty reason.
                    if (ValidateQueryValues(parsedBody, "firstname", "lastname"))
                    {
                        // Indexing an existing key and adding a missing one means a second post
                        // replaces the earlier names rather than adding duplicates.
                        if (session.Properties.ContainsKey("firstname"))
                            session.Properties["firstname"] = parsedBody["firstname"];
                        else
                            session.Properties.Add("firstname", parsedBody["firstname"]);
                        if (session.Properties.ContainsKey("lastname"))
                            session.Properties["lastname"] = parsedBody["lastname"];
                        else
                            session.Properties.Add("lastname", parsedBody["lastname"]);
                        string content = ReadFile(GetResourcePath("response.html"))
                                        .Replace("{header}", new HeadingRenderer().GetHeading())
                                        .Replace("{menu}", ReadFile(GetResourcePath("menu.html")));

                        // The names are HTML-encoded so they show as text; response.html takes the
                        // first name at position 0 and the last name at position 1.
                        return new Response(string.Format(content, HttpUtility.HtmlEncode(parsedBody["firstname"]), HttpUtility.HtmlEncode(parsedBody["lastname"])),
                            HttpStatusCode.OK, "text/html");
                    }
                }
                catch (Exception ex)
                {
                    message = ex.Message;
                    Console.WriteLine("AdminController {0}", message);
                }
            }
            // Reached when there is no body, the check fails or parsing throws; the page is sent
            // with status 404.
            return new DBWebsiteErrorController(404, message).Error;
        }
        [PathResolution(Path = "upload", CaseSensitive = false)]
        public Response Upload(NameValueCollection queryValues)
        {
            string content = "";
            // With no query values the page renders with an empty {completed} marker; any query
            // lacking a completed key is redirected to this page with one.
            if (queryValues.Count > 0)
            {
                if (!queryValues.AllKeys.Contains("completed"))
                    return new Response("admin/upload?completed", HttpStatusCode.Found, "text/html");
                // For completed=a.txt this yields "a.txt Uploaded.", encoded so the name shows as
                // text.
                content = string.Format("{0} Uploaded.", HttpUtility.HtmlEncode(queryValues["completed"]));
            }

            return new Response(ReadFile(GetResourcePath("upload.html"))
                                .Replace("{header}", new HeadingRenderer().GetHeading())
                                .Replace("{menu}", ReadFile(GetResourcePath("menu.html")))
                                .Replace("{completed}", content),
                                HttpStatusCode.OK, "text/html");
        }
        [PathResolution(Path = "uploadfile", CaseSensitive = false)]
        public Response Uploadfile(Request request)
        {
            // Holds the name of the last file written; when no file part is saved it stays empty
            // and the redirect carries an empty completed value.
            string completed = "";
            // only a visitor who has logged in may upload
            if (!Session.CurrentSession.Properties.ContainsKey("username"))
                return new Response("admin/login", HttpStatusCode.Found, "text/html");
            // not all browsers set the input stream to null
            if (request.InputStream != null)
            {
                string boundary = "";
                // A header like multipart/form-data; boundary=XYZ is split on semicolons and
                // trimmed. The text after the boundary key in the matching piece becomes the
                // boundary; if no piece matches it stays empty.
                string[] values = request.ContentType.Split(';');
                string[] templist = Array.ConvertAll<string, string>(values, (p => { return p.Trim(); }));

                foreach (string s in templist)
                {
                    int eqIndex = 0;
                    if ((eqIndex = s.IndexOf(MultipartProcessor.boundaryKey)) >= 0)
                    {
                        eqIndex += MultipartProcessor.boundaryKey.Length;
                        boundary = s.Substring(eqIndex);
                    }
                }

                MultipartProcessor processor = null;
                try
                {
                    // The processor receives the declared length, the boundary and the raw stream,
                    // and its Parts are walked below.
                    processor = new MultipartProcessor(request.ContentLength, boundary, request.InputStream);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("AdminController {0}", ex.Message);
                }
                foreach (Part part in processor.Parts)
                {
                    // Parts typed text/plain are taken as ordinary form fields and skipped; every
                    // other part is written to disk as a file.
                    if (part.ContentType != "text/plain") // not file
                    {
                        // GetFileName drops any directory prefix from the client's file name
                        // before it is joined to the upload folder.
                        completed = Path.GetFileName(part.FileName);
                        // File.Create truncates an existing file, so a second upload with the same
                        // name replaces the first.
                        string path = Path.Combine(GetPath(GetResourcePath("upload")), completed);

                        FileStream fileStream = null;
                        try
                        {
                            // WriteThrough asks the system to write through its cache to disk;
                            // 2048 is the buffer size in bytes.
                            fileStream = File.Create(path, 2048, FileOptions.WriteThrough);
                            using (BinaryWriter writer = new BinaryWriter(fileStream))
                            {
                                // The writer now owns the stream and disposes it when the using
                                // block ends. Clearing the local stops the finally block from
                                // disposing it again, while a throw before this point still leaves
                                // the finally block to close it.
                                fileStream = null;
                                writer.Write(part.Binary);
                            }
                        }
                        finally
                        {
                            if (fileStream != null)
                                fileStream.Dispose();
                        }
                    }
                }
            }
            // Redirects with a relative location so the Upload action shows which file was saved.
            return new Response(string.Format("admin/upload?completed={0}", completed), HttpStatusCode.Found, "text/html");
        }

        [PathResolution(Path = "validate", CaseSensitive = false)]
        public Response Validate(Request request)
        {
            // This action is where username enters the session; Uploadfile requires it and
            // HeadingRenderer greets by it.
            Session session = Session.CurrentSession;
            string message = "";
            if (request.InputStream != null)
            {
                try
                {
                    StreamReader sr = new StreamReader(request.InputStream);
                    string requestBody = sr.ReadToEnd();
                    sr.Close();
                    NameValueCollection parsedBody = HttpUtility.ParseQueryString(requestBody);
                    // Only a body carrying username passes; other bodies and read errors end on
                    // the 404 error page below.
                    if (ValidateQueryValues(parsedBody, "username"))
                    {
                        if (session.Properties.ContainsKey("username"))
                            session.Properties["username"] = parsedBody["username"];
                        else
                            session.Properties.Add("username", parsedBody["username"]);

                        // On success the browser is redirected to the home page rather than being
                        // sent a page.
                        return new Response("/home/index", HttpStatusCode.Found, "text/html");
                    }
                }
                catch (Exception ex)
                {
                    message = ex.Message;
                    Console.WriteLine("AdminController {0}", message);
                }
            }
            return new DBWebsiteErrorController(404, message).Error;
        }
    }
}
