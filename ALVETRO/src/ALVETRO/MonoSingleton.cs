using UnityEngine;

namespace ALVETRO
{
    /// <summary>
    /// Scene singleton: the object's Awake publishes it to the subclass's static API. A reloaded
    /// scene brings a new object, which takes over.
    /// </summary>
    public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
    {
        protected static T instance;

        protected virtual void Awake()
        {
            instance = (T)this;
        }
    }
}
