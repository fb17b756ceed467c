#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourceDesignerAttribute("NORTENIX.Droid.Resource", IsApplication=true)]

namespace NORTENIX.Droid
{
	
	
	/// <summary>
	///   Defines pointers to the application component resources located in this application. This includes the
	///   components' unique identifiers (or pointers). Each resource type is defined by an inner class within
	///   this class.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "12.2.4.160")]
	public partial class Resource
	{
		/// <summary>
		/// The static constructor runs once, before any Resource member is first used, so
		/// identifier values are updated before code reads them.
		/// </summary>
		static Resource()
		{
			// Refreshes resource identifier values at runtime; the constants here may not match
			// the final values assigned when the application is packaged.
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}
#pragma warning restore 1591
