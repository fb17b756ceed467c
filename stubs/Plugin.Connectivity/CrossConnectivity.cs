// Stand-in for Plugin.Connectivity: the phone's network state. The phone is online until the
// screen or a test switches it off with SetIsConnected.
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        private static readonly Connectivity current = new Connectivity();

        public static IConnectivity Current => current;

        /// <summary>Switches the phone on- or offline.</summary>
        public static void SetIsConnected(bool isConnected) => current.IsConnected = isConnected;

        private class Connectivity : IConnectivity
        {
            private volatile bool isConnected = true;

            public bool IsConnected
            {
                get => isConnected;
                set => isConnected = value;
            }
        }
    }
}
