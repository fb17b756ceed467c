using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NORTENIX.MultilingualResources;

namespace NORTENIX.Model
{
    /// <summary>
    /// What changed in the app since the rider was last shown it, made of the ChangeLog texts of
    /// the resources, e.g. ChangeLog3_0_203 for version 3.0.203.
    /// </summary>
    public class WhatsNew
    {
        private const string CHANGELOGPREFIX = "ChangeLog";

        private Version CurrentVersion { get; }

        private Version LastVersion { get; }

        /// <param name="currentVersion">The version of the app running.</param>
        /// <param name="lastVersion">The version that ran before.</param>
        /// <param name="whatsNewShownInVersion">The version in which what's new was last shown, null for a new install.</param>
        public WhatsNew(Version currentVersion, Version lastVersion, Version whatsNewShownInVersion)
        {
            CurrentVersion = currentVersion;
            LastVersion = lastVersion;
            WasShownVersion = whatsNewShownInVersion;
        }

        /// <summary>
        /// The version in which what's new was last shown, null if never.
        /// </summary>
        public Version WasShownVersion { get; }

        /// <summary>
        /// A new install must show the terms (AGB).
        /// </summary>
        public bool IsShowAgbRequired => WasShownVersion == null;

        public bool IsShowRequired => IsShowAgbRequired || GetChanges().Any();

        /// <summary>
        /// The changes of the versions after the one last shown up to the current one, newest
        /// first, as HTML.
        /// </summary>
        public string WhatsNewText => string.Join(string.Empty, GetChanges().Reverse().Select(x => $"<p><b>{x.Version}</b><br/>{x.Text}</p>"));

        /// <summary>
        /// Returns what's new as shown in the current version.
        /// </summary>
        public WhatsNew SetWasShown() => new WhatsNew(CurrentVersion, LastVersion, CurrentVersion);

        /// <summary>
        /// The change texts by version, oldest first; versions without a text are left out.
        /// </summary>
        private IEnumerable<(string Version, string Text)> GetChanges()
        {
            if (CurrentVersion == null)
                return Enumerable.Empty<(string, string)>();

            var current = Normalize(CurrentVersion);
            var shown = WasShownVersion != null ? Normalize(WasShownVersion) : null;
            return typeof(AppResources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(x => x.Name.StartsWith(CHANGELOGPREFIX))
                .Select(x => x.Name.Substring(CHANGELOGPREFIX.Length).Replace('_', '.'))
                .Where(x => Version.TryParse(x, out var version) && Normalize(version) <= current && (shown == null || Normalize(version) > shown))
                .OrderBy(x => Normalize(Version.Parse(x)))
                .Select(x => (Version: x, Text: AppResources.ResourceManager.GetString(CHANGELOGPREFIX + x.Replace('.', '_'))))
                .Where(x => !string.IsNullOrEmpty(x.Text))
                .ToList();
        }

        /// <summary>
        /// Missing parts count as 0, so that 3.0.203 equals 3.0.203.0.
        /// </summary>
        private static Version Normalize(Version version)
            => new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
    }
}
