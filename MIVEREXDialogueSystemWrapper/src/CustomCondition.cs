/*
 * Base asset type for conditions that report a yes-or-no result from Check.
 */
namespace MIVEREX.DialogueSystemWrapper
{
    using UnityEngine;

    public abstract class CustomCondition : ScriptableObject
    {
        public abstract bool Check();
    }
}
