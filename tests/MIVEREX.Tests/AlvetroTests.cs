/*
 * Tests of the ALVETRO library (events, object pools, settings loading, GUIDs, coroutine helpers,
 * geometry helpers, the command console), run as xUnit facts on the engine driven by hand. xUnit
 * builds a new instance for each fact, so the constructor resets the engine before every test and
 * Dispose stops the game fixture and removes that test's save folder afterwards. Time passes only
 * through Engine.Frame and Engine.Run, so every assertion reads the state between frames. Only the
 * console test starts the full game through GameFixture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALVETRO;
using ALVETRO.Collections;
using ALVETRO.DevTools.CommandLine;
using ALVETRO.ObjectPooling;
using ALVETRO.Pooling;
using MIVEREX.Currency;
using MIVEREX.Tests;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace AlvetroTests
{
    public class AlvetroTests : IDisposable
    {
        /// <summary>
        /// One 60 Hz frame, about 0.0167 s, handed to Engine.Frame as the frame's delta.
        /// </summary>
        private const float FRAME = 1f / 60f;
        /// <summary>
        /// A fresh folder per test instance, so saves written by one test are never read by
        /// another.
        /// </summary>
        private readonly string _saveFolder = GameFixture.NewSaveFolder();

        public AlvetroTests() => Engine.Reset();

        /// <summary>
        /// Runs after every fact, passed or failed, and calls GameFixture.Stop even for tests that
        /// never started the fixture.
        /// </summary>
        public void Dispose()
        {
            GameFixture.Stop();
            if (System.IO.Directory.Exists(_saveFolder))
                System.IO.Directory.Delete(_saveFolder, true);
        }

        [Fact]
        public void Event_RunsEveryListenerKind_OneTimeListenersOnce_OnASnapshot()
        {
            var typed = new Event<int>();
            var seen = new List<string>();
            Action<int> onValue = v => seen.Add("typed " + v);
            Action onAny = () => seen.Add("void");
            // Both kinds of listener run on Invoke(3), so the typed one records the value and the
            // void one records "void".
            typed.AddListener(onValue);
            typed.AddVoidListener(onAny);
            // Adding a null void listener must not throw, and invoking must not fail on it.
            typed.AddVoidListener(null);
            typed.Invoke(3);
            typed.RemoveListener(onValue);
            typed.RemoveVoidListener(onAny);
            // After both removals this call records nothing, which keeps seen at exactly the two
            // entries from Invoke(3).
            typed.Invoke(4);
            Assert.Equal(new[] { "typed 3", "void" }, seen);

            var plain = new ALVETRO.Event();
            int oneTime = 0, always = 0;
            plain.AddOneTimeVoidListener(() => oneTime++);
            plain.AddVoidListener(() => always++);
            plain.Invoke();
            plain.Invoke();
            // The one-time listener is dropped after its first run: two Invokes give oneTime 1 and
            // always 2.
            Assert.Equal((1, 2), (oneTime, always));

            // A listener that clears its own event: the call in progress still reaches the rest.
            plain.Clear();
            int after = 0;
            plain.AddVoidListener(plain.Clear);
            plain.AddVoidListener(() => after++);
            // Clear runs first and empties the event, yet the second listener still runs on this
            // call (after becomes 1); the next Invoke finds no listeners and after stays 1.
            plain.Invoke();
            plain.Invoke();
            Assert.Equal(1, after);
        }

        private sealed class PoolItem : IPoolElement
        {
            public int Resets;
            public void Reset() => Resets++;
        }

        [Fact]
        public void ObjectPool_HandsOutFactoryObjects_ResetsOnRequest_TakesEachBackOnce()
        {
            var pool = new ObjectPool<PoolItem>();
            int made = 0;
            // The factory counts its calls, so made shows how many objects the pool had to build.
            pool.Init(2, () => { made++; return new PoolItem(); });

            PoolItem a = pool.GetObject();
            PoolItem b = pool.GetObject(true);
            pool.GetObject();
            Assert.Equal((3, 3), (made, pool.ObjectCount));
            // Only the hand-out that asks for it resets the object: b got one Reset, a none.
            Assert.Equal((0, 1), (a.Resets, b.Resets));

            pool.ReturnToPool(b);
            // Returning the same object twice must count once: ObjectCount goes from 3 to 2 and
            // stays there.
            pool.ReturnToPool(b);
            Assert.Equal(2, pool.ObjectCount);
            // The returned b is handed out before anything new, and the next request needs the
            // factory again, bringing made to 4.
            Assert.Same(b, pool.GetObject());
            Assert.NotSame(b, pool.GetObject());
            Assert.Equal(4, made);
        }

        /// <summary>
        /// An empty component, just enough to be cloned and pooled.
        /// </summary>
        private sealed class PooledView : MonoBehaviour { }

        [Fact]
        public void SceneObjectPool_KeepsInactiveCopiesUnderTheParent_GrowsWhenEmpty_DestroysOnDeinit()
        {
            PooledView prefab = new GameObject("Prefab").AddComponent<PooledView>();
            Transform parent = new GameObject("Pool").transform;
            var pool = new SceneObjectPool<PooledView>();
            pool.Init(prefab, parent, 2);
            // Init builds the two requested copies at once, as children of the parent.
            Assert.Equal(2, parent.childCount);

            PooledView first = pool.GetItemFromPool(new Vector3(1f, 2f, 3f));
            // A pooled item comes out still inactive, so the caller activates it; only its
            // position is set.
            Assert.False(first.gameObject.activeSelf);
            Assert.Equal(new Vector3(1f, 2f, 3f), first.transform.position);
            pool.GetItemFromPool();
            PooledView third = pool.GetItemFromPool();
            // The third request finds the pool empty and adds a copy, giving three children.
            Assert.Equal(3, parent.childCount);

            third.gameObject.SetActive(true);
            pool.ReturnItemToPool(third);
            // Returning the item deactivates it, and the next request hands back that same item.
            Assert.False(third.gameObject.activeSelf);
            Assert.Same(third, pool.GetItemFromPool());

            pool.Deinit();
            // The destruction shows only after a frame has run, so the null checks come after
            // Engine.Frame.
            Engine.Frame(FRAME);
            // Unity's overloaded == reports destroyed objects as null; the prefab is not one of
            // the pooled copies and survives.
            Assert.True(first == null && third == null);
            Assert.True(prefab != null);
        }

        [Fact]
        public void BaseSettings_LoadTheAssetNamedByTheirType_RetryUntilFound_ThenKeepIt()
        {
            string dataPath = Engine.DataPath;
            // A temporary data folder keeps the test's file away from the shipped data; the
            // finally block restores the old path.
            Engine.DataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "AlvetroTests-" + Guid.NewGuid());
            try
            {
                System.IO.Directory.CreateDirectory(Engine.DataPath);
                // With no file, reading Settings throws, and the failure is not kept: the read
                // after the file is written succeeds.
                Assert.Throws<NullReferenceException>(() => BaseSettings<AlvetroTestBaseSettings, AlvetroTestSettings>.Settings);

                // The file name is the BaseSettings subclass's type name; its JSON holds the
                // settings object under "settings".
                string file = System.IO.Path.Combine(Engine.DataPath, "AlvetroTestBaseSettings.json");
                System.IO.File.WriteAllText(file, "{\"settings\": {\"range\": {\"min\": 3, \"max\": 5}}}");
                // The written range is 3 to 5, so any random value must fall in [3, 5].
                float value = BaseSettings<AlvetroTestBaseSettings, AlvetroTestSettings>.Settings.range.GetRandomValue();
                Assert.InRange(value, 3f, 5f);

                System.IO.File.Delete(file);
                // Once loaded, the settings stay in memory: deleting the file does not bring back
                // the failure.
                Assert.NotNull(BaseSettings<AlvetroTestBaseSettings, AlvetroTestSettings>.Settings);
            }
            finally
            {
                System.IO.Directory.Delete(Engine.DataPath, true);
                Engine.DataPath = dataPath;
            }
        }

        [Serializable]
        public class GuidSave
        {
            /// <summary>
            /// A public field of a [Serializable] class, so JsonUtility writes and reads the list.
            /// </summary>
            public List<GUID> ids;
        }

        [Fact]
        public void Guid_EqualByValue_GeneratedValidAndDistinct_KeptInSaves()
        {
            var fixedId = new GUID(5297216891577633983, -2193364175391496797);
            var same = new GUID(5297216891577633983, -2193364175391496797);
            Assert.True(fixedId == same && fixedId.GetHashCode() == same.GetHashCode());
            // Only the second half differs, and that alone is enough to make the values unequal.
            Assert.True(fixedId != new GUID(5297216891577633983, 1));
            Assert.False(default(GUID).IsValid);
            Assert.Equal(GUID.Zero, default(GUID));

            List<GUID> generated = Enumerable.Range(0, 100).Select(_ => GUID.Generate()).ToList();
            Assert.All(generated, id => Assert.True(id.IsValid));
            // A HashSet of all 100 generated ids still holds 100, so no two are equal.
            Assert.Equal(100, new HashSet<GUID>(generated).Count);

            string json = JsonUtility.ToJson(new GuidSave { ids = new List<GUID> { fixedId, generated[0] } });
            // The round trip through JsonUtility keeps both ids and their order.
            Assert.Equal(new[] { fixedId, generated[0] }, JsonUtility.FromJson<GuidSave>(json).ids);
        }

        [Fact]
        public void CoroutineUtility_RunsAtEndOfFrame_AfterFrames_AfterDelay_AcrossSceneLoads()
        {
            var calls = new List<string>();
            CoroutineUtility.InvokeAtEndOfFrame(() => calls.Add("end of frame"));
            CoroutineUtility.InvokeAfterDelayInFrames(() => calls.Add("2 frames"), 2);
            CoroutineUtility.InvokeAfterDelay(() => calls.Add("0.5 s"), 0.5f);
            // Never adds its line only after its first yield, so stopping it before any frame
            // keeps that line out; StopRoutine(null) below must not throw.
            Coroutine stopped = CoroutineUtility.StartRoutine(Never(calls));
            CoroutineUtility.StopRoutine(stopped);
            CoroutineUtility.StopRoutine(null);
            Assert.Empty(calls);

            Engine.Frame(FRAME);
            // The first frame runs only the end-of-frame call; the two-frame delay needs one more.
            Assert.Equal(new[] { "end of frame" }, calls);
            Engine.Frame(FRAME);
            Assert.Equal(new[] { "end of frame", "2 frames" }, calls);

            Engine.RegisterScene("AlvetroTestsEmpty", () => { });
            Engine.LoadNow("AlvetroTestsEmpty");
            // About 2/60 + 0.4 ≈ 0.433 s of frame time have passed, still short of 0.5 s, so the
            // delayed call has not run, even though a scene has loaded in between.
            Engine.Run(0.4f);
            Assert.Equal(2, calls.Count);
            // The total reaches about 0.633 s, past 0.5 s, so the delayed call runs after the
            // scene load.
            Engine.Run(0.2f);
            Assert.Equal(new[] { "end of frame", "2 frames", "0.5 s" }, calls);
        }

        /// <summary>
        /// Yields once before adding, so the line appears only if the routine is resumed after a
        /// frame.
        /// </summary>
        private static System.Collections.IEnumerator Never(List<string> calls)
        {
            yield return null;
            calls.Add("stopped routine ran");
        }

        [Fact]
        public void Math_CombatShapes_AndDropOutStackKeepsTheNewest()
        {
            // 90-degree sector facing +y, edges built as CombatController does.
            Vector2 start = (Quaternion.Euler(0f, 0f, -45f) * Vector3.up).xy();
            // Euler z +45 turns up counterclockwise: start ≈ (0.707, 0.707), end ≈ (-0.707,
            // 0.707), a 90° sector of radius 2 around +y.
            Vector2 end = (Quaternion.Euler(0f, 0f, 45f) * Vector3.up).xy();
            // (0.2, 1.5) lies about 1.51 from the centre and about 7.6° off +y, so it is inside;
            // (1.5, 0.2) is about 82° off, (0, -1) lies behind, and (0, 2.5) lies beyond the
            // radius.
            Assert.True(ALVETRO.Math.CircleSegmentContainsPoint(2f, start, end, new Vector2(0.2f, 1.5f)));
            Assert.False(ALVETRO.Math.CircleSegmentContainsPoint(2f, start, end, new Vector2(1.5f, 0.2f)));
            Assert.False(ALVETRO.Math.CircleSegmentContainsPoint(2f, start, end, new Vector2(0f, -1f)));
            Assert.False(ALVETRO.Math.CircleSegmentContainsPoint(2f, start, end, new Vector2(0f, 2.5f)));

            // A square turned 45 degrees: |x| + |y| <= 1.
            Vector2 bottomLeft = new Vector2(0f, -1f), topLeft = new Vector2(-1f, 0f), topRight = new Vector2(0f, 1f);
            // The corners given imply the fourth at (1, 0); 0.4 + 0.4 = 0.8 is inside, 0.7 + 0.7 =
            // 1.4 is outside.
            Assert.True(ALVETRO.Math.IsPointInRectangle(bottomLeft, topLeft, topRight, new Vector2(0.4f, 0.4f)));
            Assert.False(ALVETRO.Math.IsPointInRectangle(bottomLeft, topLeft, topRight, new Vector2(0.7f, 0.7f)));
            // For the box (-1, -1) to (1, 1), the point (3, 0.5) has its x clamped to 1 and keeps
            // y, giving (1, 0.5).
            Assert.Equal(new Vector2(1f, 0.5f), ALVETRO.Math.GetNearestPointInPerimeter(new Vector2(3f, 0.5f), new Vector2(-1f, -1f), new Vector2(1f, 1f)));

            var history = new DropOutStack<int>(3);
            for (int i = 1; i <= 4; i++)
                history.Push(i);
            Assert.Equal(3, history.Count);
            // With a capacity of 3, pushing 1 to 4 drops the oldest (1), and Items lists the
            // newest first.
            Assert.Equal(new[] { 4, 3, 2 }, history.Items);
        }

        [Fact]
        public void Console_RunsATypedCommand_ListsHelp_ReportsUnknownAndWrongArguments()
        {
            GameFixture.Start(_saveFolder);
            // Startup may already have written lines, so the count is taken as a baseline.
            int start = CommandController.Scrollback.Count;

            Assert.Equal("", GameFixture.Type("currencyadd 0 5"));
            // The type argument 0 added the 5 to Exp, the name that currencylist prints next to 0.
            Assert.Equal(5, CurrencyController.GetCurrencyAmount(CurrencyType.Exp));
            Assert.Equal("Exp -- 0\n", GameFixture.Type("currencylist"));
            string help = GameFixture.Type("help");
            Assert.Contains("\ncurrencyadd <type:Int32> <amount:Int32> - adds the provided amount", help);
            Assert.Contains("\nhelp - lists every command", help);
            Assert.StartsWith("Unknown command 'nosuchcommand'", GameFixture.Type("nosuchcommand 1"));
            Assert.StartsWith("'currencyadd' takes 2 argument(s)", GameFixture.Type("currencyadd 0"));
            string wrongArgument = GameFixture.Type("currencyadd exp 5");
            Assert.StartsWith("Argument 'exp' is not a valid Int32 for 'type'", wrongArgument);
            // Each line typed and each answer is one line of the scrollback.
            Assert.Equal(11, CommandController.Scrollback.Count - start);
            // None of the failing commands changed the amount.
            Assert.Equal(5, CurrencyController.GetCurrencyAmount(CurrencyType.Exp));

            CommandLineView view = UnityEngine.Object.FindAnyObjectByType<CommandLineView>();
            Assert.EndsWith(wrongArgument, view.ScrollbackText);
            // The start sized the text from the shipped settings (12).
            view.SetFontSettings(10f, 14f, 3f);
            // With minimum 10, maximum 14 and step 3, 12 + 3 = 15 is clamped to 14; then 14 - 3 =
            // 11, and 11 - 3 = 8 is clamped to 10.
            view.IncreaseFontSize();
            Assert.Equal(14f, view.FontSize);
            view.DecreaseFontSize();
            Assert.Equal(11f, view.FontSize);
            view.DecreaseFontSize();
            Assert.Equal(10f, view.FontSize);

            // In the development build the console key shows the window, and Ctrl with the font key
            // enlarges its text.
            var settings = BaseSettings<MIVEREX.Debug.CommandLineBaseSettings, MIVEREX.Debug.CommandLineSettings>.Settings;
            // Reads the view's private window object, which starts hidden.
            GameObject window = GameFixture.Field<GameObject>(view, "window");
            Assert.False(window.activeSelf);
            PressKey(settings.ToggleKeyCode);
            Assert.True(view.IsVisible);
            Assert.True(window.activeSelf);
            UnityEngine.Input.StandInSetKey(KeyCode.LeftControl, true);
            // Control is still held, so the font key steps the size up from 10 to 13.
            PressKey(settings.FontSizeUpKeyCode);
            Assert.Equal(13f, view.FontSize);
        }

        /// <summary>
        /// Holds the key for exactly one frame, then releases it, so a later frame does not see it
        /// pressed again.
        /// </summary>
        private static void PressKey(KeyCode key)
        {
            UnityEngine.Input.StandInSetKey(key, true);
            Engine.Frame(FRAME);
            UnityEngine.Input.StandInSetKey(key, false);
        }
    }

    [Serializable]
    public class AlvetroTestSettings
    {
        /// <summary>
        /// Matches the "range" object inside "settings" in the JSON that the settings test writes.
        /// </summary>
        public MinMaxRange range;
    }

    /// <summary>
    /// Its type name is the name of the JSON file the settings test writes,
    /// AlvetroTestBaseSettings.json.
    /// </summary>
    public class AlvetroTestBaseSettings : BaseSettings<AlvetroTestBaseSettings, AlvetroTestSettings> { }
}
