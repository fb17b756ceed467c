/*
 * A resource dictionary that adds one colour, parsed from hex, under the key
 * primary-back-title-color.
 */
using Xamarin.Forms;

namespace NORTENIX.Themes
{
    /// <summary>
    /// The Cynotro colours.
    /// </summary>
    public class Cynotro : ResourceDictionary
    {
        public Cynotro()
        {
            Add("primary-back-title-color", Color.FromHex("#009BDB"));
        }
    }
}
