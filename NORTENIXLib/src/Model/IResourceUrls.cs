namespace NORTENIX.Model
{
    /// <summary>
    /// Paths of the site pages, relative to the backend's host.
    /// </summary>
    public interface IResourceUrls
    {
        string FeesResourcePath { get; }
        string BikesResourcePath { get; }
        string AgbResourcePath { get; }
        string PrivacyResourcePath { get; }
        string ImpressResourcePath { get; }
    }
}
