/*
 * Defines the data passed between the interaction system and its handlers: a bundle of delegates
 * for building a handler, the context a handler receives, the result it returns, and the timing
 * kinds. InteractionContext carries the target, the equipped item, the energy amount and callbacks
 * for counting, removing and adding items. InteractionResult reports success, costs, progress,
 * duration and whether the interaction should end.
 */
#region

using System;
using System.Collections.Generic;
using MIVEREX.Items;
using UnityEngine;

#endregion

namespace MIVEREX.Interactables
{
	/// <summary>
	/// These delegates mirror the members of IInteractionHandler. The start and perform delegates
	/// return a result, but the end delegate takes only the target Transform instead of the full
	/// context. The name, context, over-time and distance queries also take just the target.
	/// </summary>
	public struct InteractionHandlerInitData
	{
		public Func<InteractionContext, InteractionResult> interactionStartHandler;
		public Func<InteractionContext, InteractionResult> interactionPerformHandler;
		public Action<Transform>                           interactionEndHandler;
		public Func<Transform, string>                     getInteractionName;
		public Func<Transform, string>                     getInteractionContext;
		public Func<Transform, bool>                       isOverTimeInteraction;
		public Func<Transform, float>                      interactionDistanceHandler;
	}

	public struct InteractionContext
	{
		public Item                                                              equippedItem;
		public ItemSettings                                                      equippedItemSettings;
		public Transform                                                         target;
		public float                                                             energyAmount;
		public Action                                                            interactionCancellationCallback;
		public Func<ItemDefinition, int>                                         itemCountCheckerFunction;
		public Func<ItemDefinition, int, bool>                                   itemRemovalFunction;
		public Func<Item, int, int>                                              itemAdditionOrDropFunction;
		public Func<Item, int, int>                                              itemAdditionFunction;
		public Func<IReadOnlyList<IReadOnlyItem>>                                storageContentsGetterFunction;
	}

	public struct InteractionResult
	{
		public InteractableType  interactableType;
		public InteractionType   interactionType;
		public float             interactionRange;
		public bool              succeded;
		public AnimationClip     interactionAnimation;
		public ItemDefinition    requiredItem;
		public bool              shouldEnd;
		public string            interactionFailureMessage;
		public float             energyCost;
		public float             durabilityCost;
		public float             interactionProgress01;
		public float             interactionDuration;
	}

	/// <summary>
	/// Explicit numbers fix each kind. None is -1, which is outside the 0–2 range, so it can't
	/// clash with a real kind. The aliases below share values, so Instant, Take and Immediate all
	/// compare equal, and a switch can't use two of them as separate cases.
	/// </summary>
	public enum InteractionType
	{
		Immediate = 0,
		OverTime = 1,
		Delayed = 2,

		// Names the callers use: Instant performs at once, PreInteraction repeats with the tool's
		// wind-up, OneTimeInteraction waits interactionDuration and performs once. None is a result
		// that starts nothing.
		None = -1,
		Instant = Immediate,
		OnInteract = Immediate,
		Take = Immediate,
		PressButton = Immediate,
		Interact = Immediate,
		Regular = Immediate,
		PreInteraction = OverTime,
		PickupResources = OverTime,
		OneTimeInteraction = Delayed,
		SpecialAction = Delayed,
		OneTime = Delayed,
		Over = Delayed,
	}
}
