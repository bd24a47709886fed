using SelbeRio.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SelbeRio.Interface.UI
{
    /// <summary>
    /// A panel over the interface. While it is shown, mouse events are not captured; its close
    /// button hides it and raises ElementClosed.
    /// </summary>
    public class InterfaceCanvasElement : MonoBehaviour
    {
        public Button closeButton;
        public event UnityAction<InterfaceCanvasElement> ElementClosed;

        private void Start()
        {
            closeButton.onClick.AddListener(Close);
        }

        public void Activate()
        {
            gameObject.SetActive(true);
            MouseEventProccessor.Instance.captureEvents = false;
        }

        public void Close()
        {
            gameObject.SetActive(false);
            ElementClosed?.Invoke(this);
        }
    }
}
