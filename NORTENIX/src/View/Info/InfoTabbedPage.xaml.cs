/*
 * Builds a tabbed info page whose view model gets the active host, three resource paths, the
 * caching flag and a resource lookup from the app model root, then sends navigation of four web
 * views through one shared handler.
 */
using NORTENIX.ViewModel;
using NORTENIX.ViewModel.Info;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORTENIX.View.Info
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InfoPage : TabbedPage
	{
		public InfoPageViewModel ViewModel { get; }
		public InfoPage ()
		{
			// Must run first, since the named XAML elements bound and subscribed below are created
			// here.
			InitializeComponent ();
			{
				ViewModel = new InfoPageViewModel (App.ModelRoot.NextActiveUri.Host, App.ModelRoot.ResourceUrls.AgbResourcePath,
				App.ModelRoot.ResourceUrls.PrivacyResourcePath, App.ModelRoot.ResourceUrls.ImpressResourcePath, App.ModelRoot.IsSiteCachingOn,
				(resourceName) => ViewModelResourceHelper.GetSource (resourceName));
				TabbedInfoPage.BindingContext = ViewModel;
			} 
			{
				// One local function serves all four views.
				void navigatingEventHandler (object sender, WebNavigatingEventArgs eventArgs) => ViewModelHelper.OnNavigating (sender, eventArgs);
				InfoLicenses.Navigating += navigatingEventHandler;
				InfoDatenschutz.Navigating += navigatingEventHandler;
				InfoABG.Navigating += navigatingEventHandler;
				InfoImpressum.Navigating += navigatingEventHandler;
			} 
		} 

		protected override void OnAppearing ()
		{
			ViewModel.OnAppearing ();
		} 
	} 
} 
