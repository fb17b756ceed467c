/*
 * Supplies the HTML shown in an info page's web views: terms, privacy and imprint documents loaded
 * from the configured host, plus a licenses page built from a bundled resource. The constructor
 * stores the host, resource paths and caching flag, and sets a placeholder for the terms.
 * OnAppearing then loads the three documents one after another and assigns each through a setter
 * that raises PropertyChanged, so bound views fill in step by step. A null or empty path produces
 * a short explanatory HTML body instead of a request.
 */
using Serilog;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using NORTENIX.Model.Device;
using NORTENIX.Model.Logging;

namespace NORTENIX.ViewModel.Info
{
    public class InfoPageViewModel : INotifyPropertyChanged
    {
        private string HostName { get; }
        private bool IsSiteCachingOn { get; }
        private string AgbResourcePath { get; }
        private string PrivacyResourcePath { get; }
        private string ImpressResourcePath { get; }

        public InfoPageViewModel(string hostName, 
                                        string agbResourcePath, 
                                        string privacyResourcePath, 
                                        string impressResourcePath, 
                                        bool isSiteCachingOn, 
                                        Func<string,string> resourceProvider)
        {
            HostName = hostName;
            AgbResourcePath = agbResourcePath;
            PrivacyResourcePath = privacyResourcePath;
            ImpressResourcePath = impressResourcePath;
            IsSiteCachingOn = isSiteCachingOn;
            // Only the terms view gets a placeholder; privacy and imprint stay null until
            // OnAppearing assigns them.
            InfoAgb = new HtmlWebViewSource { Html = $"<html>Loading...</html>" };
            // The resource provider is the only argument checked here; host and paths may be empty
            // and are handled per document when loading.
            ResourceProvider = resourceProvider ?? throw new ArgumentException($"Can not instantiate {typeof(InfoPageViewModel)}-object. No ressource provider availalbe.");
        }

        public async void OnAppearing()
        {
            InfoAgb= await GetAgb(HostName, AgbResourcePath, IsSiteCachingOn);
            // The URL is the https scheme, then the host, a slash and the resource path, fetched
            // with the caching flag; the fallback body is built locally.
            InfoPrivacy = new HtmlWebViewSource
            {
                Html = string.IsNullOrEmpty(PrivacyResourcePath) 
                ?await Task.FromResult(ViewModelHelper.FromBody($"No privacy resource available. Resource path is null or empty."))
                : await ViewModelHelper.GetSource($"https://{HostName}/{PrivacyResourcePath}", IsSiteCachingOn)
            };
            InfoImpressum = new HtmlWebViewSource
            {
                Html = string.IsNullOrEmpty(ImpressResourcePath)
                    ? await Task.FromResult(ViewModelHelper.FromBody($"No impress resource available. Resource path is null or empty."))
                    : await ViewModelHelper.GetSource($"https://{HostName}/{ImpressResourcePath}", IsSiteCachingOn)
            };
        }
        /// <summary>
        /// Static, so the terms document can be loaded without an instance; it follows the same
        /// empty-path fallback and URL form as the privacy and imprint documents.
        /// </summary>
        public static async Task<HtmlWebViewSource> GetAgb(string hostName, string agbResourcePath, bool isSiteCachingOn)
        {
            return new HtmlWebViewSource
            {
                Html = string.IsNullOrEmpty(agbResourcePath)
                    ? await Task.FromResult(ViewModelHelper.FromBody($"No terms resource available. Resource path is null or empty."))
                    : await ViewModelHelper.GetSource($"https://{hostName}/{agbResourcePath}", isSiteCachingOn)
            }; 
        }
        private Func<string,string> ResourceProvider { get; set; }
        public HtmlWebViewSource InfoLicenses
        {
            get
            {
                // The resource is read again on every property get, so each binding read rebuilds
                // the whole page.
                var doc = ResourceProvider("HtmlResouces.V02.InfoLicenses.html");

                return new HtmlWebViewSource
                {
                    Html = doc
                    .Replace("CURRENT_VERSION_TINKAPP", DependencyService.Get<IAppInfo>(DependencyFetchTarget.GlobalInstance).Version.ToString())
                    .Replace("ACTIVE_APPNAME", AppInfo.Name)
                };
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private HtmlWebViewSource infoImpress;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the same value is
        /// assigned again; InfoAgb and InfoPrivacy work the same way.
        /// </summary>
        public HtmlWebViewSource InfoImpressum
        {
            get => infoImpress;
            set
            {
                infoImpress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InfoImpressum)));
            }
        }

        private HtmlWebViewSource infoAgb;
        public HtmlWebViewSource InfoAgb
        {
            get => infoAgb;
            set
            {
                infoAgb = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InfoAgb)));
            }
        }

        private HtmlWebViewSource infoPrivacy;
        public HtmlWebViewSource InfoPrivacy
        {
            get => infoPrivacy;
            set
            {
                infoPrivacy = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InfoPrivacy)));
            }
        }
    }
}
