/*
 * Supplies default group filters. The settings page starts with both groups on, and the map page
 * starts with 300101 on and 300103 off.
 */
using System.Collections.Generic;
using NORTENIX.ViewModel.Map;
using NORTENIX.ViewModel.Settings;

namespace NORTENIX.Model
{
    public static class GroupFilterHelper
    {

        /// <summary>
        /// Each access builds a fresh object from a new dictionary, so no instance is shared
        /// between callers.
        /// </summary>
        public static IGroupFilterSettings GetSettingsFilterDefaults
        {
            get
            {
                return new GroupFilterSettings(new Dictionary<string, FilterState> { { "300101", FilterState.On }, { "300103", FilterState.On } });
            }
        }

        public static IGroupFilterMapPage GetMapPageFilterDefaults
        {
            get
            {
                return new GroupFilterMapPage(new Dictionary<string, FilterState> { { "300101", FilterState.On }, { "300103", FilterState.Off } });
            }
        }
    }
}
