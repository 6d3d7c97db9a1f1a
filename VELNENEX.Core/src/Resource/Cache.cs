/*
 * Maps locators to descriptors and creates the dictionary on first use. Adding goes through
 * Dictionary.Add, so a key that is already present throws ArgumentException, and the indexer
 * setter behaves the same way instead of replacing the entry.
 */
using System.Collections.Generic;

namespace VELNENEX.Core.Resource
{
    public class Cache : ICache
    {
        private Dictionary<BasicLocator, Descriptor> m_DescriptorCache;
        
        public Cache()
        {
        }

        public Dictionary<BasicLocator, Descriptor> DescriptorCache
        {
            get { if (m_DescriptorCache == null) { m_DescriptorCache = new Dictionary<BasicLocator, Descriptor>(); } return m_DescriptorCache; }
        }

        /// <summary>
        /// Skips only a null locator, so a null descriptor can be stored under a valid key.
        /// </summary>
        public void Add(BasicLocator location, Descriptor desc)
        {
            if (location != null)
            {
                DescriptorCache.Add(location, desc);
            }
        }

        /// <summary>
        /// Skips a null descriptor and one without a Location.
        /// </summary>
        public void Add(Descriptor desc)
        {
            if (desc != null && desc.Location != null)
            {
                DescriptorCache.Add(desc.Location, desc);
            }
        }

        public bool ContainsKey(BasicLocator location)
        {
            return DescriptorCache.ContainsKey(location);
        }

        /// <summary>
        /// The getter returns null for a locator that has no entry.
        /// </summary>
        public Descriptor this[BasicLocator locator]
        {
            get 
            {
                Descriptor desc;
                DescriptorCache.TryGetValue(locator, out desc);
                return desc;
            }
            set
            {
                Add(locator, value);
            }
        }
    }
}
