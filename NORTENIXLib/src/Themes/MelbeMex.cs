/*
 * A resource dictionary holding one colour, parsed from hex, under the key
 * primary-back-title-color.
 */
using Xamarin.Forms;

namespace NORTENIX.Themes
{
    /// <summary>
    /// The MelbeMex colours.
    /// </summary>
    public class MelbeMex : ResourceDictionary
    {
        public MelbeMex()
        {
            Add("primary-back-title-color", Color.FromHex("#59A52C"));
        }
    }
}
