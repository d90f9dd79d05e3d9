/*
 * Contract for building an error page for a status code and returning it as a Response.
 */
namespace DBServerLibrary.Controllers {
    using Server;

    public interface IErrorController {

        void Initialize(int code);

        void Initialize(int code, string reason);

        Response Error {
            get;
        }
    }
}
