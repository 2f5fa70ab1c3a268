/*
 * Registers a "Cooking" debug-options category containing one IsFree field, backed by the getter
 * and setter that CookingController.Init passes in, and removes the category on Deinit.
 */
using ALVETRO;
using System;

namespace MIVEREX.Cooking
{
    public static class CookingDebugOptions
    {
        private const string CATEGORY_NAME = "Cooking";

        public static void Init(Func<bool> isFreeGetter, Action<bool> isFreeSetter)
        {
            DebugOptions.InitCategory(CATEGORY_NAME);
            DebugOptions.AddOptionField(CATEGORY_NAME , "IsFree"                     , isFreeGetter                   , isFreeSetter                    , 0);
        }

        public static void Deinit()
        {
            DebugOptions.DeinitCategory(CATEGORY_NAME);
        }
    }
}
