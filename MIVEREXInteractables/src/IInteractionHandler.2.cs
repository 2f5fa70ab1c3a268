/*
 * Declares the contract an interaction handler fulfils: start, repeated perform and end steps for
 * a target, plus its interaction distance.
 */
using UnityEngine;

namespace MIVEREX.Interactables
{
	public interface IInteractionHandler
	{
		InteractionResult StartInteractionWithObject(InteractionContext  interactionContext);
		InteractionResult PerformInteractionWithObject(InteractionContext  interactionContext);
		void              EndInteractionWithObject(InteractionContext       interactionContext);
		float             GetInteractionDistance(Transform targetObject);
	}
}
