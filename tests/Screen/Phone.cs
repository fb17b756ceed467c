using System;
using System.Diagnostics;
using System.IO;
using NORTENIX.Tests.BluetoothLock;

namespace NORTENIX.Tests.Screen
{
    /// <summary>
    /// A phone of its own on which the app runs as start.sh starts it, on the text screen of the
    /// Android stand-in; a run types the commands given and returns what the screen showed.
    /// </summary>
    public class Phone
    {
        private static readonly string App = Path.Combine(SimulatedLocks.DataFolder, "..", "..", "NORTENIX", "bin",
            new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0", "NORTENIX.Droid.dll");

        public string Home { get; } = Path.Combine(Path.GetTempPath(), "nortenix-phones", Guid.NewGuid().ToString());

        public Phone() => Directory.CreateDirectory(Path.Combine(Home, "Documents"));

        public string Run(params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet", $"\"{App}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            start.Environment["HOME"] = Home;
            start.Environment["NORTENIX_DATA"] = SimulatedLocks.DataFolder;
            using var app = Process.Start(start);
            app.StandardInput.Write(string.Join("\n", commands) + "\n");
            app.StandardInput.Close();
            string screen = app.StandardOutput.ReadToEnd();
            app.WaitForExit();
            return screen;
        }
    }
}
