using System.Collections.Generic;
using SelbeRio.Interface.VirtualRevista.Areas.Metadata;
using UnityEngine;

namespace SelbeRio.Interface.VirtualRevista.Areas
{
    /// <summary>Reads a spread's areas and places one clickable object over each.</summary>
    public class DefaultAreaManager : MonoBehaviour
    {
        public string metadataLocationInResources = "areas/";

        /// <summary>The areas of the spread that starts at the page, or null when it has none.</summary>
        public VirtualRevistAreas LoadPageMetadata(int page)
        {
            TextAsset asset = Resources.Load<TextAsset>(metadataLocationInResources + page);
            return asset == null ? null : JsonUtility.FromJson<VirtualRevistAreas>(asset.text);
        }

        public ClickablePageArea[] CreatePageAreas(VirtualRevistAreas data)
        {
            // The last spread's area objects are the children of this manager.
            foreach (Transform areaTransform in transform)
                Destroy(areaTransform.gameObject);

            List<ClickablePageArea> pageAreas = new List<ClickablePageArea>();
            foreach (VirtualRevistAreas.Area area in data.areas)
            {
                GameObject areaObject = new GameObject(area.metadata);
                areaObject.transform.SetParent(transform);
                // The collider is what the engine needs to send the object mouse messages.
                BoxCollider2D areaCollider = areaObject.AddComponent<BoxCollider2D>();
                areaCollider.offset = area.rect.center;
                areaCollider.size = area.rect.size;

                ClickablePageArea pageArea = areaObject.AddComponent<ClickablePageArea>();
                pageArea.metadata = area.metadata;
                pageAreas.Add(pageArea);
            }
            return pageAreas.ToArray();
        }
    }
}
