/*
 * Loads each configured site's assembly and finds its error and resource controllers by interface.
 * A static dictionary, built once from the SitesSection configuration before Site is first used,
 * maps each site name to its Site. ParsedUri looks sites up there and caches controller types in
 * each site's Controllers dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.Reflection;
using System.IO;
using DBServerLibrary.Configurations;
using DBServerLibrary.Controllers;
using DBServerLibrary.Attributes;

namespace DBServerLibrary.Server
{
    public class Site
    {
        public Site(string path, string module)
        {
            Controllers = new Dictionary<string, Type>();
            Name = module;
            Location = path;
            ResourcePath = "";
            try
            {
                // The assembly file is the site name plus ".dll" inside Location; any failure here
                // is only logged, leaving Module null and ResourcePath empty.
                Module = Assembly.LoadFrom(Path.Combine(Location, Name + ".dll"));
                if (Module != null)
                {
                    FullName = Module.FullName;
                    // The first type implementing IErrorController replaces the default
                    // ErrorController set by the field initializer, which runs before this
                    // constructor body.
                    List<Type> errorControllerTypes = Module.GetTypes().Where(type => type.GetInterfaces().Contains(typeof(IErrorController))).ToList();
                    if (errorControllerTypes.Count > 0)
                    {
                        errorControllerType = errorControllerTypes.First();
                    }
                    List<Type> resourceControllerTypes = Module.GetTypes().Where(type => type.GetInterfaces().Contains(typeof(IResourceController))).ToList();
                    if (resourceControllerTypes.Count > 0)
                    {
                        // One resource controller instance is created here and shared by every
                        // request to this site; its ResourceControllerAttribute path is the
                        // segment ParsedUri matches.
                        ResourcesController = (IResourceController)Activator.CreateInstance(resourceControllerTypes.First());
                        var a = ResourcesController.GetType().GetCustomAttribute(typeof(ResourceControllerAttribute)) as ResourceControllerAttribute;
                        if (a != null)
                        {
                            ResourcePath = a.Path;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Site {0}", e.Message);
            }
        }

        private static Dictionary<string, Site> InitializeDictionary()
        {
            Dictionary<string, Site> sites = new Dictionary<string, Site>();
            try
            {
                SitesSection config = ConfigurationManager.GetSection("SitesSection") as SitesSection;
                // With no SitesSection the dictionary stays empty.
                if (config != null)
                {
                    foreach (SiteElement site in config.SiteCollection)
                    {
                        // Each site lives in the section's location directory, or in a
                        // subdirectory of it when the site gives a path.
                        string directoryName = config.Location.Path;
                        if (site.Path.Length > 0)
                        {
                            directoryName = System.IO.Path.Combine(directoryName, site.Path);
                        }
                        // Add throws on a duplicate site name. Like configuration errors, it is
                        // logged and rethrown, so the static initializer fails and any use of Site
                        // then raises TypeInitializationException.
                        sites.Add(site.Name, new Site(directoryName, site.Name));
                    }
                }
            }
            catch (ConfigurationErrorsException e)
            {
                Console.WriteLine("Site {0}, {1}", e.Filename, e.Message);
                throw;
            }
            catch (Exception e)
            {
                Console.WriteLine("Site {0}", e.Message);
                throw;
            }

            return sites;
        }

        private static Dictionary<string, Site> sites = InitializeDictionary();

        public static Dictionary<string, Site> Sites { get { return sites; } }

        /// <summary>
        /// Type cache keyed by controller type name, filled by ParsedUri.GetController.
        /// </summary>
        public Dictionary<string, Type> Controllers { get; private set; }

        public string Name { get; private set; }

        public string FullName { get; private set; }

        public Assembly Module { get; private set; }

        public string Location { get; private set; }


        Type errorControllerType = typeof(DBServerLibrary.Controllers.ErrorController);
        public Type ErrorControllerType { get { return errorControllerType; } }
        /// <summary>
        /// Creates a new error controller on every read.
        /// </summary>
        public IErrorController ErrorController {
            get {
                IErrorController controller = null;
                if (errorControllerType != null)
                {
                    controller = (IErrorController)Activator.CreateInstance(errorControllerType);
                }
                return controller;
            }
        }

        public IResourceController ResourcesController { get; private set; }

        public string ResourcePath { get; private set; }
    }
}
