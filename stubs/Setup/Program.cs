// Stand-in for the suite's setup: Setup.exe <installation folder> writes the registry values and creates what is missing.
using System;
using System.IO;

public static class Program
{
    public static void Main(string[] args)
    {
        StandIn.Installation.EnsureCreated(args[0], Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql"));
        Console.WriteLine("installation ready: " + Path.GetFullPath(args[0]));
    }
}
