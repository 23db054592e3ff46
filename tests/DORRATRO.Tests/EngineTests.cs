/*
 * Checks the engine behaviour the game rests on, using the real Window, WindowObject, GameSprite,
 * SimpleAction, PlayerBase and GameSound classes. They run around small helpers: a fixed 1280 x
 * 720 Controller, DummySprite boxes, and Recorder and CountingSprite subclasses that count touches
 * and draws. Tweens and SimpleAction go by GameTime, so Wait sleeps and then refreshes it. Wave
 * builds an in-memory WAV file used by the LoadWave tests here and by the duration check in
 * SoundTests. Parallel test runs are turned off for the whole assembly, so tests touching static
 * GameTime and GameSound state never overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DORRATRO.BusinessLogic;
using ElmeTro.OpenGL;
using ElmeTro.UI;
using ElmeTro.Utility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DORRATRO.Tests
{
    /// <summary>
    /// The engine rules the game rests on, through the real engine classes and the game's own
    /// DummySprite.
    /// </summary>
    public class EngineTests
    {
        /// <summary>
        /// Minimal IWindowController with a fixed 1280 x 720 screen, unit button scale, settable
        /// ScreenScale and paddings, and its own window list.
        /// </summary>
        private class Controller : IWindowController
        {
            /// <summary>
            /// The list belongs to each Controller instance, so windows added in one test never
            /// show up in another.
            /// </summary>
            private readonly WindowObjectArray m_windows = new WindowObjectArray(4);
            public int ScreenWidth { get { return 1280; } }
            public int ScreenHeight { get { return 720; } }
            public float ScreenScale { get; set; } = 1f;
            public float ButtonScale { get { return 1f; } }
            public bool IsSmallScreen { get { return false; } }
            public int TopPadding { get; set; }
            public int BottomPadding { get; set; }
            public WindowObjectArray Windows { get { return m_windows; } }
        }

        /// <summary>
        /// Box gives a plain DummySprite at (x, y), w wide and h high; the touch and transform
        /// tests hit-test against these bounds.
        /// </summary>
        private static SpriteBase Box(float x, float y, float w, float h)
        {
            return new DummyObject.DummySprite(new Vector2(x, y), new Vector2(w, h));
        }

        /// <summary>
        /// Counts every touch it receives and answers with Takes, so a test can make a child accept
        /// or refuse.
        /// </summary>
        private class Recorder : WindowObject
        {
            public int Touches;
            public bool Takes = true;
            public Recorder(WindowObject parent, SpriteBase sprite) : base(parent, sprite) { }
            public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
            {
                Touches++;
                return Takes;
            }
        }

        private static void Wait(int ms)
        {
            // Sleeping alone is not enough: GameTime.UpdateNow follows so time-based code sees the
            // elapsed interval.
            Thread.Sleep(ms);
            GameTime.UpdateNow();
        }

        [Fact]
        public void TouchGoesToTheTopVisibleHitChildAndNothingWhileNotControlling()
        {
            Window window = new Window(new Controller(), Box(0, 0, 500, 500));
            Recorder below = new Recorder(window, Box(0, 0, 100, 100));
            Recorder above = new Recorder(window, Box(50, 50, 100, 100));
            Recorder hidden = new Recorder(window, Box(0, 0, 500, 500)) { Visible = false };
            window.AddChild(below);
            window.AddChild(above);
            window.AddChild(hidden);
            // Update runs first, so the children's sprites carry their screen positions before any
            // hit test.
            window.Update();

            // (60, 60) lies inside below (0..100), above (50..150) and the hidden box. The
            // last-added visible hit child, above, takes the touch.
            Assert.True(window.Touch(60, 60, true, false, 0));
            Assert.Equal(1, above.Touches);
            Assert.Equal(0, below.Touches);
            Assert.Equal(0, hidden.Touches);

            // A hit child that refuses passes the touch on to the one beneath.
            above.Takes = false;
            Assert.True(window.Touch(60, 60, true, false, 0));
            Assert.Equal(1, below.Touches);

            // Missing every child is not taken; re-adding moves a child on top.
            Assert.False(window.Touch(300, 300, true, false, 0));
            above.Takes = true;
            // below was only refused to before. Re-added, it is on top and takes the touch, while
            // above stays at 2 from its earlier refusal because the touch never reached it.
            window.AddChild(below);
            window.Touch(60, 60, true, false, 0);
            Assert.Equal(2, below.Touches);
            Assert.Equal(2, above.Touches);

            window.Controlling = false;
            // With Controlling off, the window still reports the touch as taken but passes it to
            // no child, so below stays at 2.
            Assert.True(window.Touch(60, 60, true, false, 0));
            Assert.Equal(2, below.Touches);
        }

        /// <summary>
        /// Counts Draw calls in place of drawing, so the draw test can see which sprites were asked
        /// to draw.
        /// </summary>
        private class CountingSprite : DummyObject.DummySprite
        {
            public int Draws;
            public CountingSprite() : base(new Vector2(0, 0), new Vector2(10, 10)) { }
            public override void Draw(object canvas)
            {
                Draws++;
            }
        }

        [Fact]
        public void AHiddenObjectDrawsItsVisibleChildrenButNotItself()
        {
            CountingSprite parentSprite = new CountingSprite(), shownSprite = new CountingSprite(), hiddenSprite = new CountingSprite();
            WindowObject parent = new WindowObject(null, parentSprite) { Visible = false };
            parent.AddChild(new WindowObject(parent, shownSprite));
            parent.AddChild(new WindowObject(parent, hiddenSprite) { Visible = false });
            // A null canvas reaches only the counting sprites. The expected counts are hidden
            // parent 0, visible child 1 and hidden child 0.
            parent.Draw(null);
            Assert.Equal(new[] { 0, 1, 0 }, new[] { parentSprite.Draws, shownSprite.Draws, hiddenSprite.Draws });
        }

        [Fact]
        public void TweensReachTheirTargetAndCallBackOnce()
        {
            // Time is refreshed before the tweens start, so their start matches the current
            // GameTime.
            GameTime.UpdateNow();
            WindowObject item = new WindowObject(null, Box(0, 0, 10, 10));
            int moved = 0, turned = 0, scaled = 0;
            // Move, Rotate and ScaleTo run together over 100 each, and each callback counts its
            // completions.
            item.Move(new Vector2(100, 50), 100, () => moved++);
            item.Rotate(90, 100, () => turned++);
            item.ScaleTo(2, 100, () => scaled++);
            Wait(50);
            item.Update();
            // After about 50 the move is part way, so X lies strictly between its start 0 and its
            // target 100.
            Assert.InRange(item.Position.X, 1, 99);
            Assert.Equal(0, moved);
            // A position set during the move shifts the rest of it, as a steered magnet.
            item.Position = item.Position + new Vector2(10, 0);
            Wait(80);
            item.Update();
            // The second Update shows that callbacks do not fire again once finished. The end X is
            // 110: the target 100 plus the 10 shift.
            item.Update();
            Assert.Equal(110, item.Position.X);
            Assert.Equal(50, item.Position.Y);
            Assert.Equal(90, item.Rotation);
            Assert.Equal(2, item.Scale);
            Assert.Equal(new[] { 1, 1, 1 }, new[] { moved, turned, scaled });

            // A zero time acts at once.
            item.Move(new Vector2(7, 8), 0, () => moved++);
            Assert.Equal(7, item.Position.X);
            Assert.Equal(2, moved);
        }

        [Fact]
        public void ChildScreenTransformFollowsAScaledMovedParent()
        {
            Window window = new Window(new Controller(), Box(100, 200, 1000, 1000));
            window.Scale = 0.5f;
            WindowObject child = new WindowObject(window, Box(40, 60, 20, 20));
            child.Scale = 2f;
            window.AddChild(child);
            window.Update();
            // The window at (100, 200) with scale 0.5 places the child's (40, 60) at 100 + 20 =
            // 120 and 200 + 30 = 230. Scale 0.5 times 2 gives 1, so the 20-pixel box spans x
            // 120..140 and 125 hits while 145 misses.
            Assert.Equal(120, child.Sprite.Position.X);
            Assert.Equal(230, child.Sprite.Position.Y);
            Assert.Equal(1f, child.Sprite.Scale);
            Assert.True(child.Sprite.HitTest(125, 235));
            Assert.False(child.Sprite.HitTest(145, 235));

            window.Rotation = 90;
            window.Update();
            // Turned 90 degrees, the child's scaled offset (20, 30) becomes (-30, 20), giving (70,
            // 220).
            Assert.Equal(70, child.Sprite.Position.X, 3);
            Assert.Equal(220, child.Sprite.Position.Y, 3);
            Assert.Equal(90, child.Sprite.Rotation);
        }

        [Fact]
        public void ATurnedSpriteIsHitWhereItIsDrawn()
        {
            // 100 x 20, turned 90 degrees about its left middle at (200, 200): drawn over x 190..210,
            // y 200..300.
            Texture texture = new Texture(100, 20, true, new byte[4], 1, 1);
            Animation animation = new Animation(0, new SpriteAtlas(texture, new[] { new Rectangle(0, 0, 100, 20) }), 0, 100, 20, 0, 0);
            GameSprite sprite = new GameSprite(new Dictionary<int, Animation> { { 0, animation } }, 0, new Vector2(200, 200));
            sprite.PivotShift = new Vector2(0, 0.5f);
            sprite.Rotation = 90;
            // (205, 280) lies in the drawn band x 190..210, y 200..300, while (280, 200) would be
            // inside only if the sprite were unturned, at x 200..300, y 190..210.
            Assert.True(sprite.HitTest(205, 280));
            Assert.False(sprite.HitTest(280, 200));
        }

        [Fact]
        public void AWindowInsideAnotherIsAtItsParentsScaleUnlessItSetsItsOwn()
        {
            Controller controller = new Controller { ScreenScale = 0.625f };
            Window top = new Window(controller, Box(0, 0, 100, 100));
            Window inner = new Window(controller, Box(0, 0, 10, 10));
            Window scaled = new Window(controller, Box(0, 0, 10, 10));
            scaled.Scale = 0.75f;
            top.AddChild(inner);
            top.AddChild(scaled);
            top.Update();
            // The top window takes the controller's 0.625, and inner, with no scale of its own,
            // draws at 0.625 as well. scaled multiplies in its 0.75: 0.46875.
            Assert.Equal(0.625f, top.Sprite.Scale);
            Assert.Equal(0.625f, inner.Sprite.Scale);
            Assert.Equal(0.75f * 0.625f, scaled.Sprite.Scale, 5);
        }

        [Fact]
        public void WindowsReAddedMoveOnTopAndRemoveLeavesTheList()
        {
            Controller controller = new Controller();
            Window first = new Window(controller, Box(0, 0, 1, 1));
            Window second = new Window(controller, Box(0, 0, 1, 1));
            controller.Windows.Add(first);
            controller.Windows.Add(second);
            controller.Windows.Add(first);
            // Adding first again keeps the count at 2 and moves first to index 1, the top.
            Assert.Equal(2, controller.Windows.Count);
            Assert.Same(first, controller.Windows[1]);
            // Remove takes the window off its controller's list, leaving second alone at index 0.
            first.Remove();
            Assert.Equal(1, controller.Windows.Count);
            Assert.Same(second, controller.Windows[0]);
            // ShowCloseButton makes a window modal, while Background does not.
            Assert.True(new Window(controller, Box(0, 0, 1, 1), WindowFlags.ShowCloseButton).Modal);
            Assert.False(new Window(controller, Box(0, 0, 1, 1), WindowFlags.Background).Modal);
        }

        [Fact]
        public void SimpleActionExpiresAfterItsDelay()
        {
            GameTime.UpdateNow();
            // With a delay of 60, the action is not expired at once but is after 80 of waiting.
            SimpleAction action = new SimpleAction(() => { }, 60);
            Assert.False(action.IsExpired());
            Wait(80);
            Assert.True(action.IsExpired());
        }

        [Fact]
        public void PlayerVersionCountsEveryDataChange()
        {
            PlayerBase player = new PlayerBase();
            player.Data["a"] = true;
            player.Data["a"] = false;
            player.Data.Remove("a");
            player.Data.Remove("missing");
            // Set, overwrite and removal of a present key each count, giving 3, while removing a
            // missing key leaves Version unchanged.
            Assert.Equal(3, player.Version);
        }

        /// <summary>
        /// Builds a RIFF WAVE image in memory: a 16-byte fmt chunk, a LIST chunk whose 4-byte body
        /// is only INFO, then the data chunk, little-endian through BinaryWriter.
        /// </summary>
        internal static byte[] Wave(short format, short channels, int rate, short blockAlign, short bits, byte[] data)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            // Writing a char array emits its raw ASCII bytes with no length prefix, unlike
            // Write(string).
            writer.Write("RIFF".ToCharArray());
            writer.Write(36 + 8 + data.Length);
            writer.Write("WAVEfmt ".ToCharArray());
            writer.Write(16);
            writer.Write(format);
            writer.Write(channels);
            writer.Write(rate);
            // Byte rate is the sample rate times the block align.
            writer.Write(rate * blockAlign);
            writer.Write(blockAlign);
            writer.Write(bits);
            // The LIST chunk sits between fmt and data, so a reader must skip a chunk it does not
            // use to reach data.
            writer.Write("LIST".ToCharArray());
            writer.Write(4);
            writer.Write("INFO".ToCharArray());
            writer.Write("data".ToCharArray());
            writer.Write(data.Length);
            writer.Write(data);
            return stream.ToArray();
        }

        [Fact]
        public void LoadWaveReadsPcmAndDecodesMsAdpcm()
        {
            int channels, bits, rate, format;
            byte[] pcm = { 1, 2, 3, 4 };
            // PCM, format 1, comes back byte for byte with its header values.
            byte[] read = GameSound.LoadWave(new MemoryStream(Wave(1, 1, 22050, 2, 16, pcm)), out channels, out bits, out rate, out format);
            Assert.Equal(pcm, read);
            Assert.Equal(new[] { 1, 16, 22050, 1 }, new[] { channels, bits, rate, format });

            // One mono block: predictor 0, delta 16, samples 100 then 200, one byte of nibbles
            // 1 and 0xF (-1). Predictor 0 keeps the last sample: 200 + 16 = 216, then the delta
            // falls to its floor 16: 216 - 16 = 200.
            byte[] adpcm = { 0, 16, 0, 200, 0, 100, 0, 0x1F };
            // Format 2 is MS ADPCM; block align 8 makes the 8-byte array a single block at 4 bits
            // per sample.
            read = GameSound.LoadWave(new MemoryStream(Wave(2, 1, 22050, 8, 4, adpcm)), out channels, out bits, out rate, out format);
            short[] samples = new short[read.Length / 2];
            // The decoded bytes are read back as 16-bit samples, and the two header samples come
            // first, oldest first: 100, then 200.
            Buffer.BlockCopy(read, 0, samples, 0, read.Length);
            Assert.Equal(new short[] { 100, 200, 216, 200 }, samples);
        }

        [Fact]
        public void LoadWaveRefusesAFileWithoutData()
        {
            int channels, bits, rate, format;
            // A data chunk of zero bytes is refused with NotSupportedException.
            Assert.Throws<NotSupportedException>(() => GameSound.LoadWave(new MemoryStream(Wave(1, 1, 22050, 2, 16, new byte[0])), out channels, out bits, out rate, out format));
        }
    }

    /// <summary>
    /// The sound engine on the real OpenAL device, in the collection whose end stops it.
    /// </summary>
    [Collection("Game")]
    public class SoundTests
    {
        [Fact]
        public void SoundPlaysAgainAfterDeinitAndTimesMsAdpcmByItsDecodedSamples()
        {
            // This test needs the real OpenAL device and the sounds folder under
            // DesktopController.DataPath.
            string sounds = Path.Combine(DORRATRO.DesktopController.DataPath, "sounds");
            // The engine is initialised only when no earlier test left it running, so the
            // following Deinit always acts on a valid engine.
            if (!GameSound.Valid)
            {
                Assert.True(GameSound.Init(sounds));
            }
            GameSound.Deinit();
            Assert.True(GameSound.Init(sounds));
            GameSound.SoundEnabled = true;
            GameSound.MusicEnabled = true;
            string played = null;
            // The music callback may come later, so its name is polled every 20 ms for up to 5
            // seconds.
            GameSound.PlayMusic("button", name => played = name);
            DateTime end = DateTime.Now.AddSeconds(5);
            while (played == null && DateTime.Now < end)
            {
                Thread.Sleep(20);
            }
            Assert.Equal("button", played);

            // One mono block of 256 bytes decodes to 2 + 249 * 2 = 500 16-bit samples: 62 ms at
            // 8000 Hz.
            string file = Path.GetTempFileName();
            // The 7-byte mono block header leaves 249 bytes of nibbles. 500 samples at 8000 Hz
            // last 62.5 ms, and Duration reports 62.
            File.WriteAllBytes(file, EngineTests.Wave(2, 1, 8000, 256, 4, new byte[256]));
            Assert.Equal(62, new GameSound.ALSound(file).Duration);
        }
    }
}
