namespace NORTENIX.Droid
{
    /// <summary>
    /// The process entry: Android starts the launcher activity.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args) => Android.App.Launcher.Run(args);
    }
}
