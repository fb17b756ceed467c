using System;

namespace NORTENIX.Model.Connector
{
    /// <summary>
    /// Who calls the backend: merchant, app name and version.
    /// </summary>
    public class AppContextInfo
    {
        public AppContextInfo(string merchantId, string name, Version version)
        {
            MerchantId = merchantId;
            Name = name;
            Version = version;
        }

        public string MerchantId { get; }
        public string Name { get; }
        public Version Version { get; }

        public string UserAgent => $"{Name}/{Version}";
    }
}
