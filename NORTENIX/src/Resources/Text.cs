using NORTENIX.MultilingualResources;

namespace NORTENIX.Resources
{
    /// <summary>
    /// Texts the settings page names.
    /// </summary>
    public static class Text
    {
        public static string lblSettings => AppResources.MarkingSettings;
    }
}
