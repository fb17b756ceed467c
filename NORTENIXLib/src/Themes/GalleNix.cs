/*
 * Adds a single hex-parsed colour to the resource dictionary under the key
 * primary-back-title-color.
 */
using Xamarin.Forms;

namespace NORTENIX.Themes
{
    /// <summary>
    /// The GalleNix colours.
    /// </summary>
    public class GalleNix : ResourceDictionary
    {
        public GalleNix()
        {
            Add("primary-back-title-color", Color.FromHex("#E30613"));
        }
    }
}
