using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NORTENIX.Model
{
    /// <summary>
    /// Group ids switched on or off.
    /// </summary>
    public abstract class GroupFilter : IEnumerable<KeyValuePair<string, FilterState>>
    {
        private IDictionary<string, FilterState> FilterDictionary { get; }

        /// <param name="filter">Null gives an empty filter, which passes every group.</param>
        protected GroupFilter(IDictionary<string, FilterState> filter)
        {
            FilterDictionary = filter != null ? new Dictionary<string, FilterState>(filter) : new Dictionary<string, FilterState>();
        }

        /// <summary>
        /// An empty filter returns the groups given. Otherwise all groups (null) become those
        /// switched on here, and given groups lose those switched off here.
        /// </summary>
        public IEnumerable<string> DoFilter(IEnumerable<string> filter)
        {
            if (FilterDictionary.Count == 0)
                return filter;

            return filter == null
                ? FilterDictionary.Where(x => x.Value == FilterState.On).Select(x => x.Key).ToList()
                : filter.Where(x => !FilterDictionary.TryGetValue(x, out var state) || state == FilterState.On).ToList();
        }

        public IEnumerator<KeyValuePair<string, FilterState>> GetEnumerator() => FilterDictionary.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
