/*
 * Turns stations into map pins and colours them by the state of the bikes at each station.
 * InitializePins adds one hidden pin per station that has a position, tagged with the station id,
 * to the list passed to the constructor. GetStationColors derives one colour per station id from
 * the bikes. UpdatePinsColor then gives each pin the colour at the same position in the colour
 * list, sets an icon named after station number and colour, and makes the pin visible. Pins past
 * the end of the colour list are hidden again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;
using NORTENIX.Model.Bike;
using NORTENIX.Model.State;
using NORTENIX.ViewModel.Contact;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace NORTENIX.ViewModel.Map
{
    /// <summary>
    /// The stations as map pins coloured by bike state, shared by the map page and the
    /// select-station page.
    /// </summary>
    public class StationPins
    {
        /// <summary>
        /// Station ids up to this value have numbered icons of their own; other ids share the
        /// "Open" icon.
        /// </summary>
        private const int CUSTOM_ICONS_COUNT= 30;

        public StationPins(IList<Pin> pins)
        {
            // The list is kept, not copied: pins are added to and changed in the caller's list.
            Pins = pins;
        }

        private IList<Pin> Pins { get; }

        public void InitializePins(NORTENIX.Model.Station.StationDictionary stations)
        {
            Log.ForContext<SelectStationPageViewModel>().Debug($"Request to draw {stations.Count} pins.");

            foreach (var station in stations)
            {
                // Stations without a position are logged and get no pin.
                if (station.Position == null)
                {
                    Log.ForContext<SelectStationPageViewModel>().Error("Postion object of station {@l_oStation} is null.", station);
                    continue;
                }

                var l_oPin = new Pin
                {
                    Position = new Position(station.Position.Latitude, station.Position.Longitude),
                    Label = long.TryParse(station.Id, out long result) && result > CUSTOM_ICONS_COUNT ? NORTENIX.ViewModel.ViewModelHelper.GetStationName(station) : string.Empty,
                    Tag = station.Id,
                    IsVisible = false
                };

                Pins.Add(l_oPin);
            }
        }

        public void UpdatePinsColor(IList<Color> stationsColorList)
        {
            Log.ForContext<SelectStationPageViewModel>().Debug($"Starting update of stations pins color for {stationsColorList.Count} stations...");

            // Colour i goes to pin i, so the pin list must hold at least as many pins as there are
            // colours.
            for (int l_iPinIndex = 0; l_iPinIndex < stationsColorList.Count; l_iPinIndex++)
            {
                int loNumber;
                // Example: tag "7" with green gives "07_Green", plus ".png" on Android; tag "42"
                // with red gives "Open_Red".
                var l_strStationName = int.TryParse(Pins[l_iPinIndex].Tag.ToString(), out loNumber) && loNumber <= CUSTOM_ICONS_COUNT
                    ? $"{loNumber}"
                    : "Open";

                var l_strColor = GetRessourceNameColorPart(stationsColorList[l_iPinIndex]);

                var l_strResourceName = l_strStationName.PadLeft(2,'0')
                    + "_"
                    + l_strColor
                    + (DeviceInfo.Platform == DevicePlatform.Android ? ".png" : string.Empty);

                try
                {
                    Pins[l_iPinIndex].Icon = BitmapDescriptorFactory.FromBundle(l_strResourceName);
                }
                catch (Exception e)
                {
                    Log.ForContext<SelectStationPageViewModel>().Error("Station icon {l_strName} can not be loaded. {@l_oException}.", e);

                    // Without the bundled icon, the pin falls back to the default marker tinted
                    // with the colour and shows the number as its label.
                    Pins[l_iPinIndex].Label = loNumber.ToString();
                    Pins[l_iPinIndex].Icon = BitmapDescriptorFactory.DefaultMarker(stationsColorList[l_iPinIndex]);
                }

                Pins[l_iPinIndex].IsVisible = true;
            }

            int l_iPinCountInMap = Pins.Count;
            if (stationsColorList.Count != l_iPinCountInMap)
            {
                // Pins beyond the colour count get no colour this round and are hidden.
                for (int l_iPinIndex = stationsColorList.Count; l_iPinIndex < l_iPinCountInMap; l_iPinIndex++)
                {
                    Log.ForContext<SelectStationPageViewModel>().Error($"Unexpected count of pins detected. Expected {stationsColorList.Count} but is {l_iPinCountInMap}.");
                    Pins[l_iPinIndex].IsVisible = false;
                }
            }

            Log.ForContext<SelectStationPageViewModel>().Debug("Update of stations pins color done.");
        }

        private static string GetRessourceNameColorPart(Color color)
        {
            if (color == Color.Blue)
                return nameof(Color.Blue);
            if (color == Color.Green)
                return nameof(Color.Green);
            if (color == Color.LightBlue)
                return nameof(Color.LightBlue);
            if (color == Color.Red)
                return nameof(Color.Red);

            // Only the four colours above have names of their own; any other colour uses its
            // ToString text, and GetStationColors never produces such a colour.
            return color.ToString();
        }

        public static IList<Color> GetStationColors(IEnumerable<String> stationsId, BikeCollection bikesAll)
        {
            if (stationsId == null)
            {
                Log.ForContext<SelectStationPageViewModel>().Debug("No stations available to update color for.");
                // Without station ids there is nothing to colour, so the list is empty.
                return new List<Color>();
            }

            if (bikesAll == null)
            {
                Log.ForContext<SelectStationPageViewModel>().Error("No bikes available to determine pins color.");
                // Without bikes, every station is shown blue, one entry per id.
                return new List<Color>(stationsId.Select(x => Color.Blue));
            }

            var colorList = new List<Color>();
            foreach (var stationId in stationsId)
            {
                // The checks go from any bike not disposable, to any bike at all, to no bike, and
                // the first match decides. Example: two disposable bikes give green, a disposable
                // and a reserved bike give light blue, and no bike gives red.
                var bikesByStation = bikesAll.Where(x => x.StationId == stationId).ToList();

                //
                //  If there is at least one bike with a state other than disposable then set color to light blue
                //
                if (bikesByStation.FirstOrDefault(x=> x.State.Value != InUseStateEnum.Disposable)!=null)
                {
                    colorList.Add(Color.LightBlue);
                    continue;
                }

                //
                //  Check if there is at least one bike in the station
                //
                if (bikesByStation.Count > 0)
                {
                    colorList.Add(Color.Green);
                    continue;
                }

                //
                //  Set to red if there is no bike in the station
                //
                colorList.Add(Color.Red);
            }

            return colorList;
        }
    }
}
