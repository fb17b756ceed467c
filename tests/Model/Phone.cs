using System;
using System.IO;
using NORTENIX.Model.Device;

namespace NORTENIX.Tests.Model
{
    /// <summary>
    /// The phone's device services, as the Droid folder gives them to the app, with its folders in
    /// a fresh temporary folder.
    /// </summary>
    public class Phone : ISmartDevice, ISpecialFolder, IGeolodationDependent
    {
        public Phone() => Directory.CreateDirectory(Folder);

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "nortenix-tests", Guid.NewGuid().ToString());
        public string PlatformText => "Android 14";
        public string Identifier => "test-device";
        public bool IsGeolcationEnabled => true;
        public string GetExternalFilesDir() => Path.Combine(Folder, "external");
        public string GetInternalPersonalDir() => Folder;
    }
}
