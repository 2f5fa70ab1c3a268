/*
 * Drives the on-screen interaction indicator from selection events. Init stores the settings and
 * subscribes to the controller's select and deselect events. After that, selecting an object
 * rebuilds the indicator with a single entry and shows it, and deselecting hides it.
 * SetInteractionProgress fills that entry. Init must run before any event fires or any progress is
 * set, because every method reads the stored settings.
 */
#region

using ALVETRO;
using static MIVEREX.Input;
using UnityEngine;

#endregion

namespace MIVEREX.Interactables
{
	public static class InteractablesViewController
	{
		private static InteractablesSettings _settings;

		
		public static InteractablesSettings Settings => _settings;

		public static void Init(InteractablesSettings settings)
		{
			_settings = settings;
			InteractablesController.OnObjectSelected.AddListener(OnInteractableObjectSelected);
			InteractablesController.OnObjectDeselected.AddListener(OnInteractableObjectDeselected);
		}

		public static void SetInteractionProgress(float progress, bool isInstant = false)
		{
			// Both paths clamp progress to the 0–1 range, so 1.4 becomes 1. The instant path
			// passes a zero duration so the fill jumps at once, while the other path animates over
			// the configured time.
			if (isInstant)
			{
				InteractableIndicator.SetEntryProgress(Mathf.Clamp01(progress), 0);
				return;
			}

			InteractableIndicator.SetEntryProgress(Mathf.Clamp01(progress), _settings.InteractionIndicatorFillAnimationDurationInSeconds);
		}

		private static void OnInteractableObjectSelected(InteractableObject interactableObject)
		{
			var actionName        = InteractablesController.FindActionName(interactableObject);
			var actionContext     = InteractablesController.FindActionContext(interactableObject);
			var isOverTimeAction  = InteractablesController.IsOverTimeInteraction(interactableObject);
			// Clearing first keeps exactly one entry. Resetting progress to 0 with no animation
			// stops the previous object's fill from carrying over.
			InteractableIndicator.ClearEntries();
			InteractableIndicator.AddEntry(ControlScheme.Default.Interaction, isOverTimeAction, actionName, actionContext);
			InteractableIndicator.SetEntryProgress(0, 0);

			if (interactableObject != null)
			{
				InteractableIndicator.SetPosition(interactableObject.Transform.position + _settings.InteractionIndicatorOffset);
			}

			InteractableIndicator.Show(_settings.InteractionIndicatorShowAnimationDurationInSeconds);
		}

		private static void OnInteractableObjectDeselected(InteractableObject interactableObject)
		{
			InteractableIndicator.Hide(_settings.InteractionIndicatorHideAnimationDurationInSeconds);
		}
	}
}
