// Stand-in for Xamarin.Forms.Platform.Android: the activity that hosts a Xamarin.Forms
// application; here it hands the application to the text screen.
using System;
using global::Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected internal override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }
            if (!Forms.IsInitialized)
            {
                throw new InvalidOperationException("Call Forms.Init() before LoadApplication.");
            }
            Application.SetCurrentApplication(application);
            TextScreen.Current.Load(application);
        }

        protected internal override void OnStart()
        {
            base.OnStart();
            TextScreen.Current.Application?.SendStart();
        }

        protected internal override void OnStop()
        {
            TextScreen.Current.Application?.SendSleep();
            base.OnStop();
        }

        /// <summary>The back key: the screen's "back"; leaves the app when there is nothing to go back to.</summary>
        public override void OnBackPressed()
        {
            if (!TextScreen.Current.GoBack())
            {
                base.OnBackPressed();
            }
        }
    }
}
