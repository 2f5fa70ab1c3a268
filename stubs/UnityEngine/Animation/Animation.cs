// Stand-in for Unity's animation module (UnityEngine.Animator, RuntimeAnimatorController, AnimatorOverrideController, AnimationClip, AnimationEvent): values only, no blending.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        /// <summary>Seconds; a placeholder clip lasts 1 s unless its data sets "length".</summary>
        public float length { get; set; } = 1f;

        /// <summary>Set by the clip's data ("isLooping").</summary>
        public bool isLooping { get; private set; }

        /// <summary>The clip's events, from its data ("events"); none for a placeholder.</summary>
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
    }

    /// <summary>A call by name, with its int argument, to the animated object's components at a time of the clip.</summary>
    public sealed class AnimationEvent
    {
        public float time;
        public string functionName;
        public int intParameter;
    }

    public class RuntimeAnimatorController : Object { }

    /// <summary>Overrides nothing: the controllers here hold no clips, so the override list is empty.</summary>
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

        public RuntimeAnimatorController runtimeAnimatorController { get; }

        public int overridesCount => 0;

        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides) => overrides.Clear();
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> m_Bools = new();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetBool(string name, bool value) => m_Bools[name] = value;
    }
}
