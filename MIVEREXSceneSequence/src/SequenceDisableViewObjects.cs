/*
 * Tags a view object with a sequence state id picked from the database's DisableObjectsState
 * entries.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    public class SequenceDisableViewObjects : MonoBehaviour
    {
        [SerializeField, Dropdown(nameof(GetAllSequenceStates))]
        private string selectedStateID;

        /// <summary>
        /// Slashes become underscores, so "Intro/Door" reads as "Intro_Door".
        /// </summary>
        public string SelectedStateName => selectedStateID.Replace('/', '_');

        private List<string> GetAllSequenceStates()
        {
            return SceneSequenceDatabase.Dropdown_GetAllStateNamesOfType<DisableObjectsState>();
        }
    }
}
