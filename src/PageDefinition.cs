using System;
using UnityEngine;

namespace SelbeRio.Interface.VirtualRevista
{
    /// <summary>One spread of the magazine: its page numbers, its sprite and its detail sprites.</summary>
    [Serializable]
    public class PageDefinition
    {
        public int[] pageNumbers;
        public Sprite page;
        public Sprite[] detailSprites;
        public bool isActiveInCache;

        /// <summary>The spread's sprite name: its page numbers joined, such as 4-5.</summary>
        public override string ToString() => string.Join("-", pageNumbers);
    }

    public enum ImageType
    {
        Single,
        Double
    }
}
