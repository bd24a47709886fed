/*
 * Shows a book as double-page sprites, one PageDefinition per spread, and lets the user move
 * through it with next/previous buttons, chapter buttons, a contents list and a page-number input.
 * Every navigation path ends in LoadPage, which finds the spread that holds the page, caches
 * sprites for that spread and its neighbours, shows it and raises PageChanged. The input field's
 * text is shared state: paging and CurrentPageNumber both read it back and normalise it. Colliders
 * over the spread map by index to detail sprites, which drive a hover preview and a click-to-open
 * detail view that freezes navigation until it is closed. When the game is not owned, spreads past
 * the demo limit are dropped and paging past the end raises DemoReached.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.Events;
using UnityEngine.UI;
using SelbeRio.Interface.Utils;
using SelbeRio.Interface.DRM.Api;
using System;
using SelbeRio.Events;

namespace SelbeRio.Interface.VirtualRevista
{

   

    public class VirtualRevista : MonoBehaviour
    {
        public bool autoLoad = true;
        [Header("General")]
        public bool useAtlas = false;
        public ImageType imageType;
        public UnityEngine.U2D.SpriteAtlas spriteAtlas;

        [Header("Pages")]
        public int neighboringPagesToCache = 2;
        public List<PageDefinition> pages = new List<PageDefinition>();
        
        public GameObject[] pageColliders;
        public SpriteRenderer doublePageRenderer;

        public SpriteRenderer previewImage;

        [Header("Navigation")]
        public InputField pageNumberField;
        public GameObject[] nextBtn;
        public GameObject[] prevBtn;
        public GameObject[] nextChapterBtns;
        public GameObject[] prevChapterBtns;
        public GameObject previewFrame;
        public bool canNavigate = true;

        public int[] chapterPageNumbers;
        
        [Header("Content")]
        public GameObject content;
        public ContentButton[] contentButtons;
        public Button contentCloseButton;
        public GameObject contentOpenButton;
        public bool hasContent = true;

        [Header("Detail View")]
        public GameObject detailViewHolder;
        public SpriteRenderer detailView;
        public GameObject detailViewBackButton;

        /// <summary>
        /// pages must be non-empty. maxPageNumber is computed only after demo pruning, so it
        /// reflects the demo limit. Initialized is raised last, once everything is wired.
        /// </summary>
        private void Start()
        {
            if (previewFrame != null)
                previewFrame.SetActive(false);

            // The first page of the first spread becomes the lower bound for every clamp.
            minPageNumber = pages[0].pageNumbers[0];

            foreach (GameObject pColl in pageColliders)
            {
                MouseEventSystem mvs = pColl.GetOrAddComponent<MouseEventSystem>();
                mvs.MouseEvent += HandleMouseEvent;
            }

            if (hasContent)
            {
                foreach (ContentButton cb in contentButtons)
                {
                    // A foreach variable is fresh on each iteration, so each lambda loads its own
                    // button's chapter page.
                    cb.GetComponent<Button>().onClick.AddListener(() => LoadPage(cb.chapterPageIndex));
                }
                MouseEventSystem mvs = contentOpenButton.AddComponent<MouseEventSystem>();
                mvs.MouseEvent += OpenContent;

                // The preview becomes usable again half a second after the contents list closes.
                contentCloseButton.onClick.AddListener(() => StartCoroutine(CloseContent(.5f)));
            }


            pageNumberField.onEndEdit.AddListener(InputFieldEndEdit);
            pageNumberField.text = minPageNumber.ToString();

            MouseEventProccessor.Instance.captureMouseMouveEvents = true;

            if (autoLoad)
                LoadPage(pages[0].pageNumbers[0]);

            // nextBtn[i] and prevBtn[i] are paired by index, so prevBtn needs at least as many
            // entries. If the next button has a UI Button, both buttons use onClick; otherwise
            // both react to mouse-down events.
            for (int i = 0; i < nextBtn.Length; i++)
            {
                if (nextBtn[i].GetComponent<Button>() != null)
                {
                    nextBtn[i].GetComponent<Button>().onClick.AddListener(GoNext);
                    prevBtn[i].GetComponent<Button>().onClick.AddListener(GoPrev);
                }
                else
                {
                    MouseEventSystem mvsPrev = prevBtn[i].GetOrAddComponent<MouseEventSystem>();
                    mvsPrev.MouseEvent += DoPrevClick;

                    MouseEventSystem mvsNext = nextBtn[i].GetOrAddComponent<MouseEventSystem>();
                    mvsNext.MouseEvent += DoNextClick;
                }
            }

            if (!MainInterface.ownsGame)
            {
                List<PageDefinition> pagesToRemove = new List<PageDefinition>();
                foreach (PageDefinition pageDef in pages)
                {
                    // A spread whose first page lies past the demo's last page is removed.
                    // Matching entries are collected first, because removing them while
                    // enumerating pages would throw.
                    if (pageDef.pageNumbers[0] > maxPageToDisplayInDemo)
                    {
                        pagesToRemove.Add(pageDef);
                    }
                }

                foreach (PageDefinition r in pagesToRemove)
                {
                    pages.Remove(r);
                }
            }
            
            MouseEventSystem mvsicb = detailViewBackButton.GetOrAddComponent<MouseEventSystem>();
            mvsicb.MouseEvent += DoCloseDetails;

            // The last page of the last spread minus one. For example, a final spread {20, 21}
            // gives 20, the left page of that spread.
            maxPageNumber = pages[pages.Count - 1].pageNumbers[pages[pages.Count - 1].pageNumbers.Length - 1] - 1;
            SetupChapterNavigation();

            // The event is invoked before the flag is set. A subscriber added afterwards sees
            // isInitialized and is called at once by the add accessor.
            _Initialized?.Invoke();
            isInitialized = true;
        }

        /// <summary>
        /// Preview is blocked while the contents list is open. CloseContent re-shows the open
        /// button.
        /// </summary>
        private void OpenContent(GameObject target, MouseEventType type)
        {
            if (type == MouseEventType.DOWN)
            {
                content.SetActive(true);
                ContentHandler?.Invoke(true);
                blockPreview = true;
            }
        }

        /// <summary>
        /// The list hides at once, but the backing field is cleared only after the delay, which
        /// keeps hovers during the closing moment from opening a preview.
        /// </summary>
        private IEnumerator CloseContent(float delay = 0)
        {
            content.SetActive(false);
            contentOpenButton.SetActive(true);
            ContentHandler?.Invoke(false);
            yield return new WaitForSeconds(delay);
            blockPreview = false;
        }

        /// <summary>
        /// The local canNavigate here is separate from the field of the same name. Null arrays
        /// leave chapter buttons unwired and visible. An empty chapter list, no next buttons, or
        /// fewer previous buttons than next buttons hides all chapter buttons.
        /// </summary>
        void SetupChapterNavigation()
        {
            bool canNavigate = true;
            if (chapterPageNumbers == null || nextChapterBtns == null || prevChapterBtns == null)
                return;

            if (chapterPageNumbers.Length == 0 || nextChapterBtns.Length == 0 || prevChapterBtns.Length < nextChapterBtns.Length)
            {
                canNavigate = false;
            }

            if(canNavigate)
            {
                for (int i = 0; i < nextChapterBtns.Length; i++)
                {
                    if (nextChapterBtns[i].GetComponent<Button>() != null)
                    {
                        nextChapterBtns[i].GetComponent<Button>().onClick.AddListener(() => GoChapter(1));
                        prevChapterBtns[i].GetComponent<Button>().onClick.AddListener(() => GoChapter(-1));
                    }
                    else
                    {
                        MouseEventSystem mvsNext = nextChapterBtns[i].GetOrAddComponent<MouseEventSystem>();
                        mvsNext.MouseEvent += DoNextChapterClick;

                        MouseEventSystem mvsPrev = prevChapterBtns[i].GetOrAddComponent<MouseEventSystem>();
                        mvsPrev.MouseEvent += DoPrevChapterClick;
                    }
                }
            }
            else
            {
                List<GameObject> objs = new List<GameObject>();
                objs.AddRange(nextChapterBtns);
                objs.AddRange(prevChapterBtns);
                foreach (GameObject obj in objs)
                {
                    obj.SetActive(false);
                }
            }
        }

        /// <summary>
        /// The field canNavigate is false while the detail view is open, which ignores chapter
        /// clicks.
        /// </summary>
        private void DoPrevChapterClick(GameObject target, MouseEventType type)
        {
            if (type == MouseEventType.DOWN && canNavigate)
                GoChapter(-1);
        }
        private void DoNextChapterClick(GameObject target, MouseEventType type)
        {
            if (type == MouseEventType.DOWN && canNavigate)
                GoChapter(1);
        }

        private void GoChapter(int direction)
        {
            if (direction != -1 && direction != 1)
                throw new Exception("Valid values for direction are -1 and 1!");

            // The target starts at the extreme for the direction, so the first match always wins.
            int targetPage = (direction == 1) ? int.MaxValue : int.MinValue;
            bool found = false;
            for (int i = 0; i < chapterPageNumbers.Length; i++)
            {
                if (direction == 1)
                {
                    // A chapter page above the current one and below the last target is the new target
                    if (chapterPageNumbers[i] > CurrentPageNumber && chapterPageNumbers[i] < targetPage)
                    {
                        targetPage = chapterPageNumbers[i];
                        found = true;
                    }
                }
                else if (chapterPageNumbers[i] < CurrentPageNumber && chapterPageNumbers[i] > targetPage)
                {
                    // A chapter page below the current one and above the last target is the new target
                    targetPage = chapterPageNumbers[i];
                    found = true;
                }
            }

            // With chapters {2, 10, 30} and current page 12, direction 1 loads 30 and direction -1
            // loads 10. When no chapter lies in that direction, nothing changes.
            if (found)
                LoadPage(targetPage);

        }

        /// <summary>
        /// Waiting for the end of the frame keeps mouse events from the same frame blocked.
        /// </summary>
        IEnumerator EnablePreview()
        {
            yield return new WaitForEndOfFrame();
            blockPreview = false;

        }

        private void DoNextClick(GameObject target, MouseEventType type)
        {
            if (type == MouseEventType.DOWN)
                GoNext();
        }

        private void DoPrevClick(GameObject target, MouseEventType type)
        {
            if (type == MouseEventType.DOWN)
                GoPrev();
        }

        /// <summary>
        /// Raising DetailedViewEnabled(false) lets listeners restore their own UI. Mouse-move
        /// capture and navigation, turned off when the view opened, are turned back on here.
        /// </summary>
        public void DoCloseDetails(GameObject target, MouseEventType type)
        {
            if (type == MouseEventType.DOWN)
            {
                detailViewHolder.SetActive(false);
                DetailedViewEnabled?.Invoke(false);
                SelbeRio.Events.MouseEventProccessor.Instance.captureMouseMouveEvents = true;
                canNavigate = true;
            }
        }

        private void GoPrev()
        {
            if (!canNavigate)
                return;
            try
            {
                // Paging goes through the text field, so a change to the input's clamp or parity
                // rules also changes button paging. A failure is caught and logged.
                int pageNr = int.Parse(pageNumberField.text);
                pageNr -= 2;
                pageNumberField.text = pageNr.ToString();
                InputFieldEndEdit(pageNumberField.text);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// DemoReached fires when the next page would pass maxPageNumber without game ownership,
        /// but paging still goes on and is clamped. At page 20 with a maximum of 20, the target 22
        /// raises DemoReached and then reloads 20.
        /// </summary>
        private void GoNext()
        {
            if (!canNavigate)
                return;
            try
            {
                int pageNr = int.Parse(pageNumberField.text);
                pageNr += 2;
                if (pageNr > maxPageNumber && DemoReached != null && !MainInterface.ownsGame)
                {
                    DemoReached.Invoke();
                }
                pageNumberField.text = pageNr.ToString();
                InputFieldEndEdit(pageNumberField.text);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        

        /// <summary>
        /// Invalid, empty or negative input becomes 0. Odd numbers drop to the even page below, and
        /// the result is clamped into [minPageNumber, maxPageNumber]. For example, "7" gives 6,
        /// "abc" gives minPageNumber, and "25" with a maximum of 20 gives 20.
        /// </summary>
        private void InputFieldEndEdit(string value)
        {
            bool pIsSet = int.TryParse(value, out int p);
            if (string.IsNullOrEmpty(value) || p < 0 || !pIsSet)
                p = 0;

            p = (p % 2 == 0) ? p : p - 1;
            p = (p < minPageNumber) ? minPageNumber : p; 
            p = (p > maxPageNumber) ? maxPageNumber : p;

            pageNumberField.text = p.ToString();
            LoadPage(p);
        }

        void ShowCurrentDef()
        {
            doublePageRenderer.sprite = pages[currentDefinitionIndex].page;
        }

        /// <summary>
        /// The cache window is the current spread plus up to neighboringPagesToCache spreads on
        /// each side. With current index 3 and 2 neighbours, it holds 3, 2, 4, 1 and 5 when that
        /// many spreads exist. Because the lower test is &gt; 0, index 0 enters only as the current
        /// spread. Spreads outside the window lose their page sprite, and every spread except the
        /// current one loses its detail sprites.
        /// </summary>
        void DoCache()
        {
            List<int> pInCache = new List<int>();
            
            pInCache.Add(currentDefinitionIndex);
            
            for (int i = 1; i <= neighboringPagesToCache; i++)
            {
                if (currentDefinitionIndex - i > 0)
                    pInCache.Add(currentDefinitionIndex - i);
                if (currentDefinitionIndex + i < pages.Count)
                    pInCache.Add(currentDefinitionIndex + i);
            }

            foreach (PageDefinition def in pages)
            {
                def.isActiveInCache = false;
            }

            foreach (int ind in pInCache)
            {
                PageDefinition def = pages[ind];
                def.isActiveInCache = true;

                if (def.page == null)
                    def.page = LoadSprite(doubleLocationInResources, def.ToString());
            }
            LoadDetais(pages[currentDefinitionIndex]);

            for (int i = 0; i < pages.Count; i++)
            {
                PageDefinition def = pages[i];

                if (!def.isActiveInCache)
                {
                    Sprite s = def.page;
                    def.page = null;
                    UnloadSprite(s);
                }

                if (def != pages[currentDefinitionIndex])
                {
                    Sprite[] sps = def.detailSprites;
                    def.detailSprites = null;

                    if (sps != null)
                    {
                        foreach (Sprite sp in sps)
                        {
                            if (sp != null)
                            {
                                UnloadSprite(sp);
                            }
                        }
                    }
                }
            }
        }

        private Sprite LoadSprite(string basePath, string name)
        {
            if (useAtlas)
                return spriteAtlas.GetSprite(name);

            return Resources.Load<Sprite>(basePath + name);
        }

        /// <summary>
        /// Sprites taken from an atlas are clones, so they are destroyed. Sprites loaded from
        /// Resources are unloaded instead.
        /// </summary>
        private void UnloadSprite(Sprite sprite)
        {
            if (useAtlas)
            {
                Destroy(sprite);
                return;
            }

            Resources.UnloadAsset(sprite);
        }

        /// <summary>
        /// Loads two detail sprites per page, named "&lt;page&gt;_1" and "&lt;page&gt;_2". Spread
        /// {4, 5} gives 4_1, 4_2, 5_1 and 5_2 at indices 0 to 3, matching the collider indices used
        /// in HandleMouseEvent. A missing sprite stays as a null entry, which the preview and click
        /// paths skip.
        /// </summary>
        private void LoadDetais(PageDefinition pageDefinition)
        {
            List<Sprite> sprites = new List<Sprite>();

            for (int i = 0; i < pageDefinition.pageNumbers.Length; i++)
            {
                for (int j = 1; j <= 2; j++)
                {
                    sprites.Add(LoadSprite(detailLocationInResources, pageDefinition.pageNumbers[i].ToString() + "_" + j.ToString()));
                }
            }
            pageDefinition.detailSprites = sprites.ToArray();
        }

        /// <summary>
        /// InputFieldEndEdit loads the clamped page first. LoadPage then runs with the raw number
        /// and loads again only if that number belongs to some spread.
        /// </summary>
        public void LoadContentPage(int pageNr)
        {
            if (pageNr > maxPageNumber && DemoReached != null && !MainInterface.ownsGame)
            {
                DemoReached.Invoke();
            }

            pageNumberField.text = pageNr.ToString();
            InputFieldEndEdit(pageNumberField.text);
            
            LoadPage(pageNr);
        }

        /// <summary>
        /// The first spread whose pageNumbers contain the page is used, so an odd page such as 5 in
        /// spread {4, 5} also loads. If no spread matches, the method returns false and changes
        /// nothing except closing the contents list. The field text is set before PageChanged, so
        /// handlers that read CurrentPageNumber see the new page.
        /// </summary>
        public bool LoadPage(int pageNr)
        {
            Debug.Log("Loading:"+pageNr);
            int index = -1;

            if (hasContent)
                StartCoroutine(CloseContent());

            for (int i = 0; i < pages.Count; i++)
            {
                if (Array.IndexOf(pages[i].pageNumbers, pageNr) != -1)
                {
                    index = i;
                    break;
                }
            }
            
            if (index != -1)
            {
                pageNumberField.text = pageNr.ToString();
                currentDefinitionIndex = index;

                DoCache();
                ShowCurrentDef();

                PageChanged?.Invoke(pageNr);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The frame is hidden first and then shown for each hovered collider that has a detail
        /// sprite. When several flags are set, the highest index wins.
        /// </summary>
        private void UpdatePreview()
        {
            if (previewFrame != null)
            {
                previewFrame.SetActive(false);
                for (int i = 0; i < isOver.Length; ++i) {
                    if (pages[currentDefinitionIndex].detailSprites != null && isOver[i] && pages[currentDefinitionIndex].detailSprites[i] != null)
                    {
                        previewFrame.SetActive(true);
                        previewImage.sprite = pages[currentDefinitionIndex].detailSprites[i];
                    }
                }
                
            }
            
        }
        /// <summary>
        /// One flag per page collider, so collider indices must stay below 4.
        /// </summary>
        readonly bool[] isOver = new bool[4];

        /// <summary>
        /// While BlockPreview is true, every event is ignored, clicks included. A click opens the
        /// detail view only when it is closed and the clicked collider has a sprite. It also stops
        /// mouse-move capture and navigation until DoCloseDetails.
        /// </summary>
        private void HandleMouseEvent(GameObject target, MouseEventType type)
        {
            if (BlockPreview)
                return;
            
            if (type == MouseEventType.ENTER)
                {
                var eventId = Array.IndexOf(pageColliders, target);
                isOver[eventId] = true;
                UpdatePreview();
            }
            if (type == MouseEventType.EXIT) {
                var eventId = Array.IndexOf(pageColliders, target);
                isOver[eventId] = false;
                UpdatePreview();
            }
            

            if (type == MouseEventType.DOWN && !detailViewHolder.activeSelf)
            {
                int index = Array.IndexOf(pageColliders, target);

                if (pages[currentDefinitionIndex].detailSprites[index] != null)
                {
                    detailView.sprite = pages[currentDefinitionIndex].detailSprites[index];
                    detailViewHolder.SetActive(true);
                    DetailedViewEnabled?.Invoke(true);
                    SelbeRio.Events.MouseEventProccessor.Instance.captureMouseMouveEvents = false;
                    canNavigate = false;

                }
            }
        }

        #region Image Resolver
        [Header("Image Location")]
        public string doubleLocationInResources;
        public string detailLocationInResources;
        #endregion

        #region Demo
        [Header("DEMO")]
        public int maxPageToDisplayInDemo = -1;
        #endregion

        #region private
        private bool isInitialized = false;
        /// <summary>
        /// A handler added after Start has finished is invoked immediately as well as stored.
        /// </summary>
        public event UnityAction Initialized
        {
            add
            {
                _Initialized += value;
                if (isInitialized)
                {
                    value.Invoke();
                }
            }
            remove
            {
                _Initialized -= value;
            }
        }
        private event UnityAction _Initialized;

        public event UnityAction DemoReached;
        public event UnityAction<int> PageChanged;
        public event UnityAction<bool> DetailedViewEnabled;
        public event UnityAction<bool> ContentHandler;

        private bool blockPreview;
        /// <summary>
        /// Setting true blocks at once. Setting false waits for the end of the frame through a
        /// coroutine, so the getter still reads true until then.
        /// </summary>
        public bool BlockPreview
        {
            get
            {
                return blockPreview;
            }
            set
            {
                if (value == true)
                {
                    blockPreview = value;
                    return;
                }

                StartCoroutine(EnablePreview());
            }
        }


        private int currentDefinitionIndex;
        private int minPageNumber;
        private int maxPageNumber;

        /// <summary>
        /// Parses the field, so non-numeric text throws here. The value is normalised like
        /// InputFieldEndEdit but without the negative check, and the field is rewritten when the
        /// value changes. For example, "7" returns 6 and the field becomes "6".
        /// </summary>
        public int CurrentPageNumber
        {
            get
            {
                int prefferedPageNumber = int.Parse(pageNumberField.text);
                int desiredPageNumber = int.Parse(pageNumberField.text);
                prefferedPageNumber = (prefferedPageNumber % 2 == 0) ? prefferedPageNumber : prefferedPageNumber - 1; 
                prefferedPageNumber = (prefferedPageNumber < minPageNumber) ? minPageNumber : prefferedPageNumber;
                prefferedPageNumber = (prefferedPageNumber > maxPageNumber) ? maxPageNumber : prefferedPageNumber;

                if (prefferedPageNumber != desiredPageNumber)
                    pageNumberField.text = prefferedPageNumber.ToString();

                return prefferedPageNumber;
            }
        }
        #endregion

    }
}
