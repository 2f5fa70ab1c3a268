/*
 * Marks a crafting table and whether it is interactable from the start.
 */
using UnityEngine;

namespace MIVEREX.Crafting
{
    public class CraftingTableView : MonoBehaviour
    {
        public bool IsInitiallyActive => isInitiallyActive;
        
        [SerializeField] private bool isInitiallyActive = true;
    }
}
