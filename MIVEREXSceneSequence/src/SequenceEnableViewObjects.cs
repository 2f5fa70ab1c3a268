/*
 * Tags a view object with a sequence state id picked from the database's SpawnObjectsState
 * entries, and exposes the id with slashes turned into underscores, so "Act1/Spawn" becomes
 * "Act1_Spawn".
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace MIVEREX.SceneSequence
{
    public class SequenceEnableViewObjects : MonoBehaviour
    {
        [SerializeField, Dropdown(nameof(GetAllSequenceStates))]
        private string selectedStateID;
        
        public string SelectedStateID => selectedStateID.Replace('/', '_');

        private List<string> GetAllSequenceStates()
        {
            return SceneSequenceDatabase.Dropdown_GetAllStateNamesOfType<SpawnObjectsState>();
        }
    }
}
