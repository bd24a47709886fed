/*
 * Connects the VirtualRevista page viewer to clickable page areas, documentary video buttons and a
 * buy box. Start hooks up the documentary buttons, caches viewer objects and subscribes to viewer
 * events. If a page was saved before leaving for a video, Start reopens that page. On each
 * PageChanged the loader rebuilds the page's areas through the area manager and shows a button for
 * each documentary resource found for the two visible pages. Hovering an area shows a preview
 * sprite, and clicking locks all areas and shows a detailed sprite until the detail view closes or
 * the buy box closes.
 */
using System.Collections.Generic;
using Assets.Scripts.Book;
using SelbeRio.Events;
using SelbeRio.Interface.UI;
using SelbeRio.Interface.Utils;
using SelbeRio.Interface.Video;
using SelbeRio.Interface.VirtualRevista.Areas;
using SelbeRio.Interface.VirtualRevista.Areas.Metadata;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelbeRio.Interface.VirtualRevista.Assets
{
    public class AreaLoader : MonoBehaviour
    {
        [Header("Dependencies")]
        [SerializeField] private VirtualRevista revista;
        [SerializeField] private DefaultAreaManager areaManager;
        [SerializeField] private GameObject gameCloseButton;
        private string _documentaryString = "";
        public BuyBox buyBox;
        public GameObject[] documentaryButtons;
        public float leftDocumentarButtonPosX;
        public float rightDocumentarButtonPosX;

        private SpriteRenderer previewRenderer;
        private SpriteRenderer detailedRenderer;
        private GameObject previewHolder;
        private GameObject detailedHolder;
        private GameObject pageNumberField;
        private ClickablePageArea[] pageAreas;
        [SerializeField]
        private List<string> documentaries;
        /// <summary>
        /// Book number used in the resource names c{bookIndex}p{page}, and copied to
        /// BookManager.BookIndex before a documentary plays.
        /// </summary>
        [SerializeField] private int bookIndex = 1;

        private Transform documentarButtonTransform;
        /// <summary>
        /// SubscribeToEvents runs before the saved page is loaded, so the PageChanged raised by
        /// LoadPage reaches OnPageChanged and builds the areas and buttons. LastSavedPage is reset
        /// to 0 so a later visit to this scene does not jump back to the same page.
        /// </summary>
        private void Start()
        {
            foreach (GameObject documentaryButton in documentaryButtons)
            {
                if(documentaryButton != null)
                {
                    // GetOrAddComponent reuses a MouseEventSystem already on the button instead of
                    // stacking a second one.
                    MouseEventSystem mvsPrev = documentaryButton.GetOrAddComponent<MouseEventSystem>();
                    mvsPrev.MouseEvent += DocumentarButtonClick;
                }

            }
            CacheReferences();
            SubscribeToEvents();

            if (BookManager.LastSavedPage != 0)
            {
                revista.LoadPage(BookManager.LastSavedPage);
                BookManager.LastSavedPage = 0;
            }
        }

        /// <summary>
        /// Removes every handler added in SubscribeToEvents, so the viewer and the buy box keep no
        /// delegates pointing at a destroyed loader.
        /// </summary>
        private void OnDestroy()
        {
            UnsubscribeFromEvents();
        }

        private void DocumentarButtonClick(GameObject target, MouseEventType type)
        {
            if (type == MouseEventType.DOWN)
            {
                // The button's index picks the left (0) or right (1) documentary. When only the
                // right page has one, the list holds an empty left entry before it.
                int documentarIndex = System.Array.IndexOf(documentaryButtons, target);

                // The page saved here is what Start restores through BookManager.LastSavedPage
                // when this scene loads again.
                BookManager.BookIndex = bookIndex;
                BookManager.LastSavedPage = revista.CurrentPageNumber;

                // The list is built again at click time. For example, on page 4 with book 1, if
                // only c1p5 exists the list is ["", "c1p5"], and the right button (index 1) plays
                // c1p5.mp4.
                string documentarUrl = GetPageDocumentaries(revista.CurrentPageNumber)[documentarIndex];
                Debug.Log("Loading documentary: "+documentarUrl);
                MovieConfig.Create(documentarUrl + ".mp4", SceneManager.GetActiveScene().name, SceneManager.GetActiveScene().name, false, true, true, false, false, MovieConfig.MovieType.Local, false);
                Navigation.Navigator.getInstance().LoadLevel("VideoPlayer");
            }
        }

        private void CacheReferences()
        {
            previewHolder = revista.previewFrame;
            previewRenderer = revista.previewImage;
            detailedHolder = revista.detailViewHolder;
            detailedRenderer = revista.detailView;
            // The field's parent object is what gets hidden and shown. If the field or its parent
            // is missing, this stays null, and every later use is null-conditional.
            pageNumberField = revista.pageNumberField?.transform.parent?.gameObject;
        }

        private void SubscribeToEvents()
        {
            revista.PageChanged += OnPageChanged;
            revista.DetailedViewEnabled += OnDetailedViewToggled;
            revista.DemoReached += DemoReached;
            buyBox.ElementClosed += OnBuyBoxClosed;
        }

        /// <summary>
        /// The buy box object is activated before Activate is called on its component.
        /// </summary>
        void DemoReached()
        {
            buyBox.gameObject.SetActive(true);
            buyBox.Activate();
        }
        private void UnsubscribeFromEvents()
        {
            revista.PageChanged -= OnPageChanged;
            revista.DetailedViewEnabled -= OnDetailedViewToggled;
            revista.DemoReached -= DemoReached;
            buyBox.ElementClosed -= OnBuyBoxClosed;
        }

        /// <summary>
        /// Re-enables capture both on the page areas and in the global mouse processor.
        /// </summary>
        private void OnBuyBoxClosed(InterfaceCanvasElement obj)
        {
            UnlockAreaEvents();
            MouseEventProccessor.Instance.captureEvents = true;
        }

        /// <summary>
        /// All buttons are hidden first, then each side is shown only when its entry exists and is
        /// non-empty. Given ["", "c1p5"], the left button stays hidden and the right is shown. The
        /// page is read through revista.CurrentPageNumber, which clamps it to an even number,
        /// rather than taken from pageIndex.
        /// </summary>
        private void OnPageChanged(int pageIndex)
        {
            LoadPageAreas();

            if(documentaryButtons != null)
            {
                foreach (GameObject button in documentaryButtons)
                    button.SetActive(false);
            }

            string[] pageDocumentaries = GetPageDocumentaries(revista.CurrentPageNumber);
            bool enableLeftButton = pageDocumentaries.Length > 0 && pageDocumentaries[0] != "";
            documentaryButtons[0].SetActive(enableLeftButton);

            bool enableRightButton = pageDocumentaries.Length > 1 && pageDocumentaries[1] != "";
            documentaryButtons[1].SetActive(enableRightButton);
        }
        /// <summary>
        /// Returns zero, one or two resource names, with position 0 for the left page and position
        /// 1 for the right. If only the left resource exists, the array has one entry. If only the
        /// right exists, an empty string fills position 0. Only the assets' names are used, never
        /// their text.
        /// </summary>
        private string[] GetPageDocumentaries(int pageNumber)
        {
            // Determina numele fișierelor bazate pe paginile curente
            string leftPage = $"c{bookIndex}p{pageNumber}";
            string rightPage = $"c{bookIndex}p{pageNumber + 1}";
            Debug.Log("leftPagePath: "+leftPage);
            // Încearcă să încarce TextAsset-urile
            TextAsset leftPageTextAsset = Resources.Load<TextAsset>(leftPage);
            TextAsset rightPageTextAsset = Resources.Load<TextAsset>(rightPage);

            // Creează o listă pentru stocarea numelor fișierelor încărcate
            List<string> loadedDocumentaries = new List<string>();

            // Verifică și adaugă numele fișierelor la listă
            if (leftPageTextAsset != null && rightPageTextAsset != null)
            {
                loadedDocumentaries.Add(leftPageTextAsset.name);
                loadedDocumentaries.Add(rightPageTextAsset.name);
                Debug.Log($"Loaded resources for pages: {leftPageTextAsset.name} and {rightPageTextAsset.name}");
            }
            else if (leftPageTextAsset != null)
            {
                loadedDocumentaries.Add(leftPageTextAsset.name);
                Debug.Log($"Found resource on page {pageNumber}: {leftPageTextAsset.name}");
            }
            else if (rightPageTextAsset != null)
            {
                loadedDocumentaries.Add("");
                loadedDocumentaries.Add(rightPageTextAsset.name);
                Debug.Log($"Found resource on page {pageNumber + 1}: {rightPageTextAsset.name}");
            }
            else
            {
                Debug.Log("Failed to load resources for both pages.");
            }

            // Returnează numele fișierelor ca un array
            return loadedDocumentaries.ToArray();
        }


        private string GetDocumentaryFileName(int bookIndex, int pageIndex)
        {
            return $"c{bookIndex}p{pageIndex}";
        }

        private bool ResourceExists(string resourceName)
        {
            // Verifică dacă resursa există
            return Resources.Load(resourceName) != null;
        }

        /// <summary>
        /// If metadata is missing, the method returns before ClearExistingAreas, so pageAreas still
        /// holds the previous page's areas.
        /// </summary>
        private void LoadPageAreas()
        {
            VirtualRevistAreas metadata = areaManager.LoadPageMetadata(revista.CurrentPageNumber);
            if (metadata == null)
            {
                Debug.LogWarning($"No metadata found for page {revista.CurrentPageNumber}");
                return;
            }
            CreatePageAreas(metadata);
        }

        /// <summary>
        /// The old areas are unhooked before the new set replaces them, so area objects from a
        /// previous page no longer call these handlers.
        /// </summary>
        private void CreatePageAreas(VirtualRevistAreas data)
        {
            ClearExistingAreas();
            pageAreas = areaManager.CreatePageAreas(data);

            foreach (var area in pageAreas)
            {
                area.OnAreaClick += HandleAreaClick;
                area.OnAreaOver += HandleAreaHover;
                area.OnAreaExit += HandleAreaExit;
            }
        }

        /// <summary>
        /// Only detaches the handlers. Setting pageAreas to null makes UnlockAreaEvents and
        /// HandleAreaClick do nothing until new areas are created.
        /// </summary>
        private void ClearExistingAreas()
        {
            if (pageAreas == null) return;
            
            foreach (var area in pageAreas)
            {
                area.OnAreaClick -= HandleAreaClick;
                area.OnAreaOver -= HandleAreaHover;
                area.OnAreaExit -= HandleAreaExit;
            }
            pageAreas = null;
        }
        
        /// <summary>
        /// The close button is hidden while the detail view is open. When the view closes, the page
        /// number comes back and the areas capture input again. Locking the areas happens in
        /// HandleAreaClick, not here.
        /// </summary>
        private void OnDetailedViewToggled(bool isActive)
        {
            gameCloseButton?.SetActive(!isActive);
            if (!isActive)
            {
                pageNumberField?.SetActive(true);
                UnlockAreaEvents();
            }
        }

        private void UnlockAreaEvents()
        {
            if (pageAreas == null) return;
            foreach (var area in pageAreas) area.CaptureEvents = true;
        }

        private void HandleAreaExit() => previewHolder?.SetActive(false);

        /// <summary>
        /// While the detailed view is open, a hover only closes it and shows no preview.
        /// </summary>
        private void HandleAreaHover(string metadata)
        {
            if (detailedHolder.activeSelf)
            {
                detailedHolder.SetActive(false);
                return;
            }

            previewHolder.SetActive(true);
            previewRenderer.sprite = GetSprite(metadata);
        }

        /// <summary>
        /// Turning off capture and overlays on every area stops further hovers and clicks. Capture
        /// comes back through UnlockAreaEvents, which runs on detail close or buy box close.
        /// </summary>
        private void HandleAreaClick(string metadata)
        {
            if (pageAreas == null) return;

            foreach (var area in pageAreas)
            {
                area.CaptureEvents = false;
                area.ShowOverlay(false);
            }

            pageNumberField?.SetActive(false);
            previewHolder?.SetActive(false);
            detailedHolder.SetActive(true);
            gameCloseButton?.SetActive(false);
            detailedRenderer.sprite = GetSprite(metadata);
        }

        /// <summary>
        /// With an atlas, the sprite is looked up by the metadata name. Otherwise the Resources
        /// path is the lowercased scene name, a slash, then the metadata; for example scene "Book1"
        /// with "p4_a" gives "book1/p4_a". The result is null when nothing matches.
        /// </summary>
        private Sprite GetSprite(string metadata)
        {
            if(revista.useAtlas)
                return revista.spriteAtlas?.GetSprite(metadata);
            return Resources.Load<Sprite>(Navigation.Navigator.getInstance().currentScene.ToLower()+"/"+metadata);
        }
    }
}
