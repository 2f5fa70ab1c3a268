/*
 * Declares the kinds of destroyable objects and a serializable struct that pairs an item
 * definition with a count.
 */
using System;
using DG.Tweening;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace MIVEREX.Destroyables
{
	public enum DestroyableType
	{
		None,
		Tree,
		Rock,
		IronRock,
		Obsidian,
		SulfurRock,
		Rock_Perm,
		IronRock_Perm,
		Obsidian_Perm,
		SulfurRock_Perm,
		Reflection
	}

    [Serializable]
	public struct ItemDrop
	{
		public Items.ItemDefinition itemDef;
		public int count;
	}
}
