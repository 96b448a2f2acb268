// Stand-in for the CompressSave plugin: its GUID and the PatchSave settings that QuickSave reaches by reflection.
using System.IO.Compression;
using BepInEx;

namespace CompressSave
{
    [BepInPlugin("org.soardev.compresssave", "CompressSave", "1.0.0")]
    public class Plugin : BaseUnityPlugin { }

    public static class PatchSave
    {
        public static bool UseCompressSave, EnableCompress = true;
        public static CompressionLevel CommonSaveCompression = CompressionLevel.Optimal, Compression = CompressionLevel.Fastest;

        // Picks the compression that the next save uses.
        public static void UseCommonSaveCompressionType() => Compression = CommonSaveCompression;
    }
}
