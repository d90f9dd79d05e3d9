/*
 * Serves every HTTP request the WCF service receives. GET and POST share one flow. It binds the
 * caller's session, parses the path into a site, controller and action, copies request headers
 * into the query collection, and then calls the action through reflection. The action's parameters
 * are filled by type or name. A `Response` with status OK is streamed back with a session cookie,
 * and Found becomes a redirect. Every other outcome, including thrown exceptions and an invalid
 * path, ends in an HTML error page from the site's error controller, or from a default controller
 * when no site was matched. PUT and DELETE always answer with an error page.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Web;
using DBServerLibrary.Controllers;
using DBServerLibrary.Extensions;
using DBServerLibrary.Interfaces;
using System.Text;
using System.Web;
using DBServerLibrary.Server;

namespace DBServerLibrary
{
    /// <summary>
    /// `PerCall` gives each request a new service instance. `Prefix` address filtering lets one
    /// endpoint accept any address that begins with its base address.
    /// </summary>
    [ServiceBehavior(
        IncludeExceptionDetailInFaults=true,
        InstanceContextMode=InstanceContextMode.PerCall,
        ConcurrencyMode=ConcurrencyMode.Single, 
        AddressFilterMode=AddressFilterMode.Prefix)]
    public class DBWebService : IDBWebService
    {
        static string agent = "DBWebService " + typeof(DBWebService).Assembly.GetName().Version + "; ";
        private void SetServerHeader(WebOperationContext context)
        {
            context.OutgoingResponse.Headers[HttpResponseHeader.Server] = DBWebService.agent;
        }
        public Stream Get(string path)
        {
            string error = "";
            var context = WebOperationContext.Current;
            SetServerHeader(context);
            // Binds the session for this request to the static `Session.CurrentSession`, where
            // code invoked later, such as `PhpProcessor`, reads it.
            Session.CurrentSession = Session.GetSession(context);            
            // The cookie carries the session id and expires five minutes from local time. It is
            // attached only to OK responses.
            HttpCookie cookie = new HttpCookie("id", Session.CurrentSession.Id.ToString());
            cookie.Expires = DateTime.Now.AddMinutes(5);
            var parsedUri = new ParsedUri(context, path);
            IErrorController errorController = null;
            // Headers are added into the same collection as the query string, so an action sees
            // both. A header whose key matches a query parameter adds a second value under that
            // key rather than replacing it.
            foreach (string key in context.IncomingRequest.Headers.Keys)
            {
                parsedUri.Query.Add(key, context.IncomingRequest.Headers[key]);
            }
            try
            {
                if (parsedUri.Valid)
                {
                    // Records which site this session last used. `PhpProcessor` reads this "site"
                    // property to pick the site's error controller.
                    if (Session.CurrentSession.Properties.ContainsKey("site"))
                    {
                        Session.CurrentSession.Properties["site"] = parsedUri.ModuleName;
                    }
                    else
                    {
                        Session.CurrentSession.Properties.Add("site", parsedUri.ModuleName);
                    }
                    // Site names match without regard to case. If no site matches, `First()`
                    // throws, and the catch below turns that into an error page.
                    var site = Site.Sites.Where(p => p.Key.Equals(parsedUri.ModuleName, StringComparison.InvariantCultureIgnoreCase)).First().Value;
                    errorController = site.ErrorController;
                    var controller = parsedUri.Controller;
                    var operation = parsedUri.Action;
                    // Arguments are bound by parameter type, not by order of the URL. Any
                    // parameter that fits none of the rules stays null. A string parameter
                    // receives the path only when it is named "resource".
                    var operationParameters = operation.GetParameters();
                    object[] args = null;

                    if (operationParameters.Length>0)
                    {
                        args = new object[operationParameters.Length];
                        foreach (var pInfo in operationParameters)
                        {
                            if (pInfo.ParameterType.Equals(typeof(string))&& pInfo.Name=="resource")
                            {
                                args[pInfo.Position] = parsedUri.Path;
                            }

                            if (pInfo.ParameterType.Equals(typeof(NameValueCollection)))
                            {
                                args[pInfo.Position] = parsedUri.Query;
                            }
                            if (pInfo.ParameterType.Equals(typeof(Request)))
                            {
                                args[pInfo.Position] = new Request(parsedUri.Query);
                            }
                        }
                    }
                    // A passed null `args` suits parameterless actions. Exceptions thrown inside
                    // the action arrive wrapped, which is why the catch prefers the inner
                    // exception's message.
                    var result = operation.Invoke(controller, args);
                    if (result.GetType() == typeof(Response)) {
                        Response response = (Response)result;
                        switch (response.Status) {
                            case HttpStatusCode.OK:
                                context.OutgoingResponse.ContentType = response.ContentType;
                                // Only a successful response renews the session cookie. The
                                // action's stream is handed to WCF, which reads it from its
                                // current position.
                                context.OutgoingResponse.Headers[HttpResponseHeader.SetCookie] = new CookieAccessor(cookie).ToString();
                                return response.Output;
                            case HttpStatusCode.Found:
                                // For example, prefix "api", module "Docs" and redirect "index"
                                // give "/api/docs/index". The `Replace` collapses the double slash
                                // that an empty prefix or part would leave.
                                context.OutgoingResponse.Location = String.Format("/{0}/{1}/{2}",
                                                parsedUri.Prefix, parsedUri.ModuleName.ToLower(), response.GetRedirectUri()).Replace("//", "/");
                                // The action's own body is discarded because a redirect is sent
                                // with an empty body.
                                response.Output.Close();
                                context.OutgoingResponse.StatusCode = response.Status;
                                context.OutgoingResponse.ContentType = "text/plain";
                                return new MemoryStream(Encoding.UTF8.GetBytes(""));
                            // Any other status closes the action's stream and falls through to the
                            // error page after the try block.
                            default:
                                response.Output.Close();
                                break;
                        }
                    }
                }
                else if (parsedUri.Redirect.Length > 0 && parsedUri.Module!=null)
                {
                    // For a path that did not parse but names a known module and a redirect
                    // target, the request is sent to that target inside the module.
                    context.OutgoingResponse.Location = String.Format("/{0}/{1}/{2}",
                                    parsedUri.Prefix, parsedUri.ModuleName.ToLower(), parsedUri.Redirect).Replace("//", "/");
                    context.OutgoingResponse.StatusCode = HttpStatusCode.Found;
                    context.OutgoingResponse.ContentType = "text/plain";
                    return new MemoryStream(Encoding.UTF8.GetBytes(""));
                }

            }
            catch (Exception E)
            {
                // The message is taken from the inner exception when there is one, then prefixed
                // with the verb, as in "Get ...".
                if (E.InnerException==null) {
                    error = E.Message;
                }
                else
                {
                    error = E.InnerException.Message;
                }
                error = String.Format("Get {0}", error);
            }
            // A site's own error controller is reused when the site was found before the failure.
            // Otherwise a default one is built. Both are given 404 and the collected message,
            // which is empty when nothing threw.
            if (errorController == null) {
                errorController = new ErrorController(404, error);
            } else {
                errorController.Initialize(404, error);
            }
            context.OutgoingResponse.ContentType = "text/html";
            var page = errorController.Error;
            context.OutgoingResponse.StatusCode = page.Status;
            // The page stream is rewound because it may have been written to already, and WCF
            // streams from the current position.
            page.Output.Seek(0, SeekOrigin.Begin);
            return page.Output;
        }

        /// <summary>
        /// Same flow as `Get`, with three differences. The request body is bound to `Stream`
        /// parameters and passed into `Request` together with the content length and type. The
        /// session's "site" property is not updated here. An invalid path always yields the error
        /// page, with no redirect branch.
        /// </summary>
        public Stream Post(String path, Stream input)
        {
            string error = "";
            var context = WebOperationContext.Current;
            SetServerHeader(context);
            Session.CurrentSession = Session.GetSession(context);            
            HttpCookie cookie = new HttpCookie("id", Session.CurrentSession.Id.ToString());
            cookie.Expires = DateTime.Now.AddMinutes(5);
            String contentType = context.IncomingRequest.ContentType;
            long contentLength = context.IncomingRequest.ContentLength;
            var parsedUri = new ParsedUri(context, path);
            IErrorController errorController = null;
            foreach (string key in context.IncomingRequest.Headers.Keys)
            {
                parsedUri.Query.Add(key, context.IncomingRequest.Headers[key]);
            }
            try
            {
                if (parsedUri.Valid)
                {
                    var site = Site.Sites.Where(p => p.Key.Equals(parsedUri.ModuleName,StringComparison.InvariantCultureIgnoreCase)).First().Value;
                    errorController = site.ErrorController;
                    var controller = parsedUri.Controller;
                    var operation = parsedUri.Action;
                    var operationParameters = operation.GetParameters();
                    object[] args = null;
                    if (operationParameters.Length > 0)
                    {
                        args = new object[operationParameters.Length];
                        foreach (var pInfo in operationParameters)
                        {
                            if (pInfo.ParameterType.Equals(typeof(string))&& pInfo.Name=="resource")
                            {
                                args[pInfo.Position] = parsedUri.Path;
                            }
                            if (pInfo.ParameterType.Equals(typeof(NameValueCollection)))
                            {
                                args[pInfo.Position] = parsedUri.Query;
                            }
                            if (pInfo.ParameterType.Equals(typeof(Stream)))
                            {
                                args[pInfo.Position] = input;
                            }
                            // A `Stream` parameter and a `Request` parameter in one action would
                            // both be handed the same `input` object.
                            if (pInfo.ParameterType.Equals(typeof(Request)))
                            {
                                args[pInfo.Position] = new Request(parsedUri.Query, input, contentLength, contentType);
                            }
                        }                            
                    }
                    var result = operation.Invoke(controller, args);
                    if (result.GetType() == typeof(Response))
                    {
                        Response response = (Response)result;
                        switch (response.Status)
                        {
                            case HttpStatusCode.OK:
                                context.OutgoingResponse.ContentType = response.ContentType;
                                context.OutgoingResponse.Headers[HttpResponseHeader.SetCookie] = new CookieAccessor(cookie).ToString();
                                return response.Output;
                            case HttpStatusCode.Found:
                                context.OutgoingResponse.Location = String.Format("/{0}/{1}/{2}",
                                                parsedUri.Prefix, parsedUri.ModuleName.ToLower(), response.GetRedirectUri()).Replace("//", "/");
                                response.Output.Close();
                                context.OutgoingResponse.StatusCode = response.Status;
                                context.OutgoingResponse.ContentType = "text/plain";
                                return new MemoryStream(Encoding.UTF8.GetBytes(""));
                            default:
                                response.Output.Close();
                                break;
                        }
                    }
                }
            }
            catch (Exception E)
            {
                if (E.InnerException == null)
                {
                    error = E.Message;
                }
                else
                {
                    error = E.InnerException.Message;
                }
                error = String.Format("Post {0}", error);
            }
            if (errorController == null) {
                errorController = new ErrorController(404, error);
            } else {
                errorController.Initialize(404, error);
            }
            context.OutgoingResponse.ContentType = "text/html";
            var page = errorController.Error;
            context.OutgoingResponse.StatusCode = page.Status;
            page.Output.Seek(0, SeekOrigin.Begin);
            return page.Output;
        }

        /// <summary>
        /// PUT is not routed to any controller. The reply is always the default error controller's
        /// page, given 404 and an empty message, and encoded as UTF-8 from the page's string form.
        /// </summary>
        public Stream Put(String path, Stream input)
        {
            string error = "";
            var context = WebOperationContext.Current;
            IErrorController errorController = new ErrorController(404, error);
            var page = errorController.Error;
            context.OutgoingResponse.ContentType = "text/html";
            context.OutgoingResponse.StatusCode = page.Status;
            return new MemoryStream(Encoding.UTF8.GetBytes(page.ToString()));
        }

        /// <summary>
        /// DELETE is answered the same way as PUT. The path and the body are ignored.
        /// </summary>
        public Stream Delete(String path, Stream input)
        {
            string error = "";
            var context = WebOperationContext.Current;
            IErrorController errorController = new ErrorController(404, error);
            var page = errorController.Error;
            context.OutgoingResponse.ContentType = "text/html";
            context.OutgoingResponse.StatusCode = page.Status;
            return new MemoryStream(Encoding.UTF8.GetBytes(page.ToString()));
        }
    }
}
