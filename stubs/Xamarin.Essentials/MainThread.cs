// Stand-in for Xamarin.Essentials: the app's main thread is the one that ran Platform.Init.
using System.Threading;

namespace Xamarin.Essentials
{
    public static partial class MainThread
    {
        public static bool IsMainThread => Platform.IsInitialized && Thread.CurrentThread.ManagedThreadId == Platform.MainThreadId;
    }

    public static partial class Platform
    {
        internal static bool IsInitialized { get; private set; }
        internal static int MainThreadId { get; private set; }

        /// <summary>Marks the calling thread as the app's main thread.</summary>
        internal static void SetMainThread()
        {
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            IsInitialized = true;
        }
    }
}
