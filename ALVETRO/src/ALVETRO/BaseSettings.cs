/*
 * Holds a settings object in an asset. Settings returns the serialized settings of the singleton
 * instance, which ScriptableSingleton loads under the name of ScriptableObjectType, and AddLabel
 * only adds an inspector button.
 */
using NaughtyAttributes;
using UnityEngine;

namespace ALVETRO
{
    public class BaseSettings<ScriptableObjectType, SettingsType> : ScriptableSingleton<BaseSettings<ScriptableObjectType, SettingsType>>
        where ScriptableObjectType : ScriptableObject
        where SettingsType : class
    {
        [SerializeField]
        protected SettingsType settings = null;

        public static SettingsType Settings => Instance.settings;

        [Button("Add base settings label", EButtonEnableMode.Always)]
        protected override void AddLabel()
        {
            // Left empty
        }
    }
}
