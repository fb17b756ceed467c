/*
 * Formats a filter-state dictionary as text; two entries give, for example, {(300101= On),
 * (300103= Off)}. A null dictionary throws from Select.
 */
using System.Collections.Generic;
using System.Linq;

namespace NORTENIX.Model
{
    public static class FilterCollectionStore
    {

        public static string ToString(this IDictionary<string, FilterState> p_oDictionary)
        {
            return "{" + string.Join(", ", p_oDictionary.Select(x => "(" + x.Key + "= " + x.Value.ToString() + ")")) + "}";
        }
    }
}
