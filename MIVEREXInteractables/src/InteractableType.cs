/*
 * Lists the kinds of interactable object as fixed integers from 0 to 15, plus alias names that
 * reuse those same values, so an alias and the name it points to compare equal and store as the
 * same number.
 */
#region

using MIVEREX.Items;
using UnityEngine;

#endregion

namespace MIVEREX.Interactables
{
	public enum InteractableType
	{
		Destroyable = 0,
		Forageable = 1,
		InteriorEntrance = 2,
		CookingSpot = 3,
		VantagePoint = 4,
		Lootable = 5,
		SleepingSpot = 6,
		Fishing = 7,
		Enemy = 8,
		DeliveryPoint = 9,
		QuestDeliveryPoint = 10,
		Conversation = 11,
		MapPost = 12,
		CraftingTable = 13,
		CraftingTiersUnlock = 14,
		JournalItem = 15,

		// Names the callers use for the values above.
		NPC = Conversation,
		TiersUnlock = CraftingTiersUnlock,
		CustomType4 = InteriorEntrance,
		SLEEPING = SleepingSpot,
		FishingSpot = Fishing,
	}
}
