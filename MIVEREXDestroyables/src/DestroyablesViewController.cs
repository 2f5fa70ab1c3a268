/*
 * Keeps a static lookup from each scene transform to its destroyable view, and plays view
 * animations when the destroyables controller reports an interaction, destruction or respawn. Init
 * must run before those events arrive: it fills the lookup from every view in the scene and
 * subscribes the handlers. Deinit only empties the lookup.
 */
using System;
using System.Collections.Generic;
using MIVEREX.Game;
using UnityEngine;

namespace MIVEREX.Destroyables
{
	public class DestroyablesViewController
	{
		private static Dictionary<Transform, DestroyableObjectView> activeDestroyableViews = new Dictionary<Transform, DestroyableObjectView>(128);

		public static void Init()
		{
			// In editor mode nothing is looked up or subscribed, so no view reacts to controller
			// events.
			if (GameContext.GameMode == GameMode.Editor)
				return;

			// Inactive views are included so that objects which start hidden are in the lookup and
			// can be re-enabled on respawn.
			DestroyableObjectView[] foundViews = UnityEngine.Object.FindObjectsByType<DestroyableObjectView>(FindObjectsInactive.Include,
				FindObjectsSortMode.None);

			activeDestroyableViews.Clear();
			foreach (DestroyableObjectView view in foundViews)
			{
				activeDestroyableViews.Add(view.transform, view);
			}
				
			DestroyablesController.OnInteractionPerformed.AddListener(OnInteraction);
			DestroyablesController.OnObjectDestroyed.AddListener(OnObjectDestruction);
			DestroyablesController.OnObjectRespawned.AddListener(OnObjectRespawned);
		}

		public static void Deinit()
		{
			activeDestroyableViews.Clear();
		}

		private static void OnInteraction(Transform transform, DestroyableState state)
		{
			activeDestroyableViews.TryGetValue(transform,out DestroyableObjectView view);
			view.PlayInteractionAnimation();
		}

		private static void OnObjectDestruction(Transform transform, DestroyableState s)
		{
			activeDestroyableViews.TryGetValue(transform,out DestroyableObjectView view);
			// Passes false to the destruction animation. OnObjectRespawned later reactivates the
			// object and resets the animation.
			view.PlayDestructionAnimation(false);
		}
		private static void OnObjectRespawned(Transform transform, DestroyableState s)
		{
			activeDestroyableViews.TryGetValue(transform, out DestroyableObjectView view);
			view.gameObject.SetActive(true);
			view.ResetAnimation();
		}
	}
}
