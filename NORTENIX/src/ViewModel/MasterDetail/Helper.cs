/*
 * Maps a master-detail page type to the text and icon of its menu button. Both methods run the
 * same chain of exact type comparisons. GetCaption returns a localized string from AppResources,
 * and GetGlyphCode returns a one-character FontAwesome code. For any type not listed, both return
 * the type's simple name, so a new page must be added to both methods to get a proper caption and
 * icon.
 */
using NORTENIX.MultilingualResources;
using System;
using NORTENIX.View.Account;
using NORTENIX.View.Contact;
using NORTENIX.View.FindBike;
using NORTENIX.View.Info;
using NORTENIX.View.Login;
using NORTENIX.View.Map;
using NORTENIX.View.MyBikes;
using NORTENIX.View.Settings;

namespace NORTENIX.ViewModel.MasterDetail
{
    /// <summary>
    /// Helper-Klasse für MasterDetailPages.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Gibt die Beschriftung der Schaltfläche in Abhängigkeit vom Typ zurück.
        /// </summary>
        public static string GetCaption(Type type)
        {
            // Karte
            if (type == typeof(MapPage))
            {
                // Comparison is by exact type equality, so a subclass of MapPage does not match
                // here and falls through to the type name.
                return AppResources.MarkingMapPage;
            }

            if (type == typeof(FindBikePage))
            {
                return AppResources.MarkingFindBike;
            }

            // Meine Fahrräder
            if (type == typeof(MyBikesPage))
            {
                return AppResources.MarkingMyBikes;
            }

            // Konto
            if (type == typeof(AccountPage))
            {
                return AppResources.MarkingAccount;
            }

            // Anmelden
            if (type == typeof(LoginPage))
            {
                return AppResources.MarkingLogin;
            }

            // Einstellungen
            if (type == typeof(SettingsPage))
            {
                return AppResources.MarkingSettings;
            }

            // Geb. & Add-on
            if (type == typeof(FeesAndBikesPage))
            {
                return AppResources.MarkingFeesAndBikes;
            }

            // Each branch tests a distinct type, so at most one can match and the order of the
            // checks does not change the result.
            if (type == typeof(ContactPage))
            {
                return AppResources.MarkingFeedbackAndContact;
            }

            if (type == typeof(InfoPage))
            {
                return AppResources.MarkingAbout;
            }

            // A null type passes every comparison above as false and then throws
            // NullReferenceException here.
            return type.Name;
        }

        /// <summary>
        /// Gibt den FontAwesome- Symbol- Code in Abhängigkeit vom Typ zurück.
        /// </summary>
        public static string GetGlyphCode(Type type)
        {
            // Karte
            if (type == typeof(MapPage))
            {
                // Each glyph is a single character, written as a hexadecimal escape.
                return "\xf5a0";
            }

            if (type == typeof(FindBikePage))
            {
                return "\xf002";
            }

            // Meine Fahrräder
            if (type == typeof(MyBikesPage))
            {
                return "\xf206";
            }

            // Konto
            if (type == typeof(AccountPage))
            {
                return "\xf007";
            }

            // Anmelden
            if (type == typeof(LoginPage))
            {
                return "\xf2f6";
            }

            // Einstellungen
            if (type == typeof(SettingsPage))
            {
                return "\xf013";
            }

            // Geb. & Add-on
            if (type == typeof(FeesAndBikesPage))
            {
                return "\xf7d9";
            }

            if (type == typeof(ContactPage))
            {
                return "\xf095";
            }

            if (type == typeof(InfoPage))
            {
                return "\xf05a";
            }

            // This returns the type name rather than a glyph code, so callers get multi-character
            // text where a single icon character is expected.
            return type.Name;
        }
    }
}
