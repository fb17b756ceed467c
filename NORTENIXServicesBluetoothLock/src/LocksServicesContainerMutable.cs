using System;
using System.Collections.Generic;
using System.Linq;
using NORTENIX.Services.BluetoothLock.BLE;

namespace NORTENIX.Services.BluetoothLock
{
    /// <summary>
    /// Holds the lock services; the active one is chosen by its type's full name.
    /// </summary>
    public class LocksServicesContainerMutable
    {
        private readonly List<ILocksService> locksServices;

        public LocksServicesContainerMutable(string activeLockServiceTypeFullName, IEnumerable<ILocksService> locksServices)
        {
            this.locksServices = locksServices.ToList();
            // An unknown name falls back to the default service, or to the only one given.
            Active = this.locksServices.FirstOrDefault(x => x.GetType().FullName == activeLockServiceTypeFullName)
                ?? this.locksServices.FirstOrDefault(x => x.GetType().FullName == DefaultLocksservice)
                ?? this.locksServices.First();
        }

        public static string DefaultLocksservice => typeof(LockItByScanServicePolling).FullName;

        public ILocksService Active { get; }

        public void SetTimeOut(TimeSpan connectTimeout)
        {
            foreach (var locksService in locksServices)
            {
                locksService.TimeOut = new TimeOutProvider(connectTimeout);
            }
        }
    }
}
