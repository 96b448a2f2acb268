/*
 * Drives QuickSave.Plugin through the stubbed host and checks the save folder and the captured
 * console output. The constructor gives each test a fresh temporary save folder and resets shared
 * static game and CompressSave state. It then redirects Console to a buffer and loads the plugin,
 * so its Awake log is in the output. Tests press keys through Host.Frame, then assert on file
 * counts, write times, logged text and the static fields QuickSave sets.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using CompressSave;
using Xunit;
using static UnityEngine.KeyCode;

public class PluginTests : IDisposable
{
    readonly StringWriter output = new();
    QuickSave.Plugin plugin;

    public PluginTests()
    {
        GameSave.folder = Directory.CreateTempSubdirectory().FullName;
        Chainloader.PluginInfos.Clear();
        PatchSave.EnableCompress = true;
        VFInput.inputing = false;
        UIRoot.instance.uiGame.buildMenu.currentCategory = 0;
        GameMain.localPlanet.loaded = true;
        Console.SetOut(output);
        plugin = Host.Load<QuickSave.Plugin>();
    }

    public void Dispose() => Directory.Delete(GameSave.folder, true);

    string Output => output.ToString();

    static string Slot(int slot) => GameSave.SavePath($"quicksave_{slot}");

    static int Files => Directory.GetFiles(GameSave.folder).Length;

    /// <summary>
    /// Runs a frame with the keys held, then one with none, so that a following press of the same
    /// key counts as newly down again.
    /// </summary>
    void Press(params UnityEngine.KeyCode[] keys)
    {
        Host.Frame(plugin, keys);
        Host.Frame(plugin);
    }

    [Fact]
    public void AwakeLogsThatThePluginLoaded() => Assert.Contains("[Info   : QuickSave] QuickSave 0.2.0 loaded", Output);

    [Fact]
    public void QuickSaveFillsTheSlotsThenOverwritesTheOldest()
    {
        for (int slot = 1; slot <= 5; slot++)
        {
            Press(F5);
            Assert.Equal(slot, Files);
            // Slot 3 is backdated two hours and the others one hour, so slot 3 is the oldest and
            // the sixth save must overwrite it.
            File.SetLastWriteTimeUtc(Slot(slot), DateTime.UtcNow.AddHours(slot == 3 ? -2 : -1));
        }
        Press(F5);
        Assert.Equal(5, Files);
        Assert.True(File.GetLastWriteTimeUtc(Slot(3)) > DateTime.UtcNow.AddMinutes(-1));
        // The save happens in the first frame's Update at tick T, and the two frames move the tick
        // to T+2, so the recorded tick is gameTick - 2.
        Assert.Equal(GameMain.gameTick - 2, UIAutoSave.lastSaveTick);
    }

    [Fact]
    public void QuickLoadStartsTheNewestQuicksaveWithItsDescription()
    {
        Press(F5);
        // Backdating slot 1 makes slot 2, written next with sandbox on and goal level 3, the
        // newest quicksave.
        File.SetLastWriteTimeUtc(Slot(1), DateTime.UtcNow.AddHours(-1));
        DSPGame.WillEnableSandboxTools = true;
        DSPGame.LoadWithGoalLevel = 3;
        Press(F5);
        // These values are cleared so that finding true and 3 after loading shows they were
        // restored from the save.
        DSPGame.WillEnableSandboxTools = false;
        DSPGame.LoadWithGoalLevel = 0;
        Press(F9);
        Assert.Contains("Loaded quicksave_2", Output);
        Assert.True(DSPGame.WillEnableSandboxTools);
        Assert.Equal(3, DSPGame.LoadWithGoalLevel);
    }

    [Fact]
    public void UpdateSkipsWhileTypingOrInABuildMenuAndSavingWinsOverLoading()
    {
        VFInput.inputing = true;
        Press(F5);
        VFInput.inputing = false;
        UIRoot.instance.uiGame.buildMenu.currentCategory = 1;
        Press(F5);
        Assert.Equal(0, Files);
        UIRoot.instance.uiGame.buildMenu.currentCategory = 0;
        // Both keys are pressed in one frame: one file is written and nothing loads.
        Press(F5, F9);
        Assert.Equal(1, Files);
        Assert.DoesNotContain("Loaded", Output);
    }

    [Fact]
    public void QuickLoadAndSaveReportWhatStopsThem()
    {
        Press(F9);
        Assert.Contains("[Tip] No quicksave", Output);
        // GameSave.Read returns null for this content, so the load must report it as invalid.
        File.WriteAllText(Slot(1), "not a save");
        Press(F9);
        Assert.Contains("[Tip] 无效存档", Output);
        Assert.DoesNotContain("Loaded", Output);
        File.Delete(Slot(1));
        GameMain.localPlanet.loaded = false;
        Press(F5);
        Assert.Equal(0, Files);
        Assert.Contains("Quicksave skipped while the local star or planet loads", Output);
    }

    [Fact]
    public void QuicksavesAreCompressedWhileCompressSaveHasCompressionOn()
    {
        Host.Load<CompressSave.Plugin>();
        plugin = Host.Load<QuickSave.Plugin>();
        Press(F5);
        // 0x1f is the first gzip byte, the same test GameSave.Read uses.
        Assert.Equal(0x1f, File.ReadAllBytes(Slot(1))[0]);
        Assert.False(PatchSave.UseCompressSave);
        Press(F9);
        Assert.Contains("Loaded quicksave_1", Output);
        PatchSave.UseCompressSave = true;
        Press(F5);
        Assert.True(PatchSave.UseCompressSave);
        PatchSave.UseCompressSave = false;
        // With EnableCompress off the quicksave is written as plain text even though CompressSave
        // is present.
        PatchSave.EnableCompress = false;
        File.Delete(Slot(1));
        Press(F5);
        Assert.StartsWith("DSV", File.ReadAllText(Slot(1)));
    }

    /// <summary>
    /// Carries CompressSave's GUID but has no PatchSave class beside it, so QuickSave's reflection
    /// lookup fails.
    /// </summary>
    [BepInPlugin("org.soardev.compresssave", "Other", "1.0.0")]
    public class PluginWithoutPatchSave : BaseUnityPlugin { }

    [Fact]
    public void ACompressSaveWithoutPatchSaveIsWarnedOfAndQuicksavesStayPlain()
    {
        Host.Load<PluginWithoutPatchSave>();
        plugin = Host.Load<QuickSave.Plugin>();
        Assert.Contains("CompressSave.PatchSave members not found", Output);
        Press(F5);
        Assert.StartsWith("DSV", File.ReadAllText(Slot(1)));
    }
}
