using DBServerLibrary.Server;
using DBServerLibrary.Processors;

namespace DBServerLibrary.Controllers
{
    /// <summary>
    /// Initialize resets Error for a new status code and optional reason before Error is read.
    /// </summary>
    public interface IErrorController {
        void Initialize(int code);
        void Initialize(int code, string reason);
        Response Error { get; }
    }
}
