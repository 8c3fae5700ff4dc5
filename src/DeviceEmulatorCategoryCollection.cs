/*
 * Read-only list of categories with a lookup by name. The string indexer scans in order, compares
 * names ignoring case and returns the first match. When none matches it throws
 * IndexOutOfRangeException rather than returning null, so a caller that wants a soft miss must
 * catch it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Sybase.UnwiredPlatform.DeviceEmulatorManager
{
    public class DeviceEmulatorCategoryCollection : ReadOnlyCollection<DeviceEmulatorCategory>
    {
        internal DeviceEmulatorCategoryCollection(List<DeviceEmulatorCategory> categories)
            : base(categories)
        {
        }

        public DeviceEmulatorCategory this[string categoryName]
        {
            get
            {
                DeviceEmulatorCategory category = null;
                foreach (DeviceEmulatorCategory iterCategory in this)
                {
                    // For example, "datastore" finds a category named "Datastore".
                    if (0 == string.Compare(iterCategory.Name, categoryName, /*ignore case*/true))
                    {
                        category = iterCategory;
                        break;
                    }
                }
                if (null == category)
                {
                    throw new IndexOutOfRangeException("No DeviceEmulatorCategory exists with the name:" + categoryName);
                }
                return category;
            }
        }
    }
}
