using System.Collections.Generic;
using NORTENIX.Model;

namespace NORTENIX.ViewModel.Settings
{
    /// <summary>
    /// The groups switched on or off in the settings.
    /// </summary>
    public class GroupFilterSettings : GroupFilter, IGroupFilterSettings
    {
        public GroupFilterSettings(IDictionary<string, FilterState> filter) : base(filter) { }
    }
}
