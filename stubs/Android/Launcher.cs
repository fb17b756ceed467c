// Stand-in for Android's start of an app: the app's Main calls Launcher.Run. It makes the calling
// thread the main thread, creates the activity marked [Activity(MainLauncher = true)] in the
// program, runs its OnCreate, OnStart and OnResume, then the text screen reading commands from
// standard input until quit or the end of the input; then OnPause and OnStop.
using System;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Platform.Android;

namespace Android.App
{
    public static class Launcher
    {
        /// <summary>Runs the app; 0 when it was closed, 1 when it crashed.</summary>
        public static int Run(string[] args)
        {
            MainLoop.StartOnCurrentThread();
            var program = Assembly.GetEntryAssembly();
            var type = program.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException($"{program.GetName().Name} has no activity with [Activity(MainLauncher = true)].");
            var screen = TextScreen.Current;
            try
            {
                var activity = (Activity)Activator.CreateInstance(type);
                screen.Activity = activity;
                activity.OnCreate(null);
                activity.OnStart();
                activity.OnResume();
                int code = screen.Run(Console.In, Console.IsInputRedirected);
                activity.OnPause();
                activity.OnStop();
                screen.RunUntilIdle(TimeSpan.FromSeconds(5));
                TextScreen.Print("The app is closed.");
                return code;
            }
            catch (Exception e)
            {
                TextScreen.Print($"The app crashed: {e}");
                return 1;
            }
        }
    }
}
