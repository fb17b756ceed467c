// Stand-in for Mono.Android: the Java base object and a file path.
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
