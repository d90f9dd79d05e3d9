/*
 * Renders the heading.html fragment shown at the top of each page and fills its {login}
 * placeholder according to the current session.
 */
using DBServerLibrary;
using DBServerLibrary.Configurations;
using DBServerLibrary.Controllers;
using DBServerLibrary.Server;
using System;
using System.IO;
using System.Resources;
using System.Net;

namespace DBTestsite
{
    class HeadingRenderer : DBTestsite.Controllers.DBTestsiteBaseController
    {
        public HeadingRenderer() : base()
        {
        }

        public string GetHeading()
        {
            var session = Session.CurrentSession;
            string heading = "";
            // With a session, the placeholder shows a login link, or a greeting once a username
            // property is set; without a session it is left empty.
            if (session != null)
            {
                string login_text = "<a href=\"../admin/login\">Please login</a>";
                if (session.Properties.ContainsKey("username"))
                    login_text = string.Format("Welcome {0} ", WebUtility.HtmlEncode((string)session.Properties["username"]));
                heading = ReadFile(GetResourcePath("heading.html")).Replace("{login}", login_text);
            }
            else
                heading = ReadFile(GetResourcePath("heading.html")).Replace("{login}", "");

            return heading;
        }

        private string GetResourcePath(string subpath)
        {
            return Path.Combine(ResourceLocation, subpath);
        }

    }
}
