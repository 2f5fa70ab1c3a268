/*
 * Serializable inspector record that pairs a PlayerState with its clip, a speed multiplier and the
 * blend time into that state. PlayerViewController.Init copies each entry into its own mutable
 * per-state table, so these stay the unchanged defaults.
 */
using ALVETRO;
using MIVEREX.Items;
using System;
using UnityEngine;

namespace MIVEREX.Player
{
    [System.Serializable]
    public class PlayerAnimationStateSettingsDefaults
    {
        [SerializeField]
        private PlayerState correspondingState;
        [SerializeField]
        private AnimationClip clip;
        [SerializeField]
        private float speedMultiplier;
        [SerializeField] 
        private float transitionDurationToThisState;

        public PlayerState CorrespondingState => correspondingState;
        public AnimationClip Clip => clip;
        public float SpeedMultiplier => speedMultiplier;
        public float TransitionDurationToThisState => transitionDurationToThisState;
    }
}
