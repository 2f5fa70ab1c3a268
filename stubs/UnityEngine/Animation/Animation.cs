// Stand-in for Unity's animation module (UnityEngine.Animator, RuntimeAnimatorController, AnimatorOverrideController, AnimationClip): values only, no blending.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        /// <summary>Seconds; a placeholder clip lasts 1 s unless its data sets "length".</summary>
        public float length { get; set; } = 1f;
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
