/*
 * Configuration element for one processor entry, exposing its required name, path and args XML
 * attributes as strings kept in the base property bag.
 */
using System.Configuration;

namespace DBServerLibrary.Configurations
{
	public class ProcessorElement : ConfigurationElement
    {
		/// <summary>
		/// This value is also the key ProcessorElementCollection uses to find entries.
		/// </summary>
		[ConfigurationProperty("name", DefaultValue = "", IsRequired = true)]
		public string Name {
			get { return (string)base["name"]; }
			set { base["name"] = value; }
		}

		[ConfigurationProperty("path", DefaultValue = "", IsRequired = true)]
		public string Path {
			get { return (string)base["path"]; }
			set { base["path"] = value; }
		}

		[ConfigurationProperty("args", DefaultValue = "", IsRequired = true)]
		public string Arguments {
			get { return (string)base["args"]; }
			set { base["args"] = value; }
		}

	}
}
