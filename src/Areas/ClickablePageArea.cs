/*
 * One clickable area of a spread, listening to the MouseEventSystem on its own object. Enter shows
 * its overlay and raises OnAreaOver with its metadata, exit hides the overlay and raises
 * OnAreaExit, and a press raises OnAreaClick.
 */
using SelbeRio.Events;
using SelbeRio.Interface.Utils;
using UnityEngine;
using UnityEngine.Events;

namespace SelbeRio.Interface.VirtualRevista.Areas
{
    /// <summary>
    /// One area of a spread. Pointing at it shows its overlay and raises OnAreaOver, leaving it
    /// raises OnAreaExit, and clicking it raises OnAreaClick, while CaptureEvents is on.
    /// </summary>
    public class ClickablePageArea : MonoBehaviour
    {
        public string metadata;
        public bool CaptureEvents { get; set; } = true;

        public event UnityAction<string> OnAreaOver;
        public event UnityAction OnAreaExit;
        public event UnityAction<string> OnAreaClick;

        private GameObject overlay;

        private void Awake()
        {
            overlay = new GameObject("Overlay");
            overlay.transform.SetParent(transform);
            overlay.SetActive(false);
            // GetOrAddComponent reuses a MouseEventSystem already on the object instead of adding
            // a second one.
            gameObject.GetOrAddComponent<MouseEventSystem>().MouseEvent += HandleMouseEvent;
        }

        public void ShowOverlay(bool show) => overlay.SetActive(show);

        /// <summary>
        /// metadata is read when an event fires, so it may be set after AddComponent, by which time
        /// Awake has already run.
        /// </summary>
        private void HandleMouseEvent(GameObject target, MouseEventType type)
        {
            // While locked, every event is dropped, exit included, so an overlay shown before the
            // lock stays shown.
            if (!CaptureEvents)
                return;

            if (type == MouseEventType.ENTER)
            {
                ShowOverlay(true);
                OnAreaOver?.Invoke(metadata);
            }
            else if (type == MouseEventType.EXIT)
            {
                ShowOverlay(false);
                OnAreaExit?.Invoke();
            }
            else
            {
                OnAreaClick?.Invoke(metadata);
            }
        }
    }
}
