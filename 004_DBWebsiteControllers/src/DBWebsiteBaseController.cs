/*
 * Base for the site's controllers. The constructor looks up this assembly's entry in the
 * SitesSection config and keeps its Resources folder, which GetResourcePath joins with template
 * names.
 */
using System.IO;
using DBServerLibrary;
using DBServerLibrary.Content;
using DBServerLibrary.Controllers;
using DBServerLibrary.Attributes;
using DBServerLibrary.Server;
using System.Configuration;
using DBServerLibrary.Configurations;
using DBServerLibrary.Processors;

namespace DBWebsite.Controllers
{
    public class DBWebsiteBaseController : HtmlController
    {
        public DBWebsiteBaseController()
        {
            // The config must hold a SitesSection with an entry keyed by this assembly's file name
            // without extension (Site for Site.dll), or construction fails.
            SitesSection section = ConfigurationManager.GetSection("SitesSection") as SitesSection;

            ResourceLocation = section.SiteCollection[Path.GetFileNameWithoutExtension(typeof(DBWebsiteBaseController).Assembly.Location)].Resources;
            AssemblyLocation = Path.GetDirectoryName(typeof(DBWebsiteBaseController).Assembly.Location);
        }
        protected string GetResourcePath(string subpath)
        {
            return Path.Combine(ResourceLocation, subpath);
        }

    }
}
