using UnityEngine;

namespace SelbeRio.Interface.VirtualRevista
{
    /// <summary>A button of the table of contents, which opens the page it names.</summary>
    public class ContentButton : MonoBehaviour
    {
        public int chapterPageIndex;
    }
}
