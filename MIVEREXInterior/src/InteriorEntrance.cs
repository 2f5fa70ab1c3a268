/*
 * Scene component describing one door: its own Id, the Id of the entrance it leads to, and the
 * point where arriving players are placed. It also holds whether this side is inside, the ground
 * type there and a localization key for the prompt. InteriorController copies these values during
 * Init.
 */
using ALVETRO;
using MIVEREX.Localization;
using UnityEngine;

namespace MIVEREX.Interior
{
    public class InteriorEntrance : MonoBehaviour
    {
        [SerializeField] int id;
        [SerializeField] bool isInterior;

        [SerializeField] int teleportToId;
        [SerializeField] Transform teleportTransform;

       [SerializeField][LocalizationKeyReference] string interactionNameToDisplayKey;

       [SerializeField] InteriorGroundType groundType;

        [SerializeField] bool isCabinEntrance;

        #region Properties

        public int Id => id;

        public bool IsInterior => isInterior;

        public int TeleportToId => teleportToId;

        public Transform TeleportTransform => teleportTransform;

        public string InteractionNameToDisplay => LocalizationController.GetLocalizedString(interactionNameToDisplayKey);

        public InteriorGroundType GroundType => groundType;
        public bool IsCabinEntrance => isCabinEntrance;

        #endregion
    }
}
