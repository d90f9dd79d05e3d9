/*
 * WCF REST contract that sends every GET, POST, PUT and DELETE request under the service's base
 * address to one method per verb. The remaining path arrives as a string, and the body as a raw
 * stream.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO;

namespace DBServerLibrary.Interfaces
{
    [ServiceContract(Namespace = "http://galviza.net/dbwebservice")]
    public interface IDBWebService {
        /// <summary>
        /// The `{*path}` wildcard captures the whole remaining path, slashes included, so the
        /// service does its own routing.
        /// </summary>
        [OperationContract(Name = "Get")]
        [WebGet(UriTemplate = "/{*path}")]
        Stream Get(String path);

        [WebInvoke(Method = "POST", UriTemplate = "/{*path}")]
        [OperationContract(Name = "Post")]
        Stream Post(String path, Stream input);

        [WebInvoke(Method = "PUT", UriTemplate = "/{*path}")]
        [OperationContract(Name = "Put")]
        Stream Put(String path, Stream input);

        [WebInvoke(Method = "DELETE", UriTemplate = "/{*path}")]
        [OperationContract(Name = "Delete")]
        Stream Delete(String path, Stream input);
    }
}
