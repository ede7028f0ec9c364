using RunestoneRecords.Example;

// Usage: dotnet run --project example -- [config folder] < commands.txt
using (Host host = new Host(args.Length > 0 ? args[0] : System.IO.Path.Combine("BepInEx", "config"), System.Console.Out))
{
    string line;
    while ((line = System.Console.In.ReadLine()) != null) host.Run(line);
}
