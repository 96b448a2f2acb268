// The host's part: loads QuickSave as BepInEx's loader would (after the CompressSave stand-in with --compress),
// then runs one frame per line of standard input with the keys that the line names held down.
using System;
using System.Linq;
using UnityEngine;

GameSave.folder = args[0];
if (args.Contains("--compress"))
{
    Host.Load<CompressSave.Plugin>();
}
var plugin = Host.Load<QuickSave.Plugin>();
string line;
while ((line = Console.ReadLine()) != null)
{
    Host.Frame(plugin, line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Enum.Parse<KeyCode>).ToArray());
}
