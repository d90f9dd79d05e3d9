/*
 * Hosts the DBWebService REST service over WCF under this machine's host name. A plain HTTP
 * endpoint is always attempted, and an HTTPS endpoint is added only when the local machine's
 * personal certificate store holds a certificate matching the configured cert subject name. Before
 * the host opens, each HTTP or HTTPS endpoint is registered through native HttpAccess.dll calls.
 * The same endpoints are unregistered when the operator presses Enter or when opening fails. Ports
 * and the certificate subject come from DBWebHostSettings.Default, and all sessions are cleared on
 * exit whatever the outcome.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using DBServerLibrary;
using DBServerLibrary.Interfaces;
using System.Runtime.InteropServices;
using System.ServiceModel.Description;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Channels;


namespace DBWebHost
{
    class Program
    {
        private const string nonSecureTemplate = "http://{0}:{1}/dbwebservice";
        private const string secureTemplate = "https://{0}:{1}/dbwebservice";
        private static Type implementationType = typeof(DBWebService);
        private static Type interfaceType = typeof(IDBWebService);
        [DllImport("HttpAccess.dll", CharSet = CharSet.Unicode)]
        private static extern int ApplyHttpServerPermissions(string url, int port);
        [DllImport("HttpAccess.dll", CharSet = CharSet.Unicode)]
        private static extern int RemoveHttpServerPermissions(string url, int port);
        [DllImport("HttpAccess.dll", CharSet = CharSet.Unicode)]
        private static extern int ApplySecureHttpServerPermissions(string url, int port, string appid, string thumbprint);
        [DllImport("HttpAccess.dll", CharSet = CharSet.Unicode)]
        private static extern int RemoveSecureHttpServerPermissions(string url, int port, string appid, string thumbprint);

        /// <summary>
        /// Walks every endpoint in the host description. HTTP endpoints pass path and port, HTTPS
        /// endpoints also pass a GUID string and the certificate thumbprint, and endpoints with any
        /// other scheme are skipped.
        /// </summary>
        static void ApplyPermissions(ServiceHost host)
        {
            Console.WriteLine("Applying permissions to {0}.", host.Description.ServiceType);
            foreach (ServiceEndpoint endpoint in host.Description.Endpoints)
            {
                if (endpoint.ListenUri.Scheme == Uri.UriSchemeHttp)
                {
                    // PathAndQuery holds only the path, for example /dbwebservice, so the host
                    // name does not reach the native call.
                    string eppath = endpoint.Address.Uri.PathAndQuery;
                    ApplyHttpServerPermissions(eppath, endpoint.Address.Uri.Port);
                }
                else if (endpoint.ListenUri.Scheme == Uri.UriSchemeHttps)
                {
                    string eppath = endpoint.Address.Uri.PathAndQuery;
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    string app = assembly.GetType().GUID.ToString();
                    string certhash = GetThumbprint();
                    ApplySecureHttpServerPermissions(eppath, endpoint.Address.Uri.Port, app, certhash);
                }
            }
        }
        /// <summary>
        /// Mirrors ApplyPermissions endpoint by endpoint, handing the native removal calls the same
        /// path, port, GUID and thumbprint values.
        /// </summary>
        static void RemovePermissions(ServiceHost host)
        {
            Console.WriteLine("Removing permissions to {0}.", host.Description.ServiceType);
            foreach (ServiceEndpoint endpoint in host.Description.Endpoints)
            {
                if (endpoint.ListenUri.Scheme == Uri.UriSchemeHttp)
                {                    
                    string eppath = endpoint.Address.Uri.PathAndQuery;
                    RemoveHttpServerPermissions(eppath, endpoint.Address.Uri.Port);
                }
                else if (endpoint.ListenUri.Scheme == Uri.UriSchemeHttps)
                {
                    string eppath = endpoint.Address.Uri.PathAndQuery;
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    string app = assembly.GetType().GUID.ToString();
                    string certhash = GetThumbprint();
                    RemoveSecureHttpServerPermissions(eppath, endpoint.Address.Uri.Port, app, certhash);
                }
            }
        }
        /// <summary>
        /// Returns the hash string of the first certificate whose subject name contains the
        /// configured cert value, or an empty string when nothing matches. The false argument lets
        /// expired or untrusted certificates match as well.
        /// </summary>
        static string GetThumbprint()
        {
            string thumbprint = "";
            string subjname = DBWebHostSettings.Default.cert;
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection coll = store.Certificates.Find(X509FindType.FindBySubjectName, subjname, false);
            if (coll.Count > 0)
                thumbprint = coll[0].GetCertHashString();
            return thumbprint;
        }
        /// <summary>
        /// Uses the same lookup as GetThumbprint, so a true result here means GetThumbprint yields
        /// a non-empty hash.
        /// </summary>
        static bool IsValidCertificate()
        {
            string subjname = DBWebHostSettings.Default.cert;
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection coll = store.Certificates.Find(X509FindType.FindBySubjectName, subjname, false);
            return coll.Count > 0;
        }
        static void Main(string[] args)
        {
            // Falls back to localhost so the URI templates always get a non-empty host.
            string hostname = Dns.GetHostName();
            if (hostname.Length == 0)
                hostname = "localhost";

            bool validCertificate = IsValidCertificate();

            int port = DBWebHostSettings.Default.port;
            int secureport = DBWebHostSettings.Default.secureport;

            Uri nonsecureuri = new Uri(String.Format(nonSecureTemplate,hostname,port));
            // Built even without a certificate; it is used only when validCertificate is true.
            Uri secureuri = new Uri(String.Format(secureTemplate, hostname, secureport));
            WebServiceHost host = new WebServiceHost(implementationType);
            // In streamed mode MaxBufferSize covers only the buffered headers (64 KiB), while
            // message bodies up to 67108864 bytes (64 MiB) stream through.
            WebHttpBinding nonsecureBinding = new WebHttpBinding(WebHttpSecurityMode.None);
            nonsecureBinding.TransferMode = TransferMode.Streamed;
            nonsecureBinding.MaxBufferSize = 65536;
            nonsecureBinding.MaxReceivedMessageSize = 67108864;
            // Transport mode gives HTTPS; this binding keeps the default size limits and buffered
            // transfer.
            WebHttpBinding secureBinding = new WebHttpBinding(WebHttpSecurityMode.Transport);
            try
            { 
                // A failure here is only printed, so the host may still open with just the secure
                // endpoint.
                host.AddServiceEndpoint(interfaceType, nonsecureBinding, nonsecureuri);
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
            }

            //if valid cert then add secure service:
            if(validCertificate)
                host.AddServiceEndpoint(interfaceType, secureBinding, secureuri);
            try
            { 
                Console.WriteLine("Opening host to {0}", nonsecureuri.AbsoluteUri);
                // Runs before Open, which needs the URL permissions to listen without
                // administrator rights.
                ApplyPermissions(host);
                host.Open();

                // Blocks until Enter is pressed while the opened host serves requests.
                Console.ReadLine();
                RemovePermissions(host);
            }
            catch(Exception e)
            {
                Console.WriteLine(e);
                // Abort is used because a host whose Open threw may be faulted, and Close on a
                // faulted host throws.
                host.Abort();
                RemovePermissions(host);
                Console.WriteLine("Press enter to leave...");
                Console.ReadLine();
            }
            finally
            {
                // Sits in finally, so sessions are cleared after both the normal and the error
                // path.
                DBServerLibrary.Server.Session.RemoveAllSessions();
                Console.WriteLine("Leaving host services.");
            }
        }
    }
}
