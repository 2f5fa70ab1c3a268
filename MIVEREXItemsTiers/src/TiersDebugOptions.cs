/*
 * Registers a Tiers debug category with one CurrentTier field, read and written through the
 * caller's delegates. Deinit removes the whole category.
 */
using ALVETRO;
using System;

namespace MIVEREX.Items.Tiers
{
    public static class TiersDebugOptions
    {
        private const string CATEGORY_NAME = "Tiers";

        public static void Init(Func<int> currentTierGetter, Action<int> currentTierSetter)
        {
            DebugOptions.InitCategory(CATEGORY_NAME);
            DebugOptions.AddOptionField(CATEGORY_NAME, "CurrentTier", currentTierGetter, currentTierSetter, 0);
        }

        public static void Deinit()
        {
            DebugOptions.DeinitCategory(CATEGORY_NAME);
        }
    }
}
