/*
 * Builds the Revista scene's objects in code whenever a scene of that name loads, wiring the
 * magazine's components to each other as a scene file would, and keeps the result in Current. Do
 * parses one typed command and turns it into a button click, a mouse message, a page-field entry,
 * a clock advance or a scene load. It then runs one short frame, so that Start calls and due
 * coroutines happen before Screen reports. Screen reads the shown state back from the live objects
 * as one line of bar-separated fields. Current is replaced on every scene load, so Do and Screen
 * act on the newest scene.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SelbeRio.Events;
using SelbeRio.Interface.UI;
using SelbeRio.Interface.Video;
using SelbeRio.Interface.VirtualRevista;
using SelbeRio.Interface.VirtualRevista.Areas;
using SelbeRio.Interface.VirtualRevista.Assets;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Does the engine's part for the magazine: builds the scene Revista as its scene file would,
    /// hands the user's typed clicks and keys to its objects, runs the frames, and tells what the
    /// screen shows.
    /// </summary>
    public class Magazine
    {
        /// <summary>
        /// Seconds that each handled command's own frame adds to the engine clock, after the
        /// command's work; so "wait 0.4" moves the clock 0.42 in all.
        /// </summary>
        private const float FrameTime = 0.02f;

        /// <summary>The magazine scene that is open, or null in another scene.</summary>
        public static Magazine Current { get; private set; }

        /// <summary>
        /// These let Screen and the tests reach the scene's parts; each points at an object built
        /// in the constructor, and that object is destroyed on the next scene load.
        /// </summary>
        public readonly VirtualRevista revista;
        public readonly AreaLoader loader;
        public readonly DefaultAreaManager areaManager;
        public readonly BuyBox buyBox;
        public readonly GameObject gameCloseButton;

        /// <summary>
        /// Runs only when Magazine is first touched, so Magazine must be touched before the first
        /// LoadScene or that load goes unseen; calling Do counts as touching it.
        /// </summary>
        static Magazine()
        {
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                // LoadScene destroys the old scene's objects before raising sceneLoaded, so a new
                // Magazine builds into an empty scene; any other scene name leaves Current null,
                // which Screen and the type command check.
                Current = scene.name == "Revista" ? new Magazine() : null;
                // A scene of this name gets one object carrying that component and nothing else.
                if (scene.name == nameof(BuyBoxResolver))
                    new GameObject(nameof(BuyBoxResolver)).AddComponent<BuyBoxResolver>();
            };
        }

        /// <summary>
        /// Each AddComponent below runs the component's Awake at once, while Start waits for the
        /// next Engine.Frame; fields assigned after AddComponent are therefore unset during Awake
        /// but in place by Start.
        /// </summary>
        private Magazine()
        {
            GameObject book = Make("Revista");
            revista = book.AddComponent<VirtualRevista>();
            // Six spreads: i from 1 to 6 gives the page pairs 2-3 and 4-5, up to 12-13.
            revista.pages = Enumerable.Range(1, 6).Select(i => new PageDefinition { pageNumbers = new[] { 2 * i, 2 * i + 1 } }).ToList();
            // The left pages of the first, third and fifth spreads.
            revista.chapterPageNumbers = new[] { 2, 6, 10 };
            // 9 is the right page of the fourth spread, 8-9.
            revista.maxPageToDisplayInDemo = 9;
            revista.doubleLocationInResources = "pages/";
            revista.detailLocationInResources = "details/";
            revista.doublePageRenderer = Make("Spread", book).AddComponent<SpriteRenderer>();
            // Four children, Page1 to Page4, that receive the mouse messages for a spread's page
            // slots.
            revista.pageColliders = Enumerable.Range(1, 4).Select(i => Make("Page" + i, book)).ToArray();
            revista.pageNumberField = Make("PageField", Make("PagePanel")).AddComponent<InputField>();
            // Each direction has two controls: a Button, which a click reaches through onClick,
            // and a plain object, which a click reaches as an OnMouseDown message.
            revista.nextBtn = new[] { MakeButton("NextButton").gameObject, Make("Next") };
            revista.prevBtn = new[] { MakeButton("PrevButton").gameObject, Make("Prev") };
            revista.nextChapterBtns = new[] { Make("NextChapter") };
            revista.prevChapterBtns = new[] { Make("PrevChapter") };
            revista.previewFrame = Make("PreviewFrame");
            revista.previewImage = Make("PreviewImage", revista.previewFrame).AddComponent<SpriteRenderer>();

            revista.content = Make("Contents");
            // One contents button per chapter page, each carrying both a Button and a
            // ContentButton that names its page; Chapter6, for example, names page 6.
            revista.contentButtons = new[] { 2, 6, 10 }.Select(page =>
            {
                ContentButton contentButton = MakeButton("Chapter" + page, revista.content).gameObject.AddComponent<ContentButton>();
                contentButton.chapterPageIndex = page;
                return contentButton;
            }).ToArray();
            revista.contentCloseButton = MakeButton("CloseContents", revista.content);
            revista.contentOpenButton = Make("OpenContents");

            revista.detailViewHolder = Make("DetailView");
            // Hidden from the start; since GameObject.Find only sees active objects, DetailBack
            // cannot be clicked until the view is shown.
            revista.detailViewHolder.SetActive(false);
            revista.detailView = Make("DetailImage", revista.detailViewHolder).AddComponent<SpriteRenderer>();
            revista.detailViewBackButton = Make("DetailBack", revista.detailViewHolder);

            areaManager = Make("Areas").AddComponent<DefaultAreaManager>();
            gameCloseButton = Make("CloseGame");
            buyBox = Make("BuyBox").AddComponent<BuyBox>();
            buyBox.closeButton = MakeButton("CloseBuyBox", buyBox.gameObject);
            // The close button is assigned before the next frame, whose Start subscribes Close to
            // it; the box then starts hidden.
            buyBox.gameObject.SetActive(false);

            loader = Make("AreaLoader").AddComponent<AreaLoader>();
            // AreaLoader keeps these three fields private, so they are set by reflection before
            // its Start runs.
            SetField(loader, "revista", revista);
            SetField(loader, "areaManager", areaManager);
            SetField(loader, "gameCloseButton", gameCloseButton);
            loader.buyBox = buyBox;
            loader.documentaryButtons = new[] { Make("DocumentaryLeft"), Make("DocumentaryRight") };
            foreach (GameObject documentaryButton in loader.documentaryButtons)
                documentaryButton.SetActive(false);
        }

        /// <summary>
        /// With no parent, SetParent(null) leaves the object at the scene root.
        /// </summary>
        private static GameObject Make(string name, GameObject parent = null)
        {
            GameObject obj = new GameObject(name);
            obj.transform.SetParent(parent?.transform);
            return obj;
        }

        private static Button MakeButton(string name, GameObject parent = null) => Make(name, parent).AddComponent<Button>();

        // The engine fills serialized fields, private ones too.
        private static void SetField(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        /// <summary>Carries out one typed line, runs a frame, and returns what the screen shows.</summary>
        public static string Do(string line)
        {
            // Trims first, then splits at the first space only, so the argument keeps any inner
            // spaces: "type 7" gives type and 7, while "type " trims to "type" and gives an empty
            // argument.
            string[] words = line.Trim().Split(' ', 2);
            string argument = words.Length > 1 ? words[1] : "";
            try
            {
                switch (words[0])
                {
                    case "click":
                    case "enter":
                    case "exit":
                        // Find matches only objects active in the hierarchy, so a hidden object,
                        // or one under a hidden parent, is reported as not shown.
                        GameObject target = GameObject.Find(argument);
                        if (target == null)
                            return "nothing named " + argument + " is shown";
                        Button button = target.GetComponent<Button>();
                        // A click on an object with a Button runs its listeners; a click on any
                        // other object, and every enter or exit, goes out as the engine's mouse
                        // message to each behaviour on the object.
                        if (words[0] == "click" && button != null)
                            button.onClick.Invoke();
                        else
                            target.SendMessage(words[0] == "click" ? "OnMouseDown" : words[0] == "enter" ? "OnMouseEnter" : "OnMouseExit");
                        break;
                    case "type":
                        // Outside the magazine Current is null, so field is null and the reply is
                        // that the field is not shown.
                        InputField field = Current?.revista.pageNumberField;
                        if (field == null || !field.gameObject.activeInHierarchy)
                            return "the page field is not shown";
                        // The text is set before onEndEdit is raised, so handlers that read the
                        // field see the typed value, as when a user finishes editing.
                        field.text = argument;
                        field.onEndEdit.Invoke(argument);
                        break;
                    case "wait":
                        // The invariant culture makes "0.4" parse the same on every machine; a
                        // malformed number throws and is reported by the catch below.
                        Engine.Frame(float.Parse(argument, CultureInfo.InvariantCulture));
                        break;
                    case "load":
                        // The new scene is built inside this call by the sceneLoaded handler.
                        SceneManager.LoadScene(argument);
                        break;
                    default:
                        // An unknown word returns before any frame runs, so nothing changes.
                        return "type one of: click NAME, enter NAME, exit NAME, type TEXT, wait SECONDS, load SCENE, quit";
                }
                // This short frame lets pending Start calls and due coroutines run before the
                // screen is read.
                Engine.Frame(FrameTime);
            }
            catch (Exception e)
            {
                // An exception from a handler, a parse or a load ends the command here: its frame
                // is skipped and the reply is the message instead of the screen.
                return "error: " + e.Message;
            }
            return Screen();
        }

        public static string Screen()
        {
            // Outside the magazine only the active scene's name and the last MovieConfig created
            // are reported.
            if (Current == null)
                return "scene " + SceneManager.GetActiveScene().name + " | movie " + (MovieConfig.Current == null ? "none" : MovieConfig.Current.movie + ", back to " + MovieConfig.Current.sceneOnEnd);
            VirtualRevista revista = Current.revista;
            string shownDocumentaries = string.Join(" ", Current.loader.documentaryButtons.Where(b => b.activeSelf).Select(b => b.name));
            // Each area object under the manager appears as its metadata, followed by "locked"
            // while it ignores mouse events.
            string areas = string.Join(" ", Current.areaManager.transform.Cast<Transform>().Select(t => t.GetComponent<ClickablePageArea>())
                .Select(area => area.metadata + (area.CaptureEvents ? "" : " locked")));
            // activeInHierarchy makes the field read "hidden" when a parent panel is hidden as
            // well.
            return "scene Revista | page " + (revista.pageNumberField.gameObject.activeInHierarchy ? revista.pageNumberField.text : "hidden")
                + " | spread " + Name(revista.doublePageRenderer.sprite)
                + " | preview " + (revista.previewFrame.activeSelf ? Name(revista.previewImage.sprite) : "off")
                + " | detail " + (revista.detailViewHolder.activeSelf ? Name(revista.detailView.sprite) : "off")
                + " | contents " + OnOff(revista.content.activeSelf)
                + " | buy box " + OnOff(Current.buyBox.gameObject.activeSelf)
                + " | close game " + OnOff(Current.gameCloseButton.activeSelf)
                + " | mouse " + OnOff(MouseEventProccessor.Instance.captureEvents)
                + " | documentaries " + (shownDocumentaries == "" ? "none" : shownDocumentaries)
                + " | areas " + (areas == "" ? "none" : areas);
        }

        private static string Name(Sprite sprite) => sprite == null ? "none" : sprite.name;

        private static string OnOff(bool on) => on ? "on" : "off";
    }
}
