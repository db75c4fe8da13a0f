// Stands in for the phone itself: `dotnet run --project stubs/Phone -- <storage folder>`, then commands on stdin.
namespace StandInPhone;

static class Program
{
    static void Main(string[] args)
    {
        var folder = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".braletec-phone");
        var device = new Device();
        Console.Write(device.Start(folder));
        for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
        {
            Console.WriteLine("> " + line);
            Console.Write(device.Run(line));
        }
    }
}
