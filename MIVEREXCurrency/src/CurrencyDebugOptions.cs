/*
 * Exposes the Exp amount as an editable debug field under a Currency category while the controller
 * is initialized; edits go through SetCurrencyAmount, so they clamp at zero and update listening
 * views.
 */
using ALVETRO;

namespace MIVEREX.Currency
{
    public static class CurrencyDebugOptions // debug
    {
        private const string CATEGORY_NAME = "Currency";

        public static void Init()
        {
            DebugOptions.InitCategory(CATEGORY_NAME);

            DebugOptions.AddOptionField(CATEGORY_NAME, "Exp", () => 
            { 
                return CurrencyController.GetCurrencyAmount(CurrencyType.Exp); 
            }, 
            (val) => 
            { 
                CurrencyController.SetCurrencyAmount(CurrencyType.Exp, val); 
            });
        }

        public static void Deinit()
        {
            DebugOptions.DeinitCategory(CATEGORY_NAME);
        }
    }
}
