/*
 * Reads a manifest resource from this class's assembly as UTF-8 text. If the resource is missing,
 * it returns a short HTML error page instead.
 */
using System.IO;
using Serilog;
using System.Reflection;
using System.Text;


namespace NORTENIX.ViewModel
{
    public static class ViewModelResourceHelper
    {
        public static string RessourcePrefix => "NORTENIX.Droid.";

        public static string GetSource(string resrouceName)
        {
            // For example, "info.html" becomes "NORTENIX.Droid.info.html", which must exactly
            // match the embedded manifest name.
            string resource = ViewModelResourceHelper.RessourcePrefix + resrouceName;
            Log.Verbose($"Using this resource prefix {RessourcePrefix}.");
            Stream stream = typeof(ViewModelResourceHelper).GetTypeInfo().Assembly.GetManifestResourceStream(resource);

            // A missing resource yields displayable text instead of an exception.
            if (stream == null)
            {
                return string.Format("<!DOCTYPE html><html lang=\"de\"><body>An error occurred loading html- ressource {0}.</body>", resource);
            }
            // Disposing the reader also closes the stream.
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
