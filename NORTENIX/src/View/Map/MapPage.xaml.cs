/*
 * A Xamarin.Forms page that hosts a map and acts as the view service its view model uses for
 * alerts, action sheets and page navigation. Each time the page appears, it builds a new view
 * model and makes it the binding context. It then applies iOS-only button styling, calls the base
 * handler and moves the map to the app's active map span. Last, it awaits the view model's own
 * OnAppearing. A flag stops a second appearance from starting this sequence while one is still
 * running, and disappearing is forwarded to the view model.
 */
namespace NORTENIX.View.Map
{
   using System;
   using System.Threading.Tasks;

   using NORTENIX.MultilingualResources;
   using NORTENIX.ViewModel.Map;

   using Serilog;

   using Xamarin.Forms;
   using Xamarin.Forms.Xaml;

   [XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class MapPage : ContentPage, IViewService
   {
      /// <summary>
      /// Replaced on every completed appearance, since CreateMapPageViewModel runs each time the
      /// guard flag is clear.
      /// </summary>
      private NORTENIX.ViewModel.Map.MapPageViewModel MapPageViewModel { get; set; }

      /// <summary>
      /// Set while OnAppearing runs and cleared when it finishes or fails, so it only blocks
      /// overlapping runs and does not make initialization happen once.
      /// </summary>
      private bool isInitializationStarted = false;

      public MapPage()
      {
         InitializeComponent();
      }

      public async Task DisplayAlert(
          string title,
          string message,
          string cancel)
      {
         // Alerts are shown on the application's main page, not on this page, so they appear
         // whatever page is on top of the shell.
         await Application.Current.MainPage.DisplayAlert(
              title,
              message,
              cancel);
      }

      public async Task DisplayAdvancedAlert(
          string title,
          string message,
          string details,
          string cancel)
      {
         // Details are appended after a CRLF and a "Details:" label, e.g. message "Save failed"
         // with details "disk full" shows "Save failed", "Details:", "disk full" on three lines.
         await Application.Current.MainPage.DisplayAlert(
              title,
              message + "\r\nDetails:\r\n" + details,
              cancel);
      }

      public async Task<bool> DisplayAdvancedAlert(
          string title,
          string message,
          string details,
          string accept,
          string cancel)
      {
         // With null or empty details only the message is shown, and a null message becomes an
         // empty string; otherwise the details are appended as in the overload above.
         return await Application.Current.MainPage.DisplayAlert(
              title,
              string.IsNullOrEmpty(details) ? message ?? "" : message + "\r\nDetails:\r\n" + details,
              accept,
              cancel);
      }

      public async Task<bool> DisplayAlert(
          string title,
          string message,
          string accept,
          string cancel)
      {
         return await Application.Current.MainPage.DisplayAlert(
              title,
              message,
              accept,
              cancel);
      }

      public async Task ShowPage(
          string route)
      {
         await Shell.Current.GoToAsync(
              route);
      }

      public async Task PushModalAsync(
          ViewTypes typeOfPage)
      {
         // Activator.CreateInstance needs a public parameterless constructor on the mapped type,
         // and the result is cast straight to Page.
         await this.Navigation.PushModalAsync(
              (Page)Activator.CreateInstance(
                  ViewTypesTypeProvider.GetViewType(typeOfPage)));
      }

      public async Task PopModalAsync()
      {
         await this.Navigation.PopModalAsync();
      }

      public async Task PushAsync(
      ViewTypes typeOfPage)
      {
         var page = Activator.CreateInstance(
                  ViewTypesTypeProvider.GetViewType(typeOfPage));

         // Unlike PushModalAsync, a null instance is skipped here instead of being pushed.
         if (page != null)
         {
            await this.Navigation.PushAsync(
                      (Page)page);
         }
      }

      public Task<IUserFeedback> DisplayUserFeedbackPopup(
      string co2Saving = null)
      {
         // This page offers no feedback popup, so callers always get NotSupportedException.
         throw new NotSupportedException();
      }

      Task<string> IViewService.DisplayActionSheet(
          string title,
          string cancel,
          string destruction,
          string[] buttons)
      {
         // Explicit interface implementation that forwards to the page's own action sheet and
         // returns the text of the chosen button.
         return base.DisplayActionSheet(
              title,
              cancel,
              destruction,
              buttons);
      }

      #region views lifecycle

      protected override async void OnAppearing()
      {
         if (isInitializationStarted)
         {
            return;
         }

         isInitializationStarted = true;

         try
         {
            Log.ForContext<MapPage>()
              .Verbose("Constructing map page view model.");
            // If construction fails, the method returns before base.OnAppearing, so the base
            // handler is skipped for that appearance.
            MapPageViewModel = CreateMapPageViewModel();
         }
         catch (Exception e)
         {
              Log.ForContext<MapPage>()
                 .Error(
                         "Constructing map page view model failed. {Exception}",
                        e);

            isInitializationStarted = false;

            return;
         }

         try
         {
            // Binding must follow construction, as XAML bindings resolve against this view model.
            BindingContext = MapPageViewModel;
         }
         catch (Exception e)
         {
              Log.ForContext<MapPage>()
                 .Error(
                         "Setting binding/ navigaton on map page failed. {Exception}",
                        e);

            isInitializationStarted = false;

            return;
         }

         try
         {
            // Styling errors are only logged; the sequence continues.
            this.ApplyCustomiOSStyling();
         }
         catch (Exception e)
         {
              Log.ForContext<MapPage>()
                 .Error(
                         "IOS specific styling of map page failed. {Exception}",
                        e);
         }

         try
         {
            base.OnAppearing();
         }
         catch (Exception e)
         {
              Log.ForContext<MapPage>()
                 .Error(
                         "Invoking OnAppearing of base failed. {Exception}",
                        e);

            isInitializationStarted = false;

            return;
         }
         try
         {
            // Map positioning failures are logged and do not stop the view model's OnAppearing
            // below.
            PremoveAndScaleMap();
         }

         catch (Exception e)
         {
              Log.ForContext<MapPage>()
                 .Error(
                         "Moving and scaling map failed. {Exception}",
                        e);
         }

         try
         {
              Log.ForContext<MapPage>()
                 .Verbose("Invoking OnAppearing on map page view model.");

            await this.MapPageViewModel.OnAppearing();

            // Clearing the flag here lets the next appearance rerun the whole sequence, including
            // a fresh view model.
            isInitializationStarted = false;
         }
         catch (Exception e)
         {
              Log.ForContext<MapPage>()
                 .Error(
                         "Invoking OnAppearing on map page view model failed. {Exception}",
                        e);

            isInitializationStarted = false;
         }
      }

      private void PremoveAndScaleMap()
      {
         Log.ForContext<MapPage>()
           .Verbose("Moving and scaling map.");

        // The callback animates MyMap to the given span; the active span comes from the app's
        // model root.
        NORTENIX.ViewModel.Map.MapPageViewModel.MoveAndScale(
            (mapSpan) =>
            {
               MyMap.MoveToRegion(
                    mapSpan,
                    true);
             },
            NORTENIX.App.ModelRoot.ActiveMapSpan);
      }

      private MapPageViewModel CreateMapPageViewModel()
      {
         Log.ForContext<MapPage>()
           .Verbose("Constructing map page view model.");

         // The page passes itself as the view service and its Navigation, so the view model's
         // alerts and navigation come back to the methods above.
         return new MapPageViewModel(
               NORTENIX.App.ModelRoot,
               NORTENIX.App.PermissionsService,
               NORTENIX.App.BluetoothService,
               NORTENIX.App.LocationServicesContainer.Active,
              (mapspan) =>
              {
                 MyMap.MoveToRegion(mapspan, true);
              },
              this,
              this.Navigation);
      }

     private void ApplyCustomiOSStyling()
      {
         // Only iOS gets the light gray background, black border and 10-unit margin on both
         // buttons.
         if (Device.RuntimePlatform == Device.iOS)
         {
            NORTENIXButton.BackgroundColor = Color.LightGray;
            NORTENIXButton.BorderColor = Color.Black;
            NORTENIXButton.Margin = new Thickness(
                     10,
                     10,
                     10,
                     10);

            CynotroButton.BackgroundColor = Color.LightGray;
            CynotroButton.BorderColor = Color.Black;
            CynotroButton.Margin = new Thickness(
                     10,
                     10,
                     10,
                     10);
         }
      }

      protected override async void OnDisappearing()
      {
         if (this.MapPageViewModel != null)
         {
             // In this async void handler, base.OnDisappearing runs only after the view model's
             // OnDisappearing has completed.
             await this.MapPageViewModel?.OnDisappearing();
         }

         base.OnDisappearing();
      }
      #endregion
    }
}
