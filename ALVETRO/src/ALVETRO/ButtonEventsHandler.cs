/*
 * Forwards EventSystems pointer down, up, enter and exit events to four Event objects whose
 * listeners Init adds, and tracks whether the pointer is held. OnDestroy clears all four. OnEnable
 * fires the exit listeners so a re-enabled object starts in its non-hover state.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ALVETRO
{
    public class ButtonEventsHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        private Event onPointerDownCallback = new Event();
        private Event onPointerUpCallback = new Event();
        private Event onPointerEnterCallback = new Event();
        private Event onPointerExitCallback = new Event();

        public bool IsHolding { get; private set; }

        public void OnPointerDown(PointerEventData eventData)
        {
            onPointerDownCallback?.Invoke();
            // Set after the listeners run, so inside a down listener IsHolding still shows the
            // earlier state, and inside an up listener it is still true.
            IsHolding = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            onPointerUpCallback?.Invoke();
            IsHolding = false;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            onPointerEnterCallback?.Invoke();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            onPointerExitCallback?.Invoke();
        }

        public void Init(Action onPointerDownCallback = null, Action onPointerUpCallback = null, Action onPointerEnterCallback = null, Action onPointerExitCallback = null)
        {
            this.onPointerDownCallback.AddVoidListener(onPointerDownCallback);
            this.onPointerUpCallback.AddVoidListener(onPointerUpCallback);
            this.onPointerEnterCallback.AddVoidListener(onPointerEnterCallback);
            this.onPointerExitCallback.AddVoidListener(onPointerExitCallback);
        }

        public void OnDestroy()
        {
            onPointerDownCallback.Clear();
            onPointerUpCallback.Clear();
            onPointerEnterCallback.Clear();
            onPointerExitCallback.Clear();
        }

        private void OnEnable()
        {
            onPointerExitCallback?.Invoke();
        }
    }
}
