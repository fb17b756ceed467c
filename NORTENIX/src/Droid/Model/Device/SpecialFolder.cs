/*
 * Gives two storage paths: a removable, non-emulated external files directory, and the personal
 * folder in internal storage. The external lookup logs any exception and returns an empty string,
 * which is also the result when no volume qualifies.
 */
using System;


using Android.App;
using Android.OS;

using Environment = System.Environment;
using NORTENIX.Model.Device;

namespace NORTENIX.Droid.Model.Device
{
    public class SpecialFolder : ISpecialFolder
    {
        public string GetExternalFilesDir()
        {
            string l_strPath = string.Empty;

            try
            {
                Java.IO.File[] l_oFileArray = Android.App.Application.Context.GetExternalFilesDirs(null);

                // Each match overwrites the path, so when several volumes qualify the last one in
                // the array is returned.
                foreach (Java.IO.File l_oFile in l_oFileArray)
                {
                    bool l_bIsRemovable = Android.OS.Environment.InvokeIsExternalStorageRemovable(l_oFile);
                    bool l_bIsEmulated = Android.OS.Environment.InvokeIsExternalStorageEmulated(l_oFile);

                    if (l_bIsRemovable && !l_bIsEmulated)
                    {
                        l_strPath = l_oFile.Path;
                    }
                }
            }
            catch (Exception l_oException)
            {
                Serilog.Log.Error("Getting external files directory failed. {@l_oException}", l_oException);
            }

            return l_strPath; 
        }

        public string GetInternalPersonalDir()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }
    }
}
