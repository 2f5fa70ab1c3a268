/*
 * Lazy singleton for ScriptableObject assets. The first Instance access loads the asset
 * synchronously from Addressables and caches it in a static field kept per closed type T. The key
 * is the type name, or for a generic type the name of its first type argument. A failed load
 * leaves instance null, so the next access tries again.
 */
using NaughtyAttributes;
using UnityEngine;
using System;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace ALVETRO
{
    public class ScriptableSingleton<T> : ScriptableObject where T : ScriptableSingleton<T>
    {
        private static T instance;

        protected static T Instance
        {
            get
            {
                // Unity's overloaded == also treats a destroyed asset as null, which causes a
                // reload.
                if (instance == null)
                {
                    if (TryLoadViaAddressables(out instance))
                    {
                        return instance;
                    }

                    TryLoadViaAssetDatabase(out instance);

                    return instance;
                }

                return instance;
            }
        }

        [Button]
        protected virtual void AddLabel()
        {
            // Left empty for virtual purposes
        }

        private static bool TryLoadViaAddressables(out T scriptableSingleton)
        {
            try
            {
                // Example: for BaseSettings<Foo, Bar> the address is "Foo".
                if (typeof(T).IsGenericType)
                {
                    AsyncOperationHandle<T> scriptableObjectAsync = Addressables.LoadAssetAsync<T>(typeof(T).GenericTypeArguments[0].Name);
                    scriptableSingleton = scriptableObjectAsync.WaitForCompletion();
                }
                else
                {
                    AsyncOperationHandle<T> scriptableObjectAsync = Addressables.LoadAssetAsync<T>(typeof(T).Name);
                    scriptableSingleton = scriptableObjectAsync.WaitForCompletion();
                }
                return scriptableSingleton != null;
            }
            catch (Exception exception)
            {
                // Load errors are logged rather than thrown, so Instance returns null instead of
                // failing.
                Debug.LogException(exception);
                scriptableSingleton = default;
                return false;
            }
        }

        private static bool TryLoadViaAssetDatabase(out T scriptableSingleton)
        {
            scriptableSingleton = default;
            return false;
        }
    }
}
