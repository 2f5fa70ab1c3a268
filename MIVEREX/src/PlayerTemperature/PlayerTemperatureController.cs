using System.Collections.Generic;
using MIVEREX.Items;
using MIVEREX.Items.Clothes;
using MIVEREX.Time;
using UnityEngine;

namespace MIVEREX.PlayerTemperature
{
    /// <summary>
    /// Static player temperature: it moves each game-time tick by the temperature felt (warmth of
    /// the worn clothes plus the world temperature) and drains health while it is empty.
    /// </summary>
    public static class PlayerTemperatureController
    {
        private static PlayerTemperatureBaseSettings.PlayerTemperatureSettings _settings;
        private static float _playerTemperature;
        private static float _clothesModifier;

        /// <summary>
        /// Summed WarmthValue of the equipped clothes that are not broken.
        /// </summary>
        public static float ClothesModifier => _clothesModifier;
        /// <summary>
        /// A fraction of MaxTemperature, 0..1.
        /// </summary>
        public static float CurrentPlayerTemperature => _playerTemperature / _settings.MaxTemperature;
        public static float HealthFallRateEffectValue => _playerTemperature <= 0 ? _settings.TemperatureHealthFallRate : 0;

        public static void Init(PlayerTemperatureBaseSettings.PlayerTemperatureSettings settings)
        {
            _settings = settings;
            _playerTemperature = settings.MaxTemperature;
        }

        /// <summary>
        /// Nothing to clear: no events, and Init sets every value again.
        /// </summary>
        public static void Deinit()
        {
        }

        public static void UpdatePlayerTemperature(float worldTemperature)
        {
            var feltTemperature = _clothesModifier * ClothesDatabase.WarmthOverallProtectionMultiplier + worldTemperature;
            _playerTemperature = Mathf.Clamp(
                _playerTemperature + feltTemperature * _settings.TemperatureChangeRate * GameTimeController.DeltaTime,
                0, _settings.MaxTemperature);
        }

        public static void RecalculateWarmthModifierFromItems(IReadOnlyList<IReadOnlyItem> equipmentSlots)
        {
            _clothesModifier = 0;
            foreach (var slot in equipmentSlots)
            {
                if (slot.Item is not { } item || item.Durability <= 0f || item.Definition.ItemType != ItemType.Clothes)
                    continue;

                var clothesSettings = ClothesDatabase.GetClothesSettings(item.Definition);
                if (clothesSettings != null)
                    _clothesModifier += clothesSettings.WarmthValue;
            }
        }
    }
}
