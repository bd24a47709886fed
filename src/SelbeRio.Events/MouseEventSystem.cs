/*
 * Turns the engine's mouse messages on one object into MouseEvent calls, filtered by the shared
 * MouseEventProccessor settings.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SelbeRio.Events
{
    public enum MouseEventType
    {
        ENTER,
        EXIT,
        DOWN
    }

    /// <summary>
    /// Raises MouseEvent for the engine's mouse messages on its object, while
    /// MouseEventProccessor lets them through.
    /// </summary>
    public class MouseEventSystem : MonoBehaviour
    {
        public event UnityAction<GameObject, MouseEventType> MouseEvent;

        private void OnMouseEnter() => Raise(MouseEventType.ENTER);
        private void OnMouseExit() => Raise(MouseEventType.EXIT);
        private void OnMouseDown() => Raise(MouseEventType.DOWN);

        private void Raise(MouseEventType type)
        {
            MouseEventProccessor processor = MouseEventProccessor.Instance;
            // With captureEvents off, everything is dropped; with captureMouseMouveEvents off,
            // ENTER and EXIT are dropped but DOWN still passes.
            if (!processor.captureEvents || (type != MouseEventType.DOWN && !processor.captureMouseMouveEvents))
                return;
            MouseEvent?.Invoke(gameObject, type);
        }
    }
}
