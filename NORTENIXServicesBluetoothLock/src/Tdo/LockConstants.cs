/*
 * Holds the GUIDs of the lock's BLE services and characteristics. LockItBase looks these up
 * through the control service or through the battery service.
 */
using System;

namespace NORTENIX.Services.BluetoothLock.Tdo
{
    public static class LockConstants
    {
        public static readonly Guid LOCKCONTROLSERVICE = new Guid("0000f00d-1212-efde-1523-785fef13d123");
        /// <summary>
        /// The standard Bluetooth Battery Service, 0x180F, in base UUID form.
        /// </summary>
        public static readonly Guid BATTERYSERVICE = new Guid("0000180F-0000-1000-8000-00805f9b34fb");
        public static readonly Guid ACTIVATECONTROL = new Guid("0000beee-1212-efde-1523-785fef13d123");
        public static readonly Guid ALARMCONTROL = new Guid("0000BFFF-1212-efde-1523-785fef13d123");
        public static readonly Guid ALARMSETTINGSCONTROL = new Guid("0000BFFE-1212-efde-1523-785fef13d123");
        public static readonly Guid SOUNDCONTROL = new Guid("0000BAAE-1212-efde-1523-785fef13d123");
        public static readonly Guid AUTHCONTROL = new Guid("0000baab-1212-efde-1523-785fef13d123");
        public static readonly Guid STATECONTROL = new Guid("0000baaa-1212-efde-1523-785fef13d123");
        /// <summary>
        /// The standard Battery Level characteristic, 0x2A19, read as a one-byte percentage.
        /// </summary>
        public static readonly Guid BATTERYCONTROL = new Guid("00002a19-0000-1000-8000-00805f9b34fb");
    }
}
