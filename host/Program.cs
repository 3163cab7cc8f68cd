// `dotnet run --project host`: starts the game at the Title and reads commands from standard input, one per line.
using System;

public static class Program
{
    public static void Main()
    {
        Host.Start();
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit") Console.Write(Host.Run(line));
    }
}
