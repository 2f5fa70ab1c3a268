/*
 * Declares the serializable data and contracts shared by the interactables code: a named context,
 * init data that wraps it, result and type enums, and the interface a handler exposes with its
 * transform and the event names for activation, cancellation and blocking.
 */
using System;
using UnityEngine;

namespace MIVEREX.Interactables
{
    [Serializable]
    public class InteractionContext
    {
        [SerializeField] private new string name;
        [SerializeField] private string     context;


        public string Name    => name;
        public string Context => context;
    }

    /// <summary>
    /// Failed is listed first, so default(InteractionResult) is Failed; the controller returns that
    /// default when it cannot find a target.
    /// </summary>
    public enum InteractionResult
    {
        Failed,
        Success,
        Blocked
    }

    public enum InteractionType
    {
        InRange,
        Indicator
    }

    [Serializable]
    public class InteractionHandlerInitData
    {
        [SerializeField] private InteractionContext context;

        public InteractionContext Context => context;
    }

    public interface IInteractionHandler
    {
        public void Init(InteractionHandlerInitData data);
        public Transform Transform             { get; }
        public string    CancellationEventName { get; }
        public string    ActivationEventName   { get; }
        public string    BlockedEventName      { get; }
    }
}
