using System;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;

namespace NORTENIX.Services.BluetoothLock
{
    public static class StateChecker
    {
        public static Task<BluetoothState> GetBluetoothState(this IBluetoothLE ble)
        {
            if (ble.State != BluetoothState.Unknown)
                return Task.FromResult(ble.State);

            var tcs = new TaskCompletionSource<BluetoothState>();

            // Declared null first so the lambda can refer to itself and unsubscribe from inside
            // its own body.
            EventHandler<Plugin.BLE.Abstractions.EventArgs.BluetoothStateChangedArgs> handler = null;
            handler = (o, e) =>
            {
                // Unsubscribing first makes the handler run at most once.
                ble.StateChanged -= handler;
                tcs.TrySetResult(e.NewState);
            };

            ble.StateChanged += handler;
            // A change between the first check and the subscription raises no event for it.
            if (ble.State != BluetoothState.Unknown)
            {
                ble.StateChanged -= handler;
                tcs.TrySetResult(ble.State);
            }

            return tcs.Task;
        }
    }
}
