/*
 * Exposes player cheats to two debug front ends. Init registers a "Player" category in
 * DebugOptions whose fields use the getter and setter delegates the caller passes in. Deinit
 * removes that category, so the two are meant to be called as a pair. The static methods tagged
 * with Command are console commands; each forwards straight to PlayerController or
 * PlayerCombatController, and some return a string or a position for the console to print.
 */
using ALVETRO;
using ALVETRO.DevTools;
using ALVETRO.DevTools.CommandLine;
using MIVEREX.Player.Combat;
using System;
using UnityEngine;

namespace MIVEREX.Player
{
	public static class PlayerDebugOptions
	{
		/// <summary>
		/// Key that groups every option entry; Init and Deinit must use the same key so the
		/// category can be found and removed.
		/// </summary>
		private const string CATEGORY_NAME = "Player";

		public static void Init(Func<float> speedGetter, Action<float> speedSetter, Func<bool> godmodeGetter, Action<bool> godmodeSetter, PlayerController.PlayerState playerState)
		{
			DebugOptions.InitCategory(CATEGORY_NAME);

			DebugOptions.AddOptionField<float>(CATEGORY_NAME, "Speed", speedGetter, speedSetter, 0);
			DebugOptions.AddOptionField<bool>(CATEGORY_NAME, "Godmode", godmodeGetter, godmodeSetter, 0);
			// Depletes exactly the configured max health, whereas the die command passes
			// int.MaxValue.
			DebugOptions.AddOptionMethod(CATEGORY_NAME, "Die", () => PlayerController.DepleteHealth(BaseSettings<PlayerBaseSettings, PlayerSettings>.Settings.MaxHealth), 0);
			// Always deals 1 damage through the combat controller's debug hook instead of calling
			// PlayerController directly.
			DebugOptions.AddOptionMethod(CATEGORY_NAME, "Damage", () => PlayerCombatController.Debug_DamagePlayer(1), 0);
			// The lambda captures the playerState passed to Init, so the button always acts on
			// that instance.
			DebugOptions.AddOptionMethod(CATEGORY_NAME, "DisplayModuleState", () => ModuleStateGUI.AddModuleState(playerState), 0);
			DebugOptions.AddOptionMethod(CATEGORY_NAME, "DisplayModuleState", () => ModuleStateGUI.RemoveModuleState(playerState), 0);
		}

		public static void Deinit() => DebugOptions.DeinitCategory(CATEGORY_NAME);

		[ALVETRO.DevTools.CommandLine.Command("die", "kills the player character")]
		public static void Die() => PlayerController.DepleteHealth(int.MaxValue);

		[ALVETRO.DevTools.CommandLine.Command("diedelayed", "kills the player after seconds")]
		public static void DieDelayed(float delay) => CoroutineUtility.InvokeAfterDelay(() => PlayerController.DepleteHealth(int.MaxValue), delay);

		[ALVETRO.DevTools.CommandLine.Command("damageplayer", "deals {amount} damage to the player")]
		public static void DamagePlayer(int amount) => PlayerCombatController.Debug_DamagePlayer(amount);

		[ALVETRO.DevTools.CommandLine.Command("posget", "prints the players position in the world")]
		public static Vector3 GetPosition() => PlayerController.PlayerTransform.position;

		[ALVETRO.DevTools.CommandLine.Command("healthadd", "adds the {amount} of health to the player")]
		public static void AddHealth(int amount) => PlayerController.RestoreHealth(amount);

		[ALVETRO.DevTools.CommandLine.Command("energyadd", "adds the {amount} of energy to the player")]
		public static void AddEnergy(float amount) => PlayerController.AddNeedAmount(PlayerNeed.Energy, amount);

		[ALVETRO.DevTools.CommandLine.Command("fillneeds", "Restores all needs")]
		public static void FillNeeds()
		{
			// Casts the indices 0, 1 and 2 to PlayerNeed and adds 100 to each, so only the needs
			// with those enum values are filled.
			for (int i = 0; i < 3; i++)
				PlayerController.AddNeedAmount((PlayerNeed)i, 100);
		}

		[ALVETRO.DevTools.CommandLine.Command("hungeradd", "adds the {amount} of hunger to the player")]
		public static void AddHunger(float amount) => PlayerController.AddNeedAmount(PlayerNeed.Hunger, amount);

		[ALVETRO.DevTools.CommandLine.Command("tempadd", "adds the {amount} of temperature to the player")]
		public static void AddTemperature(float amount) => PlayerController.AddNeedAmount(PlayerNeed.Temperature, amount);

		[ALVETRO.DevTools.CommandLine.Command("tp", "teleports the player to the given coordinates (use slightly higher y to make sure you don't end up under ground)")]
		public static void TeleportTo(float x, float y, float z) => PlayerController.TeleportTo(new Vector3(x, y, z));

		[ALVETRO.DevTools.CommandLine.Command("tpobj", "teleports to first object with given name")]
		public static void TeleportToObject(string name)
		{
			// Inactive objects are excluded and no sort order is requested, so "first" means
			// whichever match Unity happens to return first.
			var transforms = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);

			foreach (var transform in transforms)
			{
				// Matching ignores case, so "Door" also matches "door". If nothing matches, the
				// loop ends without teleporting.
				if (!string.Equals(transform.name, name, StringComparison.OrdinalIgnoreCase))
					continue;
				
				PlayerController.TeleportTo(transform.position);
				// Stops at the first match, so any other objects with the same name are ignored.
				return;
			}
		}

		[ALVETRO.DevTools.CommandLine.Command("godmode", "toggles whether the player is immortal or not")]
		public static string ToggleGodMode()
		{
			// Reads and flips the current flag, so repeated calls alternate; the returned text
			// reports the state after the flip.
			PlayerController.IsGodModeOn = !PlayerController.IsGodModeOn;
			return $"God mode is {(PlayerController.IsGodModeOn ? "on" : "off")}";
		}

		[ALVETRO.DevTools.CommandLine.Command("speed", "sets the player's speed to the given value")]
		public static string SetSpeed(float value)
		{
			PlayerController.SetMovementSpeed(value);
			// Echoes the requested value rather than reading the speed back from PlayerController.
			return $"Movement speed set to {value}";
		}
	}
}
