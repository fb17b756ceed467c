/*
 * Tells whether the GPS location provider is switched on, asking the system location service
 * afresh on each read.
 */
using Android.App;
using Android.Content;
using Android.Locations;
using NORTENIX.Model.Device;

namespace NORTENIX.Droid.Model.Device
{
	public class Gps : IGeolodationDependent
	{
		public bool IsGeolcationEnabled
		{
			get
			{
				var l_oCtx = Android.App.Application.Context;
				LocationManager l_oLocationManager = (LocationManager)l_oCtx.GetSystemService(Context.LocationService);
				return l_oLocationManager.IsProviderEnabled(LocationManager.GpsProvider);
			}
		}
	}
}
