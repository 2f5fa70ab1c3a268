/*
 * Singleton overlay that draws each registered ModuleState's ToString as a right-aligned green
 * line in the top-right corner during OnGUI. The static methods add without duplicates, remove one
 * state or empty the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ALVETRO
{
    public class ModuleStateGUI : MonoSingleton<ModuleStateGUI>
    {
        private List<ModuleState> activeModuleStates = new List<ModuleState>();

        private Rect guiRect;
        private GUIStyle guiStyle;
        private bool initialized;

        protected override void Awake()
        {
            base.Awake();

            // Computed once at Awake: a screen 1920 wide gives a rect at x 1620 that is 290 wide
            // and 500 tall, and later resolution changes do not move it.
            guiRect = new Rect(Screen.width - 300, 10, 300 - 10, 500);
        }

        public static void AddModuleState(ModuleState moduleState)
        {
            if (!instance.activeModuleStates.Contains(moduleState))
                instance.activeModuleStates.Add(moduleState);
        }

        public static void RemoveModuleState(ModuleState moduleState)
        {
            instance.activeModuleStates.Remove(moduleState);
        }

        public static void RemoveAllStates()
        {
            instance.activeModuleStates.Clear();
        }

        private void OnGUI()
        {
            if (activeModuleStates.Count > 0)
            {
                // Reset on each call because OnGUI runs several times per frame and every pass
                // steps y down by 20 per entry.
                guiRect.y = 10;
                if (!initialized)
                {
                    // Built lazily because GUI.skin may only be used inside OnGUI.
                    guiStyle = new GUIStyle(GUI.skin.label)
                    {
                        alignment = TextAnchor.UpperRight,
                        fontSize = 24,
                        normal = {textColor = Color.green}
                    };

                    initialized = true;
                }

                foreach (ModuleState activeModuleState in activeModuleStates)
                {
                    string moduleStateText = activeModuleState.ToString();

                    GUI.Label(guiRect,
                        moduleStateText, guiStyle);

                    guiRect.y += 20;
                }
            }
        }
    }
}
