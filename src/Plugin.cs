/*
 * Adds hotkeys that save the running game into a rotating set of quicksave slots and load the most
 * recently written one. Update polls the configured shortcuts each frame after checking game
 * state. Saving overwrites the slot whose file is oldest by last write time, and loading opens the
 * newest; both use the same slot naming. When CompressSave is present, Awake looks up its static
 * members by reflection, and SaveGame switches its compression on for the length of one save.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;

namespace QuickSave
{
    // Soft-depends on CompressSave: its setting is toggled per save so all
    // quicksaves either compress or not, leaving compressed official saves alone.
    [BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
    [BepInDependency(CompressSaveGuid, BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        const string SaveName = "quicksave";
        const string CompressSaveGuid = "org.soardev.compresssave";

        ConfigEntry<KeyboardShortcut> _quickSaveKey, _quickLoadKey;
        ConfigEntry<int> _quickSaveCount;
        /// <summary>
        /// These are reflected static members of CompressSave. _useCompressSave stays null when
        /// that plugin is absent or any member is missing, and SaveGame treats a null here as no
        /// compression.
        /// </summary>
        FieldInfo _useCompressSave, _enableCompress;
        MethodInfo _useCommonSaveCompressionType;

        void Awake()
        {
            _quickSaveKey = Config.Bind("Hotkeys", "QuickSaveKey",
                new KeyboardShortcut(KeyCode.F5), "Saves the game over the oldest quicksave.");
            _quickLoadKey = Config.Bind("Hotkeys", "QuickLoadKey",
                new KeyboardShortcut(KeyCode.F9), "Loads the newest quicksave.");
            // The range keeps the slot count between 1 and 20, so the slot scans below always
            // include slot 1.
            _quickSaveCount = Config.Bind("Saves", "QuickSaveCount",
                5, new ConfigDescription("Number of quicksaves to keep.", new AcceptableValueRange<int>(1, 20)));

            // PluginInfos is keyed by plugin GUID, so this branch runs only when CompressSave is
            // loaded.
            if (Chainloader.PluginInfos.TryGetValue(CompressSaveGuid, out var compress))
            {
                var patch = compress.Instance.GetType().Assembly.GetType("CompressSave.PatchSave");
                _useCompressSave = patch?.GetField("UseCompressSave");
                _enableCompress = patch?.GetField("EnableCompress");
                _useCommonSaveCompressionType = patch?.GetMethod("UseCommonSaveCompressionType");
                if (_useCompressSave is null || _enableCompress is null || _useCommonSaveCompressionType is null)
                {
                    Logger.LogWarning("CompressSave.PatchSave members not found; quicksaves will not be compressed");
                    // Clearing this one field is enough, because SaveGame checks it first and then
                    // never touches the other two members.
                    _useCompressSave = null;
                }
            }
            Logger.LogInfo($"{MyPluginInfo.PLUGIN_NAME} {MyPluginInfo.PLUGIN_VERSION} loaded");
        }

        void Update()
        {
            // Skips while text input has focus or no game is running, and outside the menu demo
            // also skips in another scene or while the player respawns.
            if (VFInput.inputing || !GameMain.isRunning || !GameMain.instance.isMenuDemo
                && (GameMain.inOtherScene || GameMain.mainPlayer.respawning))
            {
                return;
            }
            // Quickload tears down and restarts the whole game; never trigger it from other menu dialogs.
            if (UIRoot.instance.uiGame.buildMenu.currentCategory != 0)
            {
                return;
            }
            // Saving wins if both shortcuts go down in the same frame.
            if (_quickSaveKey.Value.IsDown())
            {
                QuickSave();
            }
            else if (_quickLoadKey.Value.IsDown())
            {
                QuickLoad();
            }
        }

        void QuickSave()
        {
            if (GameMain.instance.isMenuDemo || GameMain.data.guideRunning)
            {
                return;
            }
            // A null local star or planet counts as ready. A non-null one must be loaded, and a
            // planet also needs its factory loaded.
            bool planetsReady = (GameMain.localStar is null || GameMain.localStar.loaded)
                && (GameMain.localPlanet is null || GameMain.localPlanet.loaded && GameMain.localPlanet.factoryLoaded);
            // SaveGame is not called when planets are not ready, so ok is false and the failure
            // tip shows.
            bool ok = planetsReady && SaveGame(SlotName(OldestSlot()));
            if (ok)
            {
                UIAutoSave.lastSaveTick = GameMain.gameTick; // don't re-save within an interval
            }
            else
            {
                Logger.LogWarning(planetsReady ? "Quicksave failed" : "Quicksave skipped while the local star or planet loads");
            }
            UIRealtimeTip.Popup(Localization.Translate(ok ? "保存成功" : "保存失败"), !ok, 0);
        }

        // Forces the CompressSave setting on for our quicksaves, restoring it right after.
        bool SaveGame(string name)
        {
            if (_useCompressSave is null || !(bool)_enableCompress.GetValue(null))
            {
                return GameSave.SaveCurrentGame(name);
            }
            // The fields are static, hence the null target. The prior value is kept so the finally
            // block can restore it.
            bool useCompressSave = (bool)_useCompressSave.GetValue(null);
            _useCompressSave.SetValue(null, true);
            _useCommonSaveCompressionType.Invoke(null, null); // CompressSave picks the method per save, so re-select
            try
            {
                return GameSave.SaveCurrentGame(name);
            }
            finally
            {
                // This runs even if saving throws, and restores UseCompressSave to its value before.
                _useCompressSave.SetValue(null, useCompressSave);
            }
        }

        int OldestSlot()
        {
            int slot = 1;
            // The strict comparison keeps the lowest index on ties, and a missing file reads as
            // DateTime.MinValue, so empty slots fill first. For example, with three slots where
            // slot 1 was written at 10:00, slot 2 is missing and slot 3 was written at 09:00, slot
            // 2 is chosen.
            for (int i = 2; i <= _quickSaveCount.Value; i++)
            {
                if (SaveTime(i) < SaveTime(slot))
                {
                    slot = i;
                }
            }
            return slot;
        }

        int NewestSlot()
        {
            int slot = 1;
            // When no quicksave files exist, every time is MinValue and slot 1 is returned, which
            // QuickLoad then reports as missing.
            for (int i = 2; i <= _quickSaveCount.Value; i++)
            {
                if (SaveTime(i) > SaveTime(slot))
                {
                    slot = i;
                }
            }
            return slot;
        }

        static string SlotName(int slot) => $"{SaveName}_{slot}";

        static DateTime SaveTime(int slot)
        {
            string path = GameSave.SavePath(SlotName(slot));
            // Times are compared in UTC, so the ordering does not depend on local time zone
            // shifts.
            return File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
        }

        void QuickLoad()
        {
            string name = SlotName(NewestSlot());
            if (!GameSave.SaveExist(name))
            {
                UIRealtimeTip.Popup("No quicksave", true, 0);
                return;
            }
            // A null description means the file could not be read as a save, so loading stops with
            // an error tip.
            var desc = GameSave.LoadGameDesc(name);
            if (desc is null)
            {
                UIRealtimeTip.Popup(Localization.Translate("无效存档"), true, 0);
                return;
            }
            // After StartGame is called, the sandbox flag and goal level from the save description
            // are copied into DSPGame statics.
            DSPGame.StartGame(name);
            DSPGame.WillEnableSandboxTools = desc.isSandboxMode;
            DSPGame.LoadWithGoalLevel = desc.goalLevel;
            DSPGame.RecordPlayVersion();
        }
    }

    /// <summary>
    /// These identity constants feed the BepInPlugin attribute and the load message logged in
    /// Awake.
    /// </summary>
    public static class MyPluginInfo
    {
        public const string PLUGIN_GUID = "com.talteza.dsp.quicksave";
        public const string PLUGIN_NAME = "QuickSave";
        public const string PLUGIN_VERSION = "0.2.0";
    }
}
