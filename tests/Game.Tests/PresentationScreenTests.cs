/*
 * Tests UI pieces built in code rather than loaded: a ScreenStackBhv whose serialized fields are
 * filled through Set, a status bar's two sliders, a paged list widget, and nested data contexts.
 * The constructor creates an EventSystem and starts input before the stack, so the
 * PointerEventData the tests build has an EventSystem.current. Frames are run with
 * Player.RunFrame(0.02f) between steps, so pushes, closes and context updates that wait for a
 * frame have landed before the assertions. Every object a test creates is destroyed in Dispose or
 * a finally block, so no test leaves scene objects for the next.
 */
using System;
using Assets.Code.Inputs;
using Assets.Code.UI.Screens;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using Xunit;
using static UnityPlayer.StartAssets;

namespace Game.Tests.Presentation
{
    /// <summary>The screen stack built as its prefab holds it, with screens pushed, opened, clicked and popped.</summary>
    public sealed class PresentationScreenTests : IDisposable
    {
        private readonly SteamBehindLicenceCheck m_platform;
        private readonly SystemsUnderTest m_systems = new SystemsUnderTest();
        /// <summary>
        /// Holds the EventSystem component added in the constructor; EventSystem.current is what
        /// the click and hover events in these tests are built on.
        /// </summary>
        private readonly GameObject m_eventSystem = new GameObject("EventSystem");
        private readonly GameObject m_layerPrefab;
        private readonly GameObject m_screenPrefab;
        private readonly ScreenStackBhv m_stack;

        public PresentationScreenTests()
        {
            m_eventSystem.AddComponent<EventSystem>();
            m_platform = new SteamBehindLicenceCheck();
            InputSystemStart.StartInput(m_systems);
            // Prefabs made through Player.CreatePrefab: the layer prefab, a RectTransform with a
            // Canvas, is handed to the stack; the screen prefab is pushed in the prefab test.
            m_layerPrefab = Player.CreatePrefab("Layer", go => { go.AddComponent<RectTransform>(); go.AddComponent<Canvas>(); });
            m_screenPrefab = Player.CreatePrefab("TestScreen", go => { go.AddComponent<RectTransform>(); go.AddComponent<UiScreenBhv>(); });
            // The stack's serialized fields are filled in the start callback as its prefab holds
            // them: Blur and Pool children under it, no layer order overrides, the blur canvas and
            // the pool parent.
            m_stack = m_systems.Start<ScreenStackBhv>(stack =>
            {
                var blur = new GameObject("Blur");
                blur.transform.SetParent(stack.transform);
                var pool = new GameObject("Pool");
                pool.transform.SetParent(stack.transform);
                Set(stack, "m_LayerPrefab", m_layerPrefab);
                Set(stack, "m_LayerOrderOverrides", new ScreenStackBhv.LayerOrderOverride[0]);
                Set(stack, "m_BlurCanvas", blur.AddComponent<Canvas>());
                Set(stack, "m_UIPoolParent", pool.transform);
            });
        }

        public void Dispose()
        {
            m_systems.Dispose();
            UnityEngine.Object.DestroyImmediate(m_eventSystem);
            UnityEngine.Object.DestroyImmediate(m_screenPrefab);
            UnityEngine.Object.DestroyImmediate(m_layerPrefab);
            m_platform.Dispose();
        }

        [Fact]
        public void ASceneScreenPushedOnALayerOpensAndARightClickClosesIt()
        {
            // A scene object with a UiScreenBhv, left inactive before the push; the push and one
            // frame activate and open it.
            var screen = new GameObject("Screen", typeof(RectTransform));
            var screenBhv = screen.AddComponent<UiScreenBhv>();
            screen.SetActive(false);

            m_stack.PushScreen(screen, ScreenStackBhv.Layer.Modal);
            Player.RunFrame(0.02f);

            Assert.Equal(UiScreenState.Open, screenBhv.ScreenState);
            Assert.True(screen.activeInHierarchy);
            Assert.True(m_stack.GetLayerActive(ScreenStackBhv.Layer.Modal));
            // The screen is index 0 on the Modal layer, the only one pushed there.
            Assert.Same(m_stack.GetLayerScreen<UiScreenBhv>(ScreenStackBhv.Layer.Modal, 0), screenBhv);

            // A right-button click sent straight to the screen closes and deactivates it without a
            // frame in between.
            var click = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right };
            ExecuteEvents.Execute(screen, click, ExecuteEvents.pointerClickHandler);

            Assert.Equal(UiScreenState.Closed, screenBhv.ScreenState);
            Assert.False(screen.activeSelf);
        }

        // A scene object is not destroyed at its pop, so it must leave its layer for the layer to empty.
        [Fact]
        public void ASceneScreenClosedEmptiesItsLayer()
        {
            var screen = new GameObject("Screen", typeof(RectTransform));
            var screenBhv = screen.AddComponent<UiScreenBhv>();
            screen.SetActive(false);
            m_stack.PushScreen(screen, ScreenStackBhv.Layer.Modal);
            Player.RunFrame(0.02f);

            // A forced close plus one frame: the Modal layer's count drops to 0 and the layer goes
            // inactive.
            screenBhv.ForceCloseScreen();
            Player.RunFrame(0.02f);

            Assert.Equal(0, m_stack.GetLayerScreenCount(ScreenStackBhv.Layer.Modal));
            Assert.False(m_stack.GetLayerActive(ScreenStackBhv.Layer.Modal));
        }

        // A hit that lands while a heal still fills the bar: the front shows the health left.
        [Fact]
        public void AHealthBarHitDuringAHealShowsTheHealthLeft()
        {
            var bar = new GameObject("HealthBar");
            try
            {
                var statusBar = bar.AddComponent<Assets.Code.UI.StatusBarBhv>();
                var front = new GameObject("Front").AddComponent<UnityEngine.UI.Slider>();
                front.transform.SetParent(bar.transform);
                var back = new GameObject("Back").AddComponent<UnityEngine.UI.Slider>();
                back.transform.SetParent(bar.transform);
                Set(statusBar, "m_Slider", front);
                Set(statusBar, "m_BackSlider", back);
                Set(statusBar, "m_BackSliderFill", back.gameObject.AddComponent<UnityEngine.UI.Image>());
                // The bar starts at 50 of 100 with no animation.
                statusBar.SetValueWithoutAnimation(50f, 100f);

                // A heal to 90 starts, then a hit to 30 lands before any frame runs; the front
                // slider must read 0.3 at once, to three decimals, not a value between the heal
                // and the hit.
                statusBar.SetValue(90f, 100f);
                statusBar.SetValue(30f, 100f);

                Assert.Equal(0.3f, front.value, 3);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(bar);
            }
        }

        // A 500 high list of 120 high rows fits four rows a page.
        [Fact]
        public void APagedListFillsAPageWithTheRowsThatFit()
        {
            // Built inactive so every field is wired before the widget's own start code runs;
            // activated once wired.
            var go = new GameObject("List");
            go.SetActive(false);
            // Each row is 120 high in a 500 high layout: 500 / 120 is about 4.17, so four rows a
            // page, and nine rows need three pages, shown as Page 1/3.
            var rowPrefab = Player.CreatePrefab("Row", row => row.AddComponent<RectTransform>().sizeDelta = new Vector2(400, 120));
            try
            {
                var list = go.AddComponent<Assets.Code.UI.Widgets.PagedListWidgetBhv>();
                var layout = new GameObject("Layout").AddComponent<RectTransform>();
                layout.SetParent(go.transform);
                layout.sizeDelta = new Vector2(400, 500);
                var pool = go.AddComponent<Assets.Code.CommonLogic.Pooling.GameObjectPoolBhv>();
                pool.prefab = rowPrefab;
                var context = go.AddComponent<Assets.Code.Data.DataContextBhv>();
                // The context gets an empty value list before the widget writes page_count into
                // it.
                Set(context, "m_Values", new System.Collections.Generic.List<Assets.Code.Data.DataContextValue>());
                Set(list, "m_layoutGroup", layout.gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>());
                Set(list, "m_gameObjectPoolBhv", pool);
                Set(list, "m_dataContextBhv", context);
                // An empty populate event, so rows are placed without being filled.
                Set(list, "m_populateFunc", new UnityEngine.Events.UnityEvent<GameObject, int>());
                go.SetActive(true);

                list.SetTotalItemCount(9);

                Assert.Equal(4, layout.childCount);
                Assert.Equal("Page 1/3", context.GetStringValue("page_count"));
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(go);
                UnityEngine.Object.DestroyImmediate(rowPrefab);
            }
        }

        // The stack tells prefabs from scene objects by their scene's IsValid().
        [Fact]
        public void APrefabPushedTwiceHasOneInstanceWhichPopDestroysAndEmptiesTheLayer()
        {
            // Pushing the same prefab twice gives back one instance, never the prefab itself, and
            // it is the top-most screen.
            GameObject first = m_stack.PushScreen(m_screenPrefab, ScreenStackBhv.Layer.Items);
            GameObject second = m_stack.PushScreen(m_screenPrefab, ScreenStackBhv.Layer.Items);
            Player.RunFrame(0.02f);
            Assert.Same(first, second);
            Assert.NotSame(m_screenPrefab, first);
            Assert.Equal(UiScreenState.Open, first.GetComponent<UiScreenBhv>().ScreenState);
            Assert.Same(first, m_stack.GetTopMostScreenInstance().m_screenObj);

            // Popping by prefab destroys the instance; Unity's overloaded == makes the destroyed
            // object equal null, and the stack no longer holds the prefab or keeps the Items layer
            // active.
            m_stack.PopScreen(m_screenPrefab);
            Player.RunFrame(0.02f);

            Assert.True(first == null);
            Assert.False(m_stack.ContainsPrefab(m_screenPrefab));
            Assert.False(m_stack.GetLayerActive(ScreenStackBhv.Layer.Items));
        }

        // Screens nest data contexts; the middle one here has no listener of its own on the key.
        [Fact]
        public void AValueSetOnAScreensDataContextReachesAListenerTwoContextsDown()
        {
            var root = new GameObject("Root");
            var child = new GameObject("Child");
            var grandchild = new GameObject("Grandchild");
            child.transform.SetParent(root.transform);
            grandchild.transform.SetParent(child.transform);
            // Adds a context with an empty value list to the given object.
            Assets.Code.Data.DataContextBhv Context(GameObject go)
            {
                var context = go.AddComponent<Assets.Code.Data.DataContextBhv>();
                Set(context, "m_Values", new System.Collections.Generic.List<Assets.Code.Data.DataContextValue>());
                return context;
            }
            Assets.Code.Data.DataContextBhv rootContext = Context(root), childContext = Context(child), grandchildContext = Context(grandchild);
            try
            {
                // The child reads only subtitle, so it has no title of its own; the grandchild
                // reads title, and a frame runs before the listener is added.
                childContext.GetStringValue("subtitle");
                grandchildContext.GetStringValue("title");
                Player.RunFrame(0.02f);
                var heard = new System.Collections.Generic.List<string>();
                // Records each title value the grandchild hears; exactly one is expected.
                grandchildContext.AddListener("title", (context, value) => heard.Add(value.StringValue));

                // Set on the root, the title passes the child and reaches the grandchild's
                // listener after a frame, and the grandchild's own read then returns it.
                rootContext.SetStringValue("title", "Inn");
                Player.RunFrame(0.02f);

                Assert.Equal(new[] { "Inn" }, heard);
                Assert.Equal("Inn", grandchildContext.GetStringValue("title"));
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(root);
            }
        }
    }
}
