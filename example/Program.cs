using System;
using System.IO;
using System.Text;

// The start: plays stage <1-12> from a file of player actions and prints what the screen shows.
if (args.Length != 2 || !int.TryParse(args[0], out var stageNumber) || stageNumber < 1 || stageNumber > 12 || !File.Exists(args[1]))
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <stage number 1-12> <play file>");
    return 2;
}
Console.OutputEncoding = Encoding.UTF8;
return new Player(stageNumber, Console.Out).Play(File.ReadLines(args[1])) ? 0 : 1;
