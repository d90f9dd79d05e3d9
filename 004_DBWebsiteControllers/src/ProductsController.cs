/*
 * Serves three product pages. Each action loads its own HTML template, replaces {header} with the
 * rendered heading and {menu} with the shared menu fragment, and returns the page as text/html
 * with status OK. The DefaultUri attribute names /products/index as the controller's default
 * address.
 */
using System;
using DBServerLibrary.Server;
using DBServerLibrary.Attributes;
using DBServerLibrary;
using System.Net;

namespace DBWebsite.Controllers
{
    [PathResolution(Path = "products", CaseSensitive = false)]
    [DefaultUri("/products/index")]
    public class ProductsController : DBWebsiteBaseController
    {
        public ProductsController()
            : base()
        {
        }

        [PathResolution(Path = "index", CaseSensitive = false)]
        public Response Index(Session session)
        {
            // Replace substitutes every occurrence of each token, and a template that lacks a
            // token passes through that step unchanged.
            var fullPage = ReadFile(GetResourcePath("products.html"))
                .Replace("{header}", new HeadingRenderer().GetHeading())
                .Replace("{menu}", ReadFile(GetResourcePath("menu.html")));
            return new Response(fullPage, HttpStatusCode.OK, "text/html");
        }

        [PathResolution(Path = "web", CaseSensitive = false)]
        public Response Web(Session session)
        {
            var fullPage = ReadFile(GetResourcePath("web.html"))
                .Replace("{header}", new HeadingRenderer().GetHeading())
                .Replace("{menu}", ReadFile(GetResourcePath("menu.html")));
            return new Response(fullPage, HttpStatusCode.OK, "text/html");
        }

        [PathResolution(Path = "other", CaseSensitive = false)]
        public Response Other(Session session)
        {
            var fullPage = ReadFile(GetResourcePath("other.html"))
                .Replace("{header}", new HeadingRenderer().GetHeading())
                .Replace("{menu}", ReadFile(GetResourcePath("menu.html")));
            return new Response(fullPage, HttpStatusCode.OK, "text/html");
        }
    }
}
