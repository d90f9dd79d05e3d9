/*
 * Configuration section holding the processor list, read from a ProcessorCollection child whose
 * entries are processor elements.
 */
using System.Configuration;

namespace DBServerLibrary.Configurations
{
    public class ProcessorsSection : ConfigurationSection
    {

        public const string SectionName = "ProcessorsSection";

        private const string ProcessorCollectionName = "ProcessorCollection";

        /// <summary>
        /// Each entry inside the ProcessorCollection element is written as a processor tag.
        /// </summary>
        [ConfigurationCollection(typeof(ProcessorElementCollection), AddItemName = "processor")]
		[ConfigurationProperty(ProcessorCollectionName)]
        public ProcessorElementCollection ProcessorCollection 
        {
			get { return (ProcessorElementCollection)base[ProcessorCollectionName];}
		}
    }
}
