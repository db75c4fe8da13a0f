// Stands in for a phone driven by tests: each Start is a fresh app process (its own load context, so the app's
// statics start anew) on the given storage folder.
using System.Reflection;
using System.Runtime.Loader;

namespace StandInPhone;

public sealed class Phone
{
    readonly Func<string, string> _run;
    readonly Action _stop;
    public string Screen { get; private set; }

    Phone(Func<string, string> run, Action stop, string screen) { _run = run; _stop = stop; Screen = screen; }

    /// <summary>Starts the app on the folder; serverUri, when given, becomes the app's web service address.</summary>
    public static Phone Start(string folder, string serverUri = null)
    {
        var context = new Process(typeof(Phone).Assembly.Location);
        var type = context.LoadFromAssemblyPath(typeof(Phone).Assembly.Location).GetType(typeof(Device).FullName)!;
        var device = Activator.CreateInstance(type, true);
        var screen = (string)type.GetMethod(nameof(Device.Start))!.Invoke(device, [folder, serverUri]);
        return new Phone(type.GetMethod(nameof(Device.Run))!.CreateDelegate<Func<string, string>>(device),
            type.GetMethod(nameof(Device.Stop))!.CreateDelegate<Action>(device), screen);
    }

    /// <summary>Carries out one command and returns the screen afterwards (also kept in Screen).</summary>
    public string Run(string command) => Screen = _run(command);

    /// <summary>Ends the app, as when its process is killed.</summary>
    public void Stop() => _stop();

    sealed class Process(string path) : AssemblyLoadContext("phone")
    {
        readonly string _dir = Path.GetDirectoryName(path);

        protected override Assembly Load(AssemblyName name)
        {
            // Harmony's code generation works only from the default context; it patches this context's methods from there.
            var file = Path.Combine(_dir, name.CultureName ?? "", name.Name + ".dll");
            return File.Exists(file) && !name.Name.StartsWith("0Harmony") && !name.Name.StartsWith("Mono") ? LoadFromAssemblyPath(file) : null;
        }
    }
}
