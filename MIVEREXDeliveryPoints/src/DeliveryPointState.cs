/*
 * Holds the runtime data of one pooled delivery point: its required item stacks, a parallel list
 * of delivered counts, display texts and its place in a chain of indices. Init fills every field
 * and hooks the completion event. Reset clears the requirements, the counts and the event
 * listeners. Counts rise through DeliverItem or SetDeliveredItemCount, and IsCompleted compares
 * them with the requirements.
 */
using System;
using System.Collections.Generic;
using ALVETRO;
using ALVETRO.Pooling;
using MIVEREX.Items;
using UnityEngine;

namespace MIVEREX.DeliveryPoints
{
	public class DeliveryPointState : IPoolElement
	{
		/// <summary>
		/// Parallel to requiredItems: entry i is how many of requirement i have been delivered.
		/// Init rebuilds it with one zero per requirement.
		/// </summary>
		private readonly List<int>                         deliveredItemCounts = new(4);
		private IReadOnlyList<ItemStack>                   requiredItems;
		private float                                      interactionDistance;
		private string                                     interactionName;
		private string                                     title;
		private string                                     deliveryPointID;
		private string                                     activeText;
		private string                                     completeButtonText;
		private Sprite                                     previewImage;
		/// <summary>
		/// Raising this event works out the next index in the chain and passes it to the callback
		/// given to Init.
		/// </summary>
		private ALVETRO.Event                                 onCompleted = new(false);
		private int                                        currentIndex;
		/// <summary>
		/// Highest index in the chain. Completing the point at this index marks it for removal.
		/// </summary>
		private int                                        maxIndex;
		private bool                                       shouldBeRemoved;
		private bool                                       needsFixing;
		private bool                                       isFixed;
		
		public  bool                                       IsActive;
		private string                                     inactiveText;

		public float      InteractionDistance => interactionDistance;
		public string     InteractionName     => interactionName;
		public ALVETRO.Event OnCompleted        => onCompleted;
		public string     DeliveryPointID     => deliveryPointID;
		public bool       NeedsFixing         => needsFixing;

		/// <summary>
		/// True when every requirement has at least its count delivered. A point with no
		/// requirements counts as complete.
		/// </summary>
		public bool IsCompleted {
			get {
				for (int i = 0; i < requiredItems.Count; i++)
				{
					if (deliveredItemCounts[i] < requiredItems[i].count)
					{
						return false;
					}
				}

				return true;
			}
		}

		public IReadOnlyList<ItemStack> RequiredItems => requiredItems;
		public IReadOnlyList<int>       DeliveredItemCounts => deliveredItemCounts;
		public string Title       => title;
		public string InactiveText => inactiveText;

		public bool ShouldBeRemoved => shouldBeRemoved;
		public bool IsFixed        => isFixed;
		public int  CurrentIndex   => currentIndex;
		public string ActiveText => activeText;
		public string CompleteButtonText => completeButtonText;
		public Sprite PreviewImage => previewImage;

		public void Init(IReadOnlyList<ItemStack> requiredItems, float interactionDistance, string interactionName, string title,
		                 string activeText, string completeButtonText, string deliveryPointID, string inactiveText, Sprite previewImage,
		                 int currentIndex, int maxIndex, Action<int> onDeliveryPointCompleted, bool isInitiallyActive, bool needsFixing,
		                 bool isFixed)
		{
			this.activeText = activeText;
			this.completeButtonText = completeButtonText;
			this.interactionDistance = interactionDistance;
			this.interactionName     = interactionName;
			this.requiredItems       = requiredItems;
			this.title               = title;
			this.deliveryPointID     = deliveryPointID;
			this.previewImage        = previewImage;
			this.inactiveText        = inactiveText;
			this.currentIndex        = currentIndex;
			this.maxIndex            = maxIndex;
			this.needsFixing         = needsFixing;
			this.isFixed             = isFixed;
			

			// Each Init adds one listener, and Reset removes them.
			onCompleted.AddVoidListener(() =>
			{
				// At the last index the point is flagged for removal and the callback receives the
				// current index. For example, currentIndex 2 with maxIndex 2 passes 2, while
				// maxIndex 3 passes 3.
				shouldBeRemoved = !TryGetNextIndex(out int nextIndex);
				onDeliveryPointCompleted(nextIndex);
			});

			IsActive = isInitiallyActive;
			
			deliveredItemCounts.Clear();
			for (int i = 0; i < requiredItems.Count; i++)
			{
				deliveredItemCounts.Add(0);
			}
		}
		
		public void SetDeliveredItemCount(int index, int amount)
		{
			// Out-of-range indices are ignored.
			if (index < 0 || index >= deliveredItemCounts.Count) return;
			deliveredItemCounts[index] = amount;
		}

		private bool TryGetNextIndex(out int nextID)
		{
			var nextIndex = currentIndex + 1;
			if (nextIndex > maxIndex)
			{
				nextID = currentIndex;
				return false;
			}

			nextID = nextIndex;
			return true;
		}

		public void Reset()
		{
			requiredItems = null;
			deliveredItemCounts.Clear();
			onCompleted.Clear();
		}

		public void DeliverItem(ItemDefinition itemDef, int count)
		{
			// Matching requirements are filled in order, each up to its count; anything left over
			// goes to the last matching one.
			int last = -1;
			// Worked example: requirements are wood 3, stone 2 and wood 2, with delivered counts
			// 1, 0 and 0. Delivering 6 wood adds 2 to the first and 2 to the third, and the
			// remaining 2 also go to the third, giving 3, 0 and 4. An item that no requirement
			// asks for changes nothing.
			for (int i = 0; i < requiredItems.Count && count > 0; i++)
			{
				if (requiredItems[i].item == itemDef)
				{
					// The Max with zero keeps an already over-filled entry from taking a negative
					// amount.
					int added = Mathf.Min(count, Mathf.Max(requiredItems[i].count - deliveredItemCounts[i], 0));
					deliveredItemCounts[i] += added;
					count -= added;
					last = i;
				}
			}

			if (last >= 0)
			{
				deliveredItemCounts[last] += count;
			}
		}
	}
}
