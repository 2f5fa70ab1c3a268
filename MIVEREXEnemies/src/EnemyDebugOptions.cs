/*
 * Registers an "Enemies" debug category with a pool readout and two actions that add or remove the
 * enemies module state in the module state GUI; Deinit removes the category again.
 */
using System;
using ALVETRO;

namespace MIVEREX.Enemies
{
    public static class EnemyDebugOptions
    {
        public static void Init(Func<int /* Pool size */> currentPoolSize, int totalPoolSize, EnemiesState enemiesState)
        {
            DebugOptions.InitCategory(CATEGORY_NAME);
            
            // The delegate is invoked each time the field is read, while totalPoolSize is fixed at
            // Init. For example, currentPoolSize returning 5 with a total of 20 shows "5/20".
            DebugOptions.AddOptionField(CATEGORY_NAME, "Pool", () =>
            {
                return $"{currentPoolSize.Invoke()}/{totalPoolSize}";
            });
            
            DebugOptions.AddOptionMethod(CATEGORY_NAME, "DisplayModuleState", () =>
            {
                ModuleStateGUI.AddModuleState(enemiesState);
            });
            
            DebugOptions.AddOptionMethod(CATEGORY_NAME, "HideModuleState", () =>
            {
                ModuleStateGUI.RemoveModuleState(enemiesState);
            });
        }
        
        public static void Deinit()
        {
            DebugOptions.DeinitCategory(CATEGORY_NAME);
        }
        
        private const String CATEGORY_NAME = "Enemies";
    }
}
