/*
 * Feeds standard input to the host one line at a time, then destroys the plug-in at end of input.
 */
using System;
using MyEmotions.Example;

if (args.Length != 1)
{
    Console.Error.WriteLine("Usage: dotnet run --project example -- <config folder> (player actions on standard input, one a line)");
    return 1;
}

var host = new GameHost(args[0]);
string? line;
while ((line = Console.ReadLine()) != null)
{
    host.Do(line);
}

host.Stop();
return 0;
