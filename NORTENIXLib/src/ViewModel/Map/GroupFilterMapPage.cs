using System.Collections.Generic;
using NORTENIX.Model;

namespace NORTENIX.ViewModel.Map
{
    /// <summary>
    /// The groups the map shows or hides.
    /// </summary>
    public class GroupFilterMapPage : GroupFilter, IGroupFilterMapPage
    {
        public GroupFilterMapPage(IDictionary<string, FilterState> filter) : base(filter) { }
    }
}
