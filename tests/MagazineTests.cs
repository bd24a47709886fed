/*
 * Drives the magazine through Magazine.Do as a user would and checks the screen line it returns,
 * with one test per behaviour: navigation, typed pages, chapters, contents, previews, caching,
 * atlas sprites, detail views, the demo's end, areas and documentaries. Every test rebuilds the
 * scene through Open. The engine's clock, the mouse processor and the saved book are static,
 * though, so the constructor resets what tests change and the assembly runs tests one at a time.
 * Paid wraps a test in the bought state and restores the unpaid state afterwards.
 */
using System;
using System.Linq;
using Assets.Scripts.Book;
using Example;
using SelbeRio.Events;
using SelbeRio.Interface.DRM.Api;
using SelbeRio.Interface.VirtualRevista;
using SelbeRio.Interface.VirtualRevista.Assets;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.U2D;
using Xunit;

// The tests share the engine's objects and clock, the mouse processor and the saved book.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class MagazineTests
    {
        public MagazineTests()
        {
            // An earlier test may have turned mouse capture off through the buy box or saved a
            // page for the documentary return, so both are reset.
            MouseEventProccessor.Instance.captureEvents = true;
            MouseEventProccessor.Instance.captureMouseMouveEvents = true;
            BookManager.LastSavedPage = 0;
            // Runs Magazine's static constructor now, so its sceneLoaded handler exists before
            // Open's first LoadScene, which does not touch Magazine itself.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Magazine).TypeHandle);
        }

        private static VirtualRevista Revista => Magazine.Current.revista;

        // Builds the magazine scene; the frame runs after the change, before Start.
        private static string Open(Action beforeStart = null)
        {
            SceneManager.LoadScene("Revista");
            // Runs after every Awake but before any Start, so it can replace fields such as
            // chapterPageNumbers or the atlas, and can subscribe to events that Start raises.
            beforeStart?.Invoke();
            // "wait 0" adds nothing itself; only the command's 0.02 frame runs, and that frame
            // runs every Start.
            return Magazine.Do("wait 0");
        }

        /// <summary>
        /// Runs each line in order and returns only the last screen.
        /// </summary>
        private static string Do(params string[] lines) => lines.Select(Magazine.Do).ToArray().Last();

        private static void Paid(Action test)
        {
            MainInterface.ownsGame = true;
            // finally restores the unpaid state even when an assertion fails, since ownsGame is
            // static.
            try { test(); }
            finally { MainInterface.ownsGame = false; }
        }

        [Fact]
        public void OpensOnTheFirstSpreadAndTellsLateHandlers()
        {
            int calls = 0;
            Assert.Contains("page 2 | spread 2-3", Open(() => Revista.Initialized += () => calls++));
            Assert.Equal(1, calls);
            // A handler added after initialization is called at once, with no frame in between.
            Revista.Initialized += () => calls++;
            Assert.Equal(2, calls);
        }

        [Fact]
        public void ButtonsAndClickedObjectsStepTwoPagesClampedAtTheStart()
        {
            Open();
            // NextButton and the plain Next object each move two pages: 2 to 4, then 4 to 6.
            Assert.Contains("page 6 | spread 6-7", Do("click NextButton", "click Next"));
            // Three steps back from 6 give 4, then 2, then stay at 2.
            Assert.Contains("page 2 | spread 2-3", Do("click PrevButton", "click Prev", "click Prev"));
        }

        [Fact]
        public void TypedPageSnapsToTheLeftPageAndClamps()
        {
            int changedTo = 0;
            Open(() => Revista.PageChanged += page => changedTo = page);
            // 7 is the right page of spread 6-7, so the page snaps to 6 and PageChanged reports 6.
            Assert.Contains("page 6 | spread 6-7", Do("type 7"));
            Assert.Equal(6, changedTo);
            // 99 clamps to 8, the left page of the last demo spread.
            Assert.Contains("page 8 | spread 8-9", Do("type 99"));
            // Text that is not a number, or empty text, sends the page from 6 back to 2.
            Assert.Contains("page 2 | spread 2-3", Do("type 7", "type abc"));
            Assert.Contains("page 2 | spread 2-3", Do("type 7", "type "));
        }

        [Fact]
        public void ChapterButtonsJumpToTheNearestChapterAndStopAtTheEnds()
        {
            Open();
            // With chapters 2, 6 and 10, nothing lies before 2, and the next chapter after 2 is 6.
            Assert.Contains("page 2 |", Do("click PrevChapter"));
            Assert.Contains("page 6 |", Do("click NextChapter"));
            Assert.Contains("page 2 |", Do("type 4", "click PrevChapter"));
            Paid(() =>
            {
                Open();
                // When paid, page 8 steps forward to chapter 10; from 12 there is no next chapter,
                // and the previous one is 10.
                Assert.Contains("page 10 |", Do("type 8", "click NextChapter"));
                Assert.Contains("page 10 |", Do("type 12", "click NextChapter", "click PrevChapter"));
            });
        }

        [Fact]
        public void WithoutChaptersTheChapterButtonsHide()
        {
            Open(() => Revista.chapterPageNumbers = new int[0]);
            // With no chapters the buttons are hidden, so Find no longer sees them.
            Assert.Equal("nothing named NextChapter is shown", Do("click NextChapter"));
            Assert.Equal("nothing named PrevChapter is shown", Do("click PrevChapter"));
        }

        [Fact]
        public void ContentsOpenAPageAndClose()
        {
            bool? shown = null;
            Open(() => Revista.ContentHandler += show => shown = show);
            Assert.Contains("contents on", Do("click OpenContents"));
            Assert.True(shown);
            // A contents button opens its page and closes the contents.
            Assert.Contains("page 6 | spread 6-7 | preview off | detail off | contents off", Do("click Chapter6"));
            Assert.Contains("contents off", Do("click OpenContents", "click CloseContents"));
            Assert.False(shown);
        }

        [Fact]
        public void PreviewsStayBlockedWhileTheContentsAreOpenAndHalfASecondAfter()
        {
            Open();
            Assert.Contains("preview off", Do("click OpenContents", "enter Page1"));
            // If the close runs at clock t, this enter comes at about t plus 0.44 (a 0.02 frame,
            // then 0.4 plus 0.02), still inside the half second.
            Assert.Contains("preview off", Do("exit Page1", "click CloseContents", "wait 0.4", "enter Page1"));
            // This enter comes at about t plus 0.68, past the half second, so the preview shows.
            Assert.Contains("preview 2_1", Do("exit Page1", "wait 0.2", "enter Page1"));
        }

        [Fact]
        public void CachesTheSpreadAndItsNeighboursButNeverIndexZeroAsANeighbour()
        {
            Open();
            // On the first spread, the first three spreads hold sprites and the fourth does not.
            Assert.Equal(new[] { true, true, true, false }, Revista.pages.Select(p => p.page != null));
            Do("type 4");
            // On spread 4-5, the second to fourth hold sprites and the first has been dropped,
            // even though it neighbours the second.
            Assert.Equal(new[] { false, true, true, true }, Revista.pages.Select(p => p.page != null));
            Assert.Null(Revista.pages[0].detailSprites);
            Assert.Equal(4, Revista.pages[1].detailSprites.Length);
        }

        [Fact]
        public void SpritesComeFromTheAtlasWhenOneIsUsed()
        {
            Open(() =>
            {
                Revista.useAtlas = true;
                // The atlas holds only the first spread and one detail sprite, so everything else
                // comes out as none.
                Revista.spriteAtlas = new SpriteAtlas(new Sprite { name = "2-3" }, new Sprite { name = "2_2" });
            });
            Assert.Contains("spread 2-3", Do("enter Page2"));
            Assert.Contains("preview 2_2", Do("enter Page2"));
            Assert.Contains("spread none | preview off", Do("click Next", "exit Page2"));
        }

        [Fact]
        public void HoverShowsTheSlotsDetailSpriteAndNothingForAMissingOne()
        {
            Open();
            // Hovering Page3 on spread 2-3 shows 3_1 and leaving clears it; Page4 has no sprite
            // and shows nothing.
            Assert.Contains("preview 3_1", Do("enter Page3"));
            Assert.Contains("preview off", Do("exit Page3"));
            Assert.Contains("preview off", Do("enter Page4"));
        }

        [Fact]
        public void DetailViewStopsNavigationUntilItsBackButton()
        {
            Open();
            Assert.Contains("detail off", Do("click Page4"));
            // With detail 2_2 open, both forward controls leave the spread at 2-3.
            Assert.Contains("page 2 | spread 2-3 | preview off | detail 2_2", Do("click Page2", "click NextButton", "click Next"));
            Assert.Contains("page 4 | spread 4-5 | preview off | detail off", Do("click DetailBack", "click NextButton"));
        }

        [Fact]
        public void TheDemoEndsInTheBuyBoxUntilClosed()
        {
            Open();
            Assert.Equal(4, Revista.pages.Count);
            Assert.Contains("page 8 | spread 8-9 | preview off | detail off | contents off | buy box off", Do("type 8"));
            // Going past spread 8-9 keeps the page, opens the buy box, shows the close-game object
            // and turns mouse capture off.
            Assert.Contains("page 8 | spread 8-9 | preview off | detail off | contents off | buy box on | close game on | mouse off", Do("click Next"));
            Assert.Contains("page 8 |", Do("click Prev"));
            // Closing the box restores capture, and the close-game object stays shown.
            Assert.Contains("buy box off | close game on | mouse on", Do("click CloseBuyBox"));
            Assert.Contains("page 6 |", Do("click Prev"));
        }

        [Fact]
        public void PaidKeepsEverySpreadAndNeverReachesTheDemo()
        {
            Paid(() =>
            {
                Open();
                Assert.Equal(6, Revista.pages.Count);
                Assert.Contains("page 12 | spread 12-13 | preview off | detail off | contents off | buy box off", Do("type 12", "click Next"));
            });
        }

        [Fact]
        public void LoadContentPageOpensAPageAndReachesTheDemoPastTheEnd()
        {
            Open();
            int reached = 0;
            Revista.DemoReached += () => reached++;
            // Called directly rather than through Do, so no frame runs and Screen is read at once.
            Revista.LoadContentPage(4);
            Assert.Contains("page 4 | spread 4-5", Magazine.Screen());
            // 11 lies past the demo, so the magazine stops at 8-9 and raises DemoReached once.
            Revista.LoadContentPage(11);
            Assert.Contains("page 8 | spread 8-9", Magazine.Screen());
            Assert.Equal(1, reached);
        }

        [Fact]
        public void AreasShowTheirSpritesAndLockWhileOneIsOpen()
        {
            Open();
            Assert.Contains("areas Map Portrait", Do("click Next"));
            Assert.Contains("preview Map", Do("enter Map"));
            Assert.Contains("preview off", Do("exit Map"));
            // Clicking an area opens its sprite in the detail view, hides the page field and the
            // close-game object, and locks every area.
            string opened = Do("click Portrait");
            Assert.Contains("page hidden | spread 4-5 | preview off | detail Portrait | contents off | buy box off | close game off", opened);
            Assert.Contains("areas Map locked Portrait locked", opened);
            Assert.Contains("preview off", Do("enter Map"));
            Assert.Contains("page 4 | spread 4-5 | preview off | detail off", Do("click DetailBack"));
            Assert.Contains("areas Map Portrait", Do("exit Map"));
        }

        [Fact]
        public void AreasAreReplacedOnAPageChangeAndUnlockedWhenTheBuyBoxCloses()
        {
            Open();
            Do("click Next", "click NextButton", "click PrevButton");
            // After leaving 4-5 and returning, only the two new area objects remain under the
            // manager.
            Assert.Equal(2, Magazine.Current.areaManager.transform.Cast<Transform>().Count());
            // With an area's view open, three NextButton clicks still reach the buy box, and the
            // areas stay locked until it closes.
            string demoEnd = Do("click Portrait", "click NextButton", "click NextButton", "click NextButton");
            Assert.Contains("buy box on", demoEnd);
            Assert.Contains("areas Map locked Portrait locked", demoEnd);
            Assert.Contains("areas Map Portrait", Do("click CloseBuyBox"));
        }

        [Fact]
        public void DocumentaryPlaysAndTheMagazineReturnsToItsPageOnce()
        {
            Open();
            Assert.Contains("documentaries none", Magazine.Screen());
            Assert.Contains("documentaries DocumentaryRight", Do("type 6"));
            // The click leaves for VideoPlayer, set to play c1p7.mp4 and then return to Revista.
            Assert.Equal("scene VideoPlayer | movie c1p7.mp4, back to Revista", Do("click DocumentaryRight"));
            Open();
            Assert.Equal("scene VideoPlayer | movie c1p4.mp4, back to Revista", Do("type 4", "click DocumentaryLeft"));
            // Before leaving, book 1 and page 4 were saved.
            Assert.Equal((1, 4), (BookManager.BookIndex, BookManager.LastSavedPage));
            // The next open resumes at the saved page, and the one after starts at page 2 again.
            Assert.Contains("page 4 | spread 4-5", Open());
            Assert.Contains("page 2 | spread 2-3", Open());
        }

        [Fact]
        public void BuyBoxResolverStopsWithItsMessage()
        {
            // Adding the component throws at once.
            Exception stopped = Assert.Throws<Exception>(() => new GameObject().AddComponent<BuyBoxResolver>());
            Assert.StartsWith("BuyBoxResolver is present in the scene.", stopped.Message);
        }
    }
}
