/*
 * Base for the site's controllers. The constructor looks up this assembly's entry in the
 * SitesSection configuration to get the resource folder, and records the assembly's directory, so
 * GetResourcePath can join subpaths onto that folder.
 */
using DBServerLibrary.Configurations;
using DBServerLibrary.Controllers;
using System.Configuration;
using System.IO;

namespace DBTestsite.Controllers
{
    public class DBTestsiteBaseController : HtmlController
    {
        public DBTestsiteBaseController()
        {
            SitesSection s_section = ConfigurationManager.GetSection("SitesSection") as SitesSection;
            ResourceLocation = s_section.SiteCollection[Path.GetFileNameWithoutExtension(typeof(DBTestsiteBaseController).Assembly.Location)].Resources;
            AssemblyLocation = Path.GetDirectoryName(typeof(DBTestsiteBaseController).Assembly.Location);
        }

        protected string GetResourcePath(string subpath)
        {
            return Path.Combine(ResourceLocation, subpath);
        }
    }
}
