/*
 * Maps a custom configuration section to typed classes: a `location` element with a required path,
 * and a collection of `site` elements keyed by name. Each site element carries a name, path,
 * resources folder and argument string. The section object exposes the location element and the
 * collection. The collection creates new `SiteElement` entries while the configuration is read,
 * and can look them up by position or by name.
 */
using System;
using System.Configuration;

namespace DBServerLibrary.Configurations
{
    public class SitesSection : ConfigurationSection
    {
        public SitesSection()
        {
        }

        /// <summary>
        /// Constant holding the string "SitesSection".
        /// </summary>
        public const string SectionName = "SitesSection";

        [ConfigurationPropertyAttribute("location")]
        public LocationElement Location
        {
            get { return (LocationElement)this["location"]; }
            set { this["location"] = value; }
        }

        private const string SitesCollectionName = "SiteCollection";
        /// <summary>
        /// The `AddItemName` setting makes the entries inside `SiteCollection` appear as `&lt;site
        /// .../&gt;` elements instead of the default `&lt;add .../&gt;`.
        /// </summary>
        [ConfigurationProperty(SitesCollectionName)]
        [ConfigurationCollection(typeof(SiteElementCollection), AddItemName = "site")]
        public SiteElementCollection SiteCollection
        {
            get
            { return (SiteElementCollection)base[SitesCollectionName]; }
        }

    }

    public class SiteElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new SiteElement();
        }
        /// <summary>
        /// Sites are keyed by their `name` attribute, which is required. The string indexer below
        /// looks entries up by this value.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((SiteElement)element).Name;
        }
        public SiteElement this[int index]
        {
            get { return (SiteElement)BaseGet(index); }
            // Setting an index replaces the entry there: any existing element is removed first,
            // and the new one is inserted at the same position.
            set
            {
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        }
        /// <summary>
        /// Returns the site with the given name, or null when no entry has that key.
        /// </summary>
        public new SiteElement this[string name]
        {
            get { return (SiteElement)BaseGet(name); }
        }
        /// <summary>
        /// Unlike the one-argument indexer, this reads and writes the collection element's own
        /// configuration properties through the base indexer, not sites by name. The second
        /// argument is not used.
        /// </summary>
        public object this[string name, string str = null]
        {
            get { return base[name]; }
            set { base[name] = value; }
        }
    }

    public class LocationElement : ConfigurationElement
    {
        public LocationElement() { }

        // The Path property.
        [ConfigurationPropertyAttribute("path", IsRequired = true, DefaultValue = "")]
        public String Path
        {
            get { return (String)this["path"]; }
            set { this["path"] = value; }
        }
    }
    public class SiteElement : ConfigurationElement
    {
        public SiteElement() { }

        // The Name property.
        [ConfigurationPropertyAttribute("name",IsRequired=true, DefaultValue = "")]
        public String Name
        {
            get { return (String)this["name"]; }
            set { this["name"] = value; }
        }

        // The Path property.
        [ConfigurationPropertyAttribute("path", IsRequired = false, DefaultValue = "")]
        public String Path
        {
            get { return (String)this["path"]; }
            set { this["path"] = value; }
        }

        // The Resources property
        [ConfigurationPropertyAttribute("resources", IsRequired = false, DefaultValue = "Resources")]
        public String Resources
        {
            get { return (String)this["resources"]; }
            set { this["resources"] = value; }
        }

        // The Args property.
        [ConfigurationPropertyAttribute("args", IsRequired = false, DefaultValue = "")]
        public String Arguments
        {
            get { return (String)this["args"]; }
            set { this["args"] = value; }
        }
    }
}
