// Stand-in for Mono.Android: the Java base object, a file path and the attribute that exports a
// method to Java by name.
namespace Java.Lang
{
    public class Object : System.IDisposable
    {
        public void Dispose()
        {
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) => Path = path;

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);

        public bool Mkdirs()
        {
            if (Exists())
            {
                return false;
            }
            System.IO.Directory.CreateDirectory(Path);
            return true;
        }

        public override string ToString() => Path;
    }
}

namespace Java.Interop
{
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public sealed class ExportAttribute : System.Attribute
    {
        public ExportAttribute(string name) => Name = name;

        public string Name { get; }
    }
}
