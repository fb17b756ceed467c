/*
 * Holds the relative paths of the fees, bikes, Agb, privacy and Impress pages. Each null or empty
 * argument falls back to a default path under site/, and the values cannot change after
 * construction.
 */
namespace NORTENIX.Model
{
    public class ResourceUrls : IResourceUrls
    {
        public ResourceUrls(string feesResourcePath = null, string bikesResourcePath = null, string agbResourcePath = null, string privacyResourcePath = null, string impressResourcePath = null)
        {
            // For example, new ResourceUrls(bikesResourcePath: "info/b.html") keeps that path for
            // bikes and uses the defaults for the other four.
            FeesResourcePath = !string.IsNullOrEmpty(feesResourcePath) ? feesResourcePath : "site/tariff_info_1.html";
            BikesResourcePath = !string.IsNullOrEmpty(bikesResourcePath) ? bikesResourcePath : "site/bike_info.html";
            AgbResourcePath = !string.IsNullOrEmpty(agbResourcePath) ? agbResourcePath : "site/agb.html";
            PrivacyResourcePath = !string.IsNullOrEmpty(privacyResourcePath) ? privacyResourcePath : "site/privacy.html";
            ImpressResourcePath = !string.IsNullOrEmpty(impressResourcePath) ? impressResourcePath : "site/impress.html";
        }

        public string FeesResourcePath { get; }
        public string BikesResourcePath { get; }
        public string AgbResourcePath { get; }
        public string PrivacyResourcePath { get; }
        public string ImpressResourcePath { get; }
    }
}
