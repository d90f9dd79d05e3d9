/*
 * Collection of processor elements keyed by their name attribute, with lookup by position and by
 * name on top of the base collection.
 */
using System.Configuration;

namespace DBServerLibrary.Configurations
{
	public class ProcessorElementCollection : ConfigurationElementCollection
	{
		protected override ConfigurationElement CreateNewElement()
		{
			return new ProcessorElement();
		}

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ProcessorElement)element).Name;
        }

        public ProcessorElement this[int index]
        {
            get { return (ProcessorElement)BaseGet(index); }
            // Replacing by index first removes whatever sits at that position, then inserts the
            // new element there.
            set
            {
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        }

        public new ProcessorElement this[string name]
        {
            get { return (ProcessorElement)BaseGet(name); }
        }

        /// <summary>
        /// Unlike the name indexer above, this goes to the base configuration-property indexer, so
        /// it reads and writes a property by name rather than finding an element.
        /// </summary>
        public object this[string name, string str = null] {
            get
            {
                return base[name];
            }
            set
            {
                base[name] = value;
            }
        }
    }
}
