/*
 * Registers a Crafting category in the debug options with one IsFree field read and written
 * through the given delegates, and removes the whole category on Deinit.
 */
using System;

namespace MIVEREX.Crafting
{
    public static class CraftingDebugOptions
    {
        private const string CATEGORY_NAME = "Crafting";

        public static void Init(Func<bool> isFreeGetter, Action<bool> isFreeSetter)
        {
            ALVETRO.DebugOptions.InitCategory(CATEGORY_NAME);

            ALVETRO.DebugOptions.AddOptionField(CATEGORY_NAME, "IsFree", isFreeGetter, isFreeSetter);
        }

        public static void Deinit()
        {
            ALVETRO.DebugOptions.DeinitCategory(CATEGORY_NAME);
        }
    }
}
