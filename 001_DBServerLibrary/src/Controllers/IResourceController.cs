/*
 * Contract for a controller that answers a named resource with a Response.
 */
using DBServerLibrary.Server;

namespace DBServerLibrary.Controllers
{
    public interface IResourceController {
        Response Get(string resource);
    }
}
