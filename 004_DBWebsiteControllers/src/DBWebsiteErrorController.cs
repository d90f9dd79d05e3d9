/*
 * Renders error pages. An Initialize overload builds the HTML once and stores it with the status
 * code, and Error wraps the stored HTML in a Response. The explanation comes from the library's
 * Error resources, and the template receives the code, the explanation and the reason at format
 * positions 0, 1 and 2.
 */
using System;
using System.Net;
using DBServerLibrary;
using DBServerLibrary.Attributes;
using DBServerLibrary.Controllers;
using DBServerLibrary.Server;
using System.Text;
using System.Resources;

namespace DBWebsite.Controllers
{
    /// <summary>
    /// this is the controller responsible for generating the html for
    /// errors returned to the client
    ///
    /// it should always say how to get back to a state that works
    /// </summary>
    [ErrorController]
    public class DBWebsiteErrorController : DBWebsiteBaseController, IErrorController
    {
        private string error = "";
        private int code = 404;

        /// <summary>
        /// With this constructor error stays empty and code stays 404, so Error returns an empty
        /// 404 page until an Initialize overload runs.
        /// </summary>
        public DBWebsiteErrorController()
        {
        }
        public DBWebsiteErrorController(int code)
        {
            Initialize(code);
        }
        public DBWebsiteErrorController(int code, string reason)
        {
            Initialize(code, reason);
        }
        public void Initialize(int code)
        {
            this.code = code;
            // The resource key is HTTP followed by the code, for example HTTP500 for 500; a key
            // missing from the resources yields null, which string.Format prints as empty.
            StringBuilder codeString = new StringBuilder("HTTP");
            codeString.Append(code);

            ResourceManager localizedError = DBServerLibrary.Error.ResourceManager;
            string key = codeString.ToString();
            string explanation = localizedError.GetString(key);

            // This overload reads its templates from a fixed relative Resources folder rather than
            // through GetResourcePath, and fills the reason slot with an empty string.
            string content = ReadFile("Resources\\web_error.html")
                                .Replace("{header}", new HeadingRenderer().GetHeading())
                                .Replace("{menu}", ReadFile("Resources\\menu.html"));

            this.error = string.Format(content, code, explanation, "");
        }
        public void Initialize(int code, string reason)
        {
            this.code = code;
            StringBuilder codeString = new StringBuilder("HTTP");
            codeString.Append(code);

            ResourceManager localizedError = DBServerLibrary.Error.ResourceManager;
            string key = codeString.ToString();
            string explanation = localizedError.GetString(key);

            string content = ReadFile(GetResourcePath("web_error.html"))
                                .Replace("{header}", new HeadingRenderer().GetHeading())
                                .Replace("{menu}", ReadFile(GetResourcePath("menu.html")));

            this.error = string.Format(content, code, explanation, reason);
        }

        public Response Error
        {
            // The stored int is cast straight to HttpStatusCode, so any number becomes the
            // response status whether or not the enum names it.
            get { return new Response(error, (HttpStatusCode)code, "text/html"); }
        }
    }
}
