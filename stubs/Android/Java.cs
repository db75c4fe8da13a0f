// Stand-in for Mono.Android's Java.Lang and Java.IO: wall-clock time, Java exceptions, files and descriptors.
namespace Java.Lang
{
    public class Exception : System.Exception { }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => Android.OS.SystemClock.Now;
    }
}

namespace Java.IO
{
    public class File(string path)
    {
        public string AbsolutePath => Path.GetFullPath(path);
    }

    public class FileDescriptor(string name)
    {
        public override string ToString() => name;
    }
}
