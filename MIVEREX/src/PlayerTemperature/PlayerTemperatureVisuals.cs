/*
 * Scene singleton whose static SetVisuals receives the radius computed in
 * PlayerTemperatureViewController.Update.
 */
using ALVETRO;
using UnityEngine;

namespace MIVEREX.PlayerTemperature
{
    public class PlayerTemperatureVisuals : MonoSingleton<PlayerTemperatureVisuals>
    {
        public static void SetVisuals(float visualsValue)
        {
        }
    }
}
