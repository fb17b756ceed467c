/*
 * Extension methods that narrow a BikeCollection into a new one, either by station or by lock
 * type. Both return an empty collection when the input is null and key the result by bike Id.
 */
using System.Collections.Generic;
using System.Linq;
using NORTENIX.Model.Bike;
using NORTENIX.Model.Bike.BC;

namespace NORTENIX.Model
{
    public static class BikeCollectionFilter
    {


        public static BikeCollection GetAtStation(this BikeCollection bikesAtAnyStation, string selectedStation)
        {
            // An empty or null station matches no bike, so the result is empty. Duplicate Ids
            // would make ToDictionary throw.
            return new BikeCollection(
                    bikesAtAnyStation?.Where(bike => !string.IsNullOrEmpty(selectedStation) && bike.StationId == selectedStation)?.ToDictionary(x => x.Id)
                        ?? new Dictionary<string, BikeInfo>()
                        );
        }

        public static BikeCollection GetLockIt(this BikeCollection bcAndLockItBikes)
        {
            return new BikeCollection(
                    bcAndLockItBikes?.Where(bike => (bike is Bike.BluetoothLock.BikeInfo))?.ToDictionary(x => x.Id)
                       ?? new Dictionary<string, BikeInfo>()
                        );
        }
    }
}
