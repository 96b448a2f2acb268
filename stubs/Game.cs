// Stand-in for the game's classes that QuickSave calls. It starts as a running game on a loaded planet with no menu open.
// A save is one line, "DSV <tick> <sandbox mode> <goal level>", gzipped while CompressSave's UseCompressSave is on.
using System;
using System.IO;
using System.IO.Compression;
using CompressSave;

public static class VFInput
{
    public static bool inputing;
}

public class GameMain
{
    public static bool isRunning = true, inOtherScene;
    public static long gameTick;
    public static GameMain instance = new();
    public static Player mainPlayer = new();
    public static GameData data = new();
    public static StarData localStar = new();
    public static PlanetData localPlanet = new();
    public bool isMenuDemo;
}

public class Player { public bool respawning; }
public class GameData { public bool guideRunning; }
public class StarData { public bool loaded = true; }
public class PlanetData { public bool loaded = true, factoryLoaded = true; }

public class UIRoot
{
    public static UIRoot instance = new();
    public UIGame uiGame = new();
}

public class UIGame { public UIBuildMenu buildMenu = new(); }
public class UIBuildMenu { public int currentCategory; }

public static class UIAutoSave
{
    public static long lastSaveTick;
}

public static class UIRealtimeTip
{
    public static void Popup(string tip, bool alert, int delay) => Console.WriteLine($"[Tip] {tip}");
}

public static class Localization
{
    public static string Translate(string key) => key;
}

public class GameDesc
{
    public bool isSandboxMode;
    public int goalLevel;
}

public static class GameSave
{
    public static string folder = "Save";

    public static string SavePath(string name) => Path.Combine(folder, name + ".dsv");

    public static bool SaveExist(string name) => File.Exists(SavePath(name));

    // The running game's description is the one DSPGame was told to start it with.
    public static bool SaveCurrentGame(string name)
    {
        try
        {
            Directory.CreateDirectory(folder);
            using Stream file = File.Create(SavePath(name));
            using var writer = new StreamWriter(PatchSave.UseCompressSave ? new GZipStream(file, PatchSave.Compression) : file);
            writer.Write($"DSV {GameMain.gameTick} {DSPGame.WillEnableSandboxTools} {DSPGame.LoadWithGoalLevel}");
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static GameDesc LoadGameDesc(string name) => Read(name)?.desc;

    // Reads compressed and plain saves alike; null for a file that is not a save.
    internal static (long tick, GameDesc desc)? Read(string name)
    {
        try
        {
            using Stream file = File.OpenRead(SavePath(name));
            bool compressed = file.ReadByte() == 0x1f;
            file.Position = 0;
            using var reader = new StreamReader(compressed ? new GZipStream(file, CompressionMode.Decompress) : file);
            var fields = reader.ReadToEnd().Split(' ');
            return fields.Length == 4 && fields[0] == "DSV"
                ? (long.Parse(fields[1]), new GameDesc { isSandboxMode = bool.Parse(fields[2]), goalLevel = int.Parse(fields[3]) })
                : null;
        }
        catch (Exception)
        {
            return null;
        }
    }
}

public static class DSPGame
{
    public static bool WillEnableSandboxTools;
    public static int LoadWithGoalLevel;

    public static void StartGame(string name)
    {
        GameMain.gameTick = GameSave.Read(name).Value.tick;
        Console.WriteLine($"Loaded {name} at tick {GameMain.gameTick}");
    }

    public static void RecordPlayVersion() { }
}
