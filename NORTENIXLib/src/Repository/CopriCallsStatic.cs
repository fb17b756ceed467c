using System;

namespace NORTENIX.Repository
{
    /// <summary>
    /// The backend versions this app works with: from the lower one up to, not including, the
    /// upper one.
    /// </summary>
    public static class CopriCallsStatic
    {
        public static Version UnsupportedVersionLower => new Version(4, 1);

        public static Version UnsupportedVersionUpper => new Version(4, 2);
    }
}
