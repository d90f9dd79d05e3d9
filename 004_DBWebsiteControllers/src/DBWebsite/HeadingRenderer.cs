/*
 * Builds the shared page heading from heading.html. Its {login} marker is replaced with a welcome
 * when the session holds a username, a login link when it does not, or nothing when no session can
 * be obtained. Every page controller shown calls it to fill {header}.
 */
using DBWebsite.Controllers;
using System;
using System.Web;
using DBServerLibrary.Server;

namespace DBWebsite
{
    class HeadingRenderer : DBWebsiteBaseController
    {
        public HeadingRenderer()
        {

        }
        /// <summary>
        /// if the current session has a username then it will welcome
        /// </summary>
        /// <returns></returns>
        public string GetHeading()
        {
            Session session = null;
            // A failure to get the current session is logged and treated as no session, so the
            // heading still renders.
            try
            {
                 session = Session.CurrentSession;
            }
            catch(Exception ex)
            {
                Console.WriteLine("HeadingRenderer {0}", ex.Message);
            }
            string content = "";
            if (session != null)
            {
                // The username is HTML-encoded so markup in it shows as text; the login link is
                // relative to the current page's path.
                string username = session.Properties.ContainsKey("username") ? 
                    String.Format("Welcome {0} ", HttpUtility.HtmlEncode((string)session.Properties["username"])) : 
                    "<a href=\"../admin/login\">Please login</a>";

                content = ReadFile(GetResourcePath("heading.html")).Replace("{login}", username);
            }
            else
            {
                content = ReadFile(GetResourcePath("heading.html")).Replace("{login}", "");
            }
            return content;
        }
    }
}
