/*
 * Turns a request path into a site, a controller instance and an action method by reflection over
 * the site's loaded assembly. The constructor walks the segments in order: the first picks a Site
 * from Site.Sites, the second a controller (by PathResolutionAttribute, by naming convention, or
 * the site's resource controller), the third an action method, and the rest become Path. When a
 * step fails, parsing stops with Valid false, and Redirect may carry a DefaultUriAttribute target
 * or a default-action path. Errors are logged to the console instead of thrown, so callers must
 * check Valid and Redirect.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Collections.Specialized;
using System.ServiceModel.Web;
using System.Text;
using System.Security.Policy;
using DBServerLibrary.Attributes;
using System.ServiceModel;

namespace DBServerLibrary.Server
{
    public class ParsedUri
    {
        /// <summary>
        /// Action tried when the path names only a module and a controller; a match leads to a
        /// redirect rather than a valid parse.
        /// </summary>
        private const string defaultAction = "index";

        // DBServer/HTTP/website/User/Notification/view/date/type
        public ParsedUri(WebOperationContext context, string path)
        {
            // These defaults stand if parsing stops early. Example: with a site keyed "shop", the
            // path "shop/user/view/a/b" gives controller shop.UserController, action View and Path
            // "a/b".
            Valid = false;
            Redirect = "";
            Query = new NameValueCollection();

            try
            {
                Site site = null;
                string[] tokens = path.Split('/');
                bool resource = false;
                // Prefix comes from the full request URI, not from path: it is the first non-empty
                // segment, so "/api/shop/user" gives "api".
                string[] referencePath = context.IncomingRequest.UriTemplateMatch.RequestUri.AbsolutePath.Split('/');
                foreach (string text in referencePath)
                {
                    if (text != null && text.Length > 0)
                    {
                        Prefix = text;
                        break;
                    }
                }
                // Split always yields at least one element, so this branch always runs.
                if (tokens.Length > 0)
                {
                    ModuleName = tokens[0];
                    // The site key is matched ignoring case, and First throws when nothing
                    // matches, which the catch below turns into an invalid result. ModuleName is
                    // then reset to the key's configured casing.
                    var item = Site.Sites.Where(p => p.Key.Equals(ModuleName, StringComparison.InvariantCultureIgnoreCase)).First();
                    site = item.Value;
                    Module = item.Value.Module;
                    ModuleName = item.Key;
                    ModuleFullName = Module.FullName;
                    Website = site;
                    if (Module == null)
                    {
                        return;
                    }
                }
                if (tokens.Length > 1)
                {
                    ControllerName = GetControllerName(ModuleName, tokens[1]);
                    if (ControllerName.Length > 0)
                    {
                        Controller = GetController(Module, ControllerName);
                    }
                    // Fallback for static resources: only when no controller resolved and the
                    // segment equals the site's ResourcePath, ignoring case under the current
                    // culture, is the shared resource controller used.
                    if (Controller == null &&
                        StringComparer.Create(System.Globalization.CultureInfo.CurrentCulture, true).Compare(tokens[1], site.ResourcePath) == 0)
                    {
                        ControllerName = site.ResourcesController.GetType().ToString();
                        Controller = site.ResourcesController;
                        resource = true;
                    }
                }
                // Without a controller the URL cannot be served; the assembly's
                // DefaultUriAttribute, or an empty string, becomes the redirect.
                if (Controller == null)
                {
                    Redirect = GetDefaultUriFromModule();
                    return;
                }
                // Resource requests always call Get and pass every remaining segment as Path, so
                // "shop/static/css/a.css" gives Path "css/a.css" when ResourcePath is "static".
                if (resource)
                {
                    ActionName = "Get";
                    Action = Controller.GetType().GetMethod(ActionName);
                    if (tokens.Length > 2)
                    {
                        Path = string.Join("/", tokens, 2, tokens.Length - 2);
                    }
                } else if (tokens.Length > 2)
                {
                    // GetMethod then needs an exact-case public method name and throws
                    // AmbiguousMatchException on overloads, which the outer catch logs.
                    ActionName = GetActionName(tokens[2]);
                    if (ActionName.Length > 0)
                    {
                        Action = Controller.GetType().GetMethod(ActionName);
                    }
                    if (Action == null)
                    {
                        Redirect = GetDefaultUriFromController();
                        return;
                    }
                    // Segments after the action are rejoined, for example "a/b" from
                    // "shop/user/view/a/b"; when there are none, Path stays null.
                    if (tokens.Length > 3)
                    {
                        Path = string.Join("/", tokens, 3, tokens.Length - 3);
                    }
                }
                else
                {
                    // When only a module and a controller are given and an Index action exists,
                    // the client is sent to the controller segment plus "/index". That path is
                    // relative and keeps the casing the user typed, and the parse stays invalid.
                    ActionName = GetActionName(defaultAction);
                    Action = Controller.GetType().GetMethod(ActionName);
                    if (Action != null)
                    {
                        Redirect = tokens[1] + "/" + defaultAction;
                    }
                    else
                    {
                        Redirect = GetDefaultUriFromController();
                    }
                    return;
                }
                // This is reached only when both the controller and the action resolved; query
                // parameters are copied in and the result becomes valid.
                Query.Add(context.IncomingRequest.UriTemplateMatch.QueryParameters);
                Valid = true;

            } catch (Exception e)
            {
                // Any exception, including a missing site, keeps the fields set so far and leaves
                // Valid false.
                Console.WriteLine(string.Format("ParsedUri {0}", e.Message));
            }
        }

        public Site Website { get; private set; }

        /// <summary>
        /// First non-empty segment of the full request path; null when it has none.
        /// </summary>
        public string Prefix { get; private set; }

        /// <summary>
        /// Holds the configured site key, so its casing may differ from the URL.
        /// </summary>
        public string ModuleName { get; private set; }

        public string ModuleFullName { get; private set; }

        public Assembly Module { get; private set; }

        /// <summary>
        /// Namespace-qualified type name, or for resources the resource controller's type name.
        /// </summary>
        public string ControllerName { get; private set; }

        /// <summary>
        /// A fresh instance per parse for normal controllers; for resources, the site's shared
        /// instance.
        /// </summary>
        public object Controller { get; private set; }

        public string ActionName { get; private set; }

        public MethodInfo Action { get; private set; }

        public string Path { get; private set; }

        public NameValueCollection Query { get; private set; }

        public bool Valid { get; private set; }

        /// <summary>
        /// Empty when there is nowhere to redirect; it may be a relative path such as "user/index".
        /// </summary>
        public string Redirect { get; private set; }

        /// <summary>
        /// An attribute match wins; otherwise the name becomes module.Capitalised + "Controller",
        /// e.g. "Site" and "user" give "Site.UserController". An empty input gives an empty name.
        /// </summary>
        private string GetControllerName(string assyName, string input)
        {
            // Only the first character is upper-cased and the rest keeps the input's casing, so
            // "uSER" gives "USER" before the suffix. Because Module.GetType is case-sensitive,
            // controllers found by convention must sit in a namespace spelled exactly like the
            // site key.
            string controller = GetControllerNameFromAttribute(Module, input);
            if (controller.Length == 0 && input.Length > 0)
            {
                StringBuilder stringBuilder = new StringBuilder();
                string tmp = input.ToLower();
                stringBuilder.Append(assyName);
                stringBuilder.Append(".");
                stringBuilder.Append(char.ToUpper(tmp[0]));
                stringBuilder.Append(input.Substring(1));
                stringBuilder.Append("Controller");
                controller = stringBuilder.ToString();
            }

            return controller;
        }

        /// <summary>
        /// Same casing rule as controllers without a suffix: "view" gives "View". GetMethod later
        /// matches case-sensitively. An empty input gives an empty name.
        /// </summary>
        private string GetActionName(string input)
        {
            // The attribute lookup searches the type named by ControllerName, so it must run after
            // ControllerName is set.
            string action = GetActionNameFromAttribute(Module, ControllerName, input);
            if (action.Length == 0 && input.Length > 0)
            {
                StringBuilder stringBuilder = new StringBuilder();
                string tmp = input.ToLower();
                stringBuilder.Append(char.ToUpper(tmp[0]));
                stringBuilder.Append(input.Substring(1));
                action = stringBuilder.ToString();
            }

            return action;
        }

        private string GetControllerNameFromAttribute(Assembly module, string attributeName)
        {
            string fullName = "";
            try
            {
                // Pairs each exported type with every PathResolutionAttribute it carries and keeps
                // the types whose attribute accepts the segment.
                var names = module.GetExportedTypes()
                    .Select(t=> new
                    {
                        t = t,
                        attributes = t.GetCustomAttributes(typeof(PathResolutionAttribute), true) as PathResolutionAttribute[]
                    })
                    .SelectMany(e => e.attributes, (e, attribute) => new { e, attribute })
                    .Where(e => e.attribute.TestPath(attributeName))
                    .Where(e => e.e.attributes != null && e.e.attributes.Length > 0)
                    .Select(e=> e.e.t);

                // More than one match throws, but the catch below swallows it, so an ambiguous
                // path falls back to the naming convention instead of failing.
                if (names.Count() > 1)
                {
                    string listTypeName = string.Join(",", names.Select((t) => (
                        string.Format("{0}", t.ToString())
                    )));
                    throw new AmbiguousMatchException(string.Format("Multiple definition for a controller path: {0}", listTypeName));
                }
                if (names.Count() > 0)
                {
                    // ToString gives the namespace-qualified name that GetController later
                    // resolves in the assembly.
                    fullName = names.First().ToString();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("GetControllerNameFromAttribute {0}", e.Message));
            }
            return fullName;
        }

        private string GetActionNameFromAttribute(Assembly module, string controllerName, string attributeName)
        {
            string methodName = "";
            try
            {
                // DeclaredOnly limits attribute matching to public instance methods declared on
                // the controller itself, while the later GetMethod call also sees inherited ones.
                var bindingFlags = BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.Public;
                // Pairing the type name with the module's full name lets Type.GetType search the
                // site's assembly; if it returns null, the resulting exception is logged and no
                // name is returned.
                var controllerFullname = string.Format("{0}, {1}", controllerName, module.FullName);
                Type type = Type.GetType(controllerFullname);
                var names = type.GetMethods(bindingFlags)
                    .Select(m => new
                    {
                        m = m,
                        attributes = m.GetCustomAttributes(typeof(PathResolutionAttribute), true) as PathResolutionAttribute[]
                    })
                    .SelectMany(e => e.attributes, (e, attribute) => new { e, attribute })
                    .Where(e => e.attribute.TestPath(attributeName))
                    .Where(e => e.e.attributes != null && e.e.attributes.Length > 0)
                    .Select(e => e.e.m);

                // As with controllers, ambiguity is logged and answered with an empty name, so the
                // convention name is tried next.
                if (names.Count() > 1)
                {
                    string listTypeName = string.Join(",", names.Select((t) => (
                        string.Format("{0}", t.Name)
                    )));
                    throw new AmbiguousMatchException(string.Format("Multiple definition for an action path: {0}", listTypeName));
                }
                if (names.Count() > 0)
                {
                    methodName = names.First().Name;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("GetActionNameFromAttribute {0}", e.Message));
            }
            return methodName;
        }

        private object GetController(Assembly module, string name)
        {
            object controller = null;
            try
            {
                Type type;
                // The per-site cache maps a type name to its Type; names that are not found are
                // not cached, so they are searched again on every request.
                if (Website.Controllers.ContainsKey(name))
                {
                    type = Website.Controllers[name];
                }
                else
                {
                    type = Module.GetType(name);
                    if (type != null)
                    {
                        Website.Controllers.Add(name, type);
                    }
                }
                if (type != null)
                {
                    // This needs a public parameterless constructor; otherwise the exception is
                    // logged and null is returned.
                    controller = Activator.CreateInstance(type);
                    if (controller != null)
                    {
                        return controller;
                    }
                }
            } catch (Exception e)
            {
                Console.WriteLine(string.Format("GetController {0}", e.Message));
            }

            return null;
        }

        private string GetDefaultUriFromModule()
        {
            string defaultUri = "";
            if (Module != null)
            {
                // Reads the assembly-level attribute, giving an empty string when the module is
                // missing or has no such attribute.
                DefaultUriAttribute a = Module.GetCustomAttribute(typeof(DefaultUriAttribute)) as DefaultUriAttribute;
                if (a != null)
                {
                    defaultUri = a.Uri;
                }
            }

            return defaultUri;
        }

        private string GetDefaultUriFromController()
        {
            string defaultUri = "";
            if (Controller != null)
            {
                // Same lookup on the controller's class.
                var a = Controller.GetType().GetCustomAttribute(typeof(DefaultUriAttribute)) as DefaultUriAttribute;
                if (a != null)
                {
                    defaultUri = a.Uri;
                }
            }

            return defaultUri;
        }
    }
}
