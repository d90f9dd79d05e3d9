/*
 * Builds an HTML error page for an HTTP status code. It looks up a text under the key "HTTP" plus
 * the code in the library's Error resources and fills the three placeholders of
 * Resources\error.html with the code, that text and an optional reason. Error then wraps the page
 * in a text/html Response with that status.
 */
namespace DBServerLibrary.Controllers {
    using System;
    using System.Text;
    using System.Resources;
    using System.Net;
    using Server;

    public class ErrorController : HtmlController, IErrorController {

        string error = "";
        /// <summary>
        /// Until Initialize runs, Error gives an empty body with status 404.
        /// </summary>
        int code = 404;
							
        public ErrorController() {
        }

        public ErrorController(int code) {
            Initialize(code);
        }

        public ErrorController(int code, string reason) {
            Initialize(code, reason);
        }       

        /// <summary>
        /// For code 404 the key is "HTTP404". A key with no resource entry adds no text to the
        /// page.
        /// </summary>
        public void Initialize(int code) {
            this.code = code;
            var key = new StringBuilder("HTTP");
            key.Append(code);

            var resource = DBServerLibrary.Error.ResourceManager;
            var keyAsString = key.ToString();
            var value = resource.GetString(keyAsString);
            var content = ReadFile("Resources\\error.html");
            // The template must double any literal braces, or String.Format throws. A missing
            // template reads as "", so the page body is empty.
            error = String.Format(content, code, value, string.Empty);
        }

        public void Initialize(int code, string reason) {
            this.code = code;
            var key = new StringBuilder("HTTP");
            key.Append(code);

            var resource = DBServerLibrary.Error.ResourceManager;
            var keyAsString = key.ToString();
            var value = resource.GetString(keyAsString);
            var content = ReadFile("Resources\\error.html");

            error = String.Format(content, code, value, reason);
        }

        public Response Error {
            get {
                // Each read builds a new Response from the stored text.
                return new Response(error, (HttpStatusCode)code, "text/html");
            }

        }
    }
}
