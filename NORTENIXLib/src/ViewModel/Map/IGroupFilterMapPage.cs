using System.Collections.Generic;
using NORTENIX.Model;

namespace NORTENIX.ViewModel.Map
{
    /// <summary>
    /// The groups the rider switched on or off on the map page.
    /// </summary>
    public interface IGroupFilterMapPage : IEnumerable<KeyValuePair<string, FilterState>>
    {
        /// <summary>
        /// Narrows the groups whose bikes and stations are shown.
        /// </summary>
        /// <param name="filter">The groups to narrow; null stands for all groups.</param>
        /// <returns>The groups shown; null for all groups.</returns>
        IEnumerable<string> DoFilter(IEnumerable<string> filter);
    }
}
