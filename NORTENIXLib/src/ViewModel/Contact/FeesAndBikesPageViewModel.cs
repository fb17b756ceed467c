/*
 * Loads two HTML fragments, one for fees and one for bike types, from the configured host and
 * exposes them as web view sources for binding. The constructor only stores the host, the two
 * resource paths and the caching flag. OnAppearing builds each URL and fetches it through
 * ViewModelHelper.GetSource; the bikes request starts only after the fees request has finished.
 * When a path is null or empty, a short placeholder body from ViewModelHelper.FromBody is shown
 * instead of fetching.
 */
using MonkeyCache.FileStore;
using Serilog;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NORTENIX.ViewModel.Contact
{
    public class FeesAndBikesPageViewModel : INotifyPropertyChanged
    {
        private HtmlWebViewSource rentBikeText;

        public event PropertyChangedEventHandler PropertyChanged;

        private String HostName { get; }
        private bool IsSiteCachingOn { get; }
        private string FeesResourcePath { get; }
        private string BikesResourcePath { get; }

        public FeesAndBikesPageViewModel(
            string hostName,
            string feesResourcePath,
            string bikesResourcePath,
            bool isSiteCachingOn)
        {
            this.HostName = hostName;
            this.FeesResourcePath = feesResourcePath;
            this.BikesResourcePath = bikesResourcePath;
            this.IsSiteCachingOn = isSiteCachingOn;
        }

        public async void OnAppearing()
        {
            RentBikeText = new HtmlWebViewSource()
            {
                Html = !String.IsNullOrEmpty(FeesResourcePath)
                    ? await ViewModelHelper.GetSource("https://" + HostName + "/" + FeesResourcePath, this.IsSiteCachingOn)
                    : await Task.FromResult(ViewModelHelper.FromBody("No fees resource available. Resource path is null or empty."))
            };

            TypesOfBikesText = new HtmlWebViewSource()
            {
                Html = !String.IsNullOrEmpty(BikesResourcePath)
                    ? await ViewModelHelper.GetSource("https://" + HostName + "/" + BikesResourcePath, this.IsSiteCachingOn)
                    : await Task.FromResult(ViewModelHelper.FromBody("No bikes instruction resource available. Resource path is null or empty."))
            };
        }

        public HtmlWebViewSource RentBikeText
        {
            // Raises PropertyChanged on every assignment, even when the same source is set again.
            set { rentBikeText = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RentBikeText))); }
            get { return rentBikeText; }
        }

        HtmlWebViewSource typesOfBikesText;
        public HtmlWebViewSource TypesOfBikesText
        {
            set { typesOfBikesText = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TypesOfBikesText))); }
            get { return typesOfBikesText; }
        }
    }
}
