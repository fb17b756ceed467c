/*
 * Turns group filter settings into an observable list of mutable filter items and reads them back
 * as a key-to-state dictionary. The constructor adds one item per setting in enumeration order. It
 * labels the two known group keys with localized resource strings and any other key with the key
 * itself, and it flags each item by whether the key is among the user's groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORTENIX.Model;
using System.Collections.ObjectModel;
using NORTENIX.ViewModel.Map;
using NORTENIX.Model.Land;

namespace NORTENIX.ViewModel.Settings
{
    public class SettingsBikeFilterViewModel : ObservableCollection<FilterItemMutable>
    {
        public SettingsBikeFilterViewModel(IGroupFilterSettings filterSettings, IEnumerable<string> filterGroupUser)
        {

            foreach (var item in filterSettings)
            {
                // For the two known keys, a null or empty user group list counts as a match. For
                // any other key only null does, so an unlisted key with an empty list is flagged
                // false.
                if (item.Key == "300101")
                {
                    Add(new FilterItemMutable(item.Key,
                                              item.Value,
                                              filterGroupUser != null && filterGroupUser.Count() > 0 ? filterGroupUser.Contains(item.Key) : true,
                                              MultilingualResources.AppResources.MarkingCargoBike));
                }
                else if (item.Key == "300103")
                {
                    Add(new FilterItemMutable(item.Key,
                                              item.Value,
                                              filterGroupUser != null && filterGroupUser.Count() > 0 ? filterGroupUser.Contains(item.Key) : true,
                                              MultilingualResources.AppResources.MarkingCityBike));
                }
                else
                {
                    Add(new FilterItemMutable(item.Key,
                                              item.Value,
                                              filterGroupUser != null ? filterGroupUser.Contains(item.Key) : true,
                                              item.Key));
                }
            }
        }



        public Dictionary<string, FilterState> FilterCollection
        {
            get
            {
                // Builds a new dictionary from the current items on each read, so later edits to
                // the items are reflected. Two items with the same key would make Add throw.
                var filter = new Dictionary<string, FilterState>();
                foreach (var item in this)
                {
                    filter.Add(item.Key, item.State);
                }
                return filter;
            }
        }


    }
}
