/*
 * Shows placement feedback for the building preview and routes input while a session runs.
 * Entering building mode caches the preview's mesh renderers with their original materials and
 * pushes the Building input region. Each Update then recolours those renderers with the available
 * or unavailable material. Exiting restores the originals and removes the region. HandleInput
 * turns Close into a cancel and Interaction into a placement attempt.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MIVEREX.Building
{
    public static class BuildingViewController
    {
        private static readonly List<MeshRenderer> _latestPlacedBuildingMeshRenderers = new List<MeshRenderer>(8);
        private static readonly Dictionary<MeshRenderer, Material> _meshRenderersMaterials = new Dictionary<MeshRenderer, Material>(8);

        private static GameObject _latestPlacedBuilding;

        public static void Init()
        {
            BuildingController.OnBuildingModeEntered.AddListener(EnterBuildingMode);
            BuildingController.OnBuildingModeExited.AddVoidListener(ExitBuildingMode);
            
            Input.RegisterRegionHandler
                (Input.InputRegion.Building,
                 new InputRegionHandler()
                 {
                     HandleInput = HandleInput
                 });
        }

        public static void Deinit() { }
        public static void Update()
        {
            if (BuildingController.CurrentlyPlacedBuilding != null)
            {
                // Evaluated once per frame for the whole building, so every renderer gets the same
                // material.
                bool isPlacementPossible = BuildingController.IsPlacementPossible(BuildingController.CurrentlyPlacedBuilding);
                foreach (MeshRenderer meshRenderer in _latestPlacedBuildingMeshRenderers)
                {
                    meshRenderer.material = isPlacementPossible ? BuildingController.Settings.BuildingAvailableMaterial : BuildingController.Settings.BuildingUnavailableMaterial;
                }
            }
        }

        public static void EnterBuildingMode(GameObject objectBeingPlaced)
        {
            // A repeated report for the same object is ignored, so its cached originals are not
            // overwritten with preview materials.
            if (objectBeingPlaced == _latestPlacedBuilding)
            {
                return;
            }

            _latestPlacedBuilding = objectBeingPlaced;

            _latestPlacedBuildingMeshRenderers.Clear();
            MeshRenderer[] meshRenderers = _latestPlacedBuilding.GetComponentsInChildren<MeshRenderer>();
            _latestPlacedBuildingMeshRenderers.AddRange(meshRenderers);

            _meshRenderersMaterials.Clear();
            foreach (MeshRenderer meshRenderer in _latestPlacedBuildingMeshRenderers)
            {
                _meshRenderersMaterials.Add(meshRenderer, meshRenderer.material);
            }

            Input.PushRegion(Input.InputRegion.Building);
        }

        public static void ExitBuildingMode()
        {
            foreach (MeshRenderer meshRenderer in _latestPlacedBuildingMeshRenderers)
            {
                // Originals are restored before the caches are cleared, so a placed building keeps
                // its own look.
                meshRenderer.material = _meshRenderersMaterials[meshRenderer];
            }

            _latestPlacedBuilding = null;
            _latestPlacedBuildingMeshRenderers.Clear();
            _meshRenderersMaterials.Clear();
            Input.RemoveRegion(Input.InputRegion.Building);
        }

        private static void HandleInput(ControlSchemeMain.DefaultActions actions)
        {
            // Close is checked first, so if both happen in one frame the building is cancelled,
            // not placed.
            if (actions.Close.WasPerformedThisFrame())
            {
                BuildingController.CancelCurrentBuilding();
            }
            else
            if (actions.Interaction.WasPressedThisFrame())
            {
                BuildingController.PlaceCurrentBuilding();
            }
        }
    }
}
