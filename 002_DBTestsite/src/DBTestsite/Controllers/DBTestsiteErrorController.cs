/*
 * Builds an HTML error page for a status code and returns it as a Response. Each Initialize
 * overload looks up the code's message in the library's Error resources, fills the shared error
 * template with the heading and menu, and stores the result. Error then wraps that page using the
 * same code as the HTTP status.
 */
using DBServerLibrary;
using DBServerLibrary.Attributes;
using DBServerLibrary.Configurations;
using DBServerLibrary.Controllers;
using DBServerLibrary.Server;
using System;
using System.Resources;
using System.Text;

namespace DBTestsite.Controllers
{
    class DBTestsiteErrorController : DBTestsiteBaseController, IErrorController
    {
        private string error = "";
        /// <summary>
        /// Until Initialize runs, Error returns an empty body with status 404.
        /// </summary>
        private int code = 404;

        public DBTestsiteErrorController() : base()
        { }

        public DBTestsiteErrorController(int code) : base()
        {
            this.Initialize(code);
        }

        public DBTestsiteErrorController(int code, string reason) : base()
        {
            this.Initialize(code, reason);
        }

        public void Initialize(int code)
        {
            this.code = code;
            // The resource key is "HTTP" followed by the code, so 500 looks up "HTTP500".
            var error_builder = new StringBuilder("HTTP");

            error_builder.Append(code);
            ResourceManager rm = DBServerLibrary.Error.ResourceManager;
            string name = error_builder.ToString();
            string msg = rm.GetString(name);
            var html = ReadFile(@"Resources\web_error.html").Replace("{header}", new HeadingRenderer().GetHeading()).Replace("{menu}", ReadFile(@"Resources\menu.html"));
            // The template's {0}, {1} and {2} receive the code, the message and an empty reason.
            error = string.Format(html, code, msg, "");
        }

        public void Initialize(int code, string reason)
        {
            this.code = code;
            var error_builder = new StringBuilder("HTTP");

            error_builder.Append(code);
            ResourceManager rm = DBServerLibrary.Error.ResourceManager;
            string name = error_builder.ToString();
            string msg = rm.GetString(name);
            var html = ReadFile(@"Resources\web_error.html").Replace("{header}", new HeadingRenderer().GetHeading()).Replace("{menu}", ReadFile(@"Resources\menu.html"));
            error = string.Format(html, code, msg, reason);
        }

        public Response Error
        {
            get
            {
                // The stored int is cast straight to HttpStatusCode.
                return new Response(error, (System.Net.HttpStatusCode)code, "text/html");
            }
        }
    }
}
