using System;
using UnityEngine;

namespace MIVEREX.Gui.Databases
{
    /// <summary>
    /// One photo the player can find, with its description for the photo popup.
    /// </summary>
    [Serializable]
    public class PhotoData
    {
        [SerializeField] string id;
        [SerializeField] Sprite photo;
        [SerializeField] string photoDescription;

        public string Id => id;
        public Sprite Photo => photo;
        public string PhotoDescription => photoDescription;
    }
}
