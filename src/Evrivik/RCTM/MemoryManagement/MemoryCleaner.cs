using System;

namespace Evrivik.RCTM.MemoryManagement
{
    /// <summary>
    /// Frees what large views leave behind: unused assets, then managed memory.
    /// </summary>
    public static class MemoryCleaner
    {
        public static void CleanMemory()
        {
            UnityEngine.Resources.UnloadUnusedAssets();
            GC.Collect();
        }
    }
}
