/*
 * Implements IGeolocation without reading any sensor: every call returns an already completed task
 * with the same coordinates. IsGeolcationEnabled is still passed through from the dependent.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NORTENIX.Model.Device;
using Xamarin.Essentials;

namespace NORTENIX.Services.Geolocation
{
    /// <summary>
    /// Returns a fixed location in the map's home area instead of reading the phone's.
    /// </summary>
    public class SimulatedGeolocationService : IGeolocation
    {
        private const double LATITUDE = 47.995865;
        private const double LONGITUDE = 7.815086;

        private IGeolodationDependent Dependent { get; }

        public SimulatedGeolocationService(IGeolodationDependent dependent)
        {
            Dependent = dependent;
        }

        public bool IsSimulation => true;

        public bool IsGeolcationEnabled => Dependent.IsGeolcationEnabled;

        public Task<Location> GetAsync(CancellationToken? cancellationToken = null, DateTime? timeStamp = null)
        {
            // Cancellation is checked once, up front; a cancelled token throws
            // OperationCanceledException instead of returning a location.
            cancellationToken?.ThrowIfCancellationRequested();
            // Accuracy 0 and the caller's timestamp, or the current time, make each result look
            // like a fresh exact fix.
            return Task.FromResult(new Location(LATITUDE, LONGITUDE)
            {
                Accuracy = 0,
                Timestamp = timeStamp ?? DateTimeOffset.Now
            });
        }
    }
}
