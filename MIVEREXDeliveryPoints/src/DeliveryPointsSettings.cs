/*
 * Serializable settings for the delivery-point view and pool, each exposed through a read-only
 * property.
 */
using System;
using MIVEREX.Sound;
using MIVEREX.Time;
using UnityEngine;
using ALVETRO;
using NaughtyAttributes;
using MIVEREX.Items;
using MIVEREX.Localization;
using UnityEngine.Rendering;

namespace MIVEREX.DeliveryPoints
{
	[Serializable]
	public class DeliveryPointsSettings
	{
		[Header("View")] 
		[SerializeField] private Color    deliveryPossibleColor;
		[SerializeField] private Color    deliveryImpossibleColor;
		/// <summary>
		/// When true, opening the popup pauses game time and closing it resumes game time.
		/// </summary>
		[SerializeField] private bool     pauseTimeOnOpenView = true;
		/// <summary>
		/// Seconds a hold must last, counted in unscaled time. Zero or less fires the hold callback
		/// as soon as the hold starts.
		/// </summary>
		[SerializeField] private float    buttonHoldTime;
		/// <summary>
		/// Font materials exposed for the completed and uncompleted counter text.
		/// </summary>
		[SerializeField] private Material completedCounterTextColorMaterial;
		[SerializeField] private Material uncompletedCounterTextColorMaterial;
		[SerializeField] private Vector3  interactionIndicatorOffset;
		
		/// <summary>
		/// Read through DeliveryPointsMaximumPoolSize, and defaults to 30.
		/// </summary>
		[SerializeField] private int   deliveryPointsMaximumPoolSize = 30;

		public bool   PauseTimeOnOpenView             => pauseTimeOnOpenView;
		public float  ButtonHoldTime                  => buttonHoldTime;
		public int    DeliveryPointsMaximumPoolSize   => deliveryPointsMaximumPoolSize;
		public Color  DeliveryPossibleColor           => deliveryPossibleColor;
		public Color  DeliveryImpossibleColor         => deliveryImpossibleColor;
		public Material CompletedCounterTextColorMaterial => completedCounterTextColorMaterial;
		public Material UncompletedCounterTextColorMaterial => uncompletedCounterTextColorMaterial;
		public Vector3 InteractionIndicatorOffset => interactionIndicatorOffset;
	}
}
