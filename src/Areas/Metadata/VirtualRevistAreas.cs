using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelbeRio.Interface.VirtualRevista.Areas.Metadata
{
    /// <summary>The clickable areas of one spread, as its JSON text asset holds them.</summary>
    [Serializable]
    public class VirtualRevistAreas
    {
        public List<Area> areas = new List<Area>();

        [Serializable]
        public class Area
        {
            /// <summary>The name of the sprite that the area shows.</summary>
            public string metadata;
            public Rect rect;
        }
    }
}
