/*
 * Bundles what one source of buildable items registers: its items, how it builds a preview, and
 * its place and cancel callbacks.
 */
using System;
using System.Collections.Generic;
using MIVEREX.Items;
using UnityEngine;

namespace MIVEREX.Building
{
    public struct BuildingProvider
    {
        public IReadOnlyList<ItemDefinition> buildingItems;

        public Func<ItemDefinition, GameObject> getBuildingGameObject;
        public Action<ItemDefinition, GameObject> onBuildingPlaced;
        public Action<ItemDefinition, GameObject> onBuildingCancelled;
    }
}
