using System;
using System.IO;
using System.Reflection;
using System.Threading;
using DORRATRO.BusinessLogic;
using ElmeTro.UI;
using ElmeTro.Utility;
using GameWindow = OpenTK.GameWindow;
using OpenTK.Graphics;
using Xunit;

namespace DORRATRO.Tests
{
    /// <summary>
    /// Every test that starts the program shares this collection: they run one after another, and
    /// the sound thread that the program starts ends with them.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameCollection>, IDisposable
    {
        public void Dispose()
        {
            GameSound.Deinit();
        }
    }

    /// <summary>
    /// The real program in one real window for the whole run: each Game starts the program anew on
    /// it, as Program does, and plays it with touches, keys and frames in real time.
    /// </summary>
    public class Game
    {
        private static GameWindow s_window;

        public readonly DesktopController Controller;

        /// <summary>
        /// Starts the program; unless keepSave, from no saved progress.
        /// </summary>
        public Game(bool keepSave = false)
        {
            string save = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "DORRATRO"), "settings.bin");
            if (!keepSave && File.Exists(save))
            {
                File.Delete(save);
            }
            if (s_window == null || !s_window.Exists)
            {
                s_window = new GameWindow(1280, 720, GraphicsMode.Default, "DORRATRO");
                s_window.Visible = true;
            }
            Controller = Program.Start(s_window);
            Frames(100);
        }

        public PlayerBase Player
        {
            get { return Controller.Player; }
        }

        public bool WindowExists
        {
            get { return s_window.Exists; }
        }

        /// <summary>
        /// Runs frames for ms of real time.
        /// </summary>
        public void Frames(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            do
            {
                s_window.ProcessEvents();
                if (s_window.Exists)
                {
                    Program.DrawFrame(s_window, Controller);
                }
                Thread.Sleep(10);
            } while (DateTime.Now < end);
        }

        public void Tap(float x, float y, int wait = 400)
        {
            Controller.OnTouch(x, y, true, false, 0);
            Frames(30);
            Controller.OnTouch(x, y, false, true, 0);
            Frames(wait);
        }

        public void Tap(Vector2 point, int wait = 400)
        {
            Tap(point.X, point.Y, wait);
        }

        /// <summary>
        /// Taps the middle of an object's sprite.
        /// </summary>
        public void Tap(WindowObject target, int wait = 400)
        {
            Tap(Center(target), wait);
        }

        /// <summary>
        /// The middle of the sprite as drawn: turned about its position by its rotation.
        /// </summary>
        public static Vector2 Center(WindowObject target)
        {
            SpriteBase sprite = target.Sprite;
            return sprite.Position + (sprite.GetPoint(0.5f, 0.5f) - sprite.Position).Rotated(sprite.Rotation);
        }

        public void Drag(Vector2 from, Vector2 to, int wait = 400)
        {
            Controller.OnTouch(from.X, from.Y, true, false, 0);
            Frames(30);
            for (int i = 1; i <= 4; i++)
            {
                Vector2 point = from + (to - from) * (i / 4f);
                Controller.OnTouch(point.X, point.Y, false, false, 0);
                Frames(20);
            }
            Controller.OnTouch(to.X, to.Y, false, true, 0);
            Frames(wait);
        }

        public void Key(InputKeys key, int wait = 400)
        {
            Controller.OnKey((int)key, false);
            Frames(wait);
        }

        /// <summary>
        /// The topmost window of a type, or null.
        /// </summary>
        public T Top<T>() where T : WindowObject
        {
            for (int i = Controller.Windows.Count - 1; i >= 0; i--)
            {
                if (Controller.Windows[i] is T)
                {
                    return (T)Controller.Windows[i];
                }
            }
            return null;
        }

        /// <summary>
        /// A fresh game in the room, with the items and flags that earlier puzzles would give.
        /// </summary>
        public static Game InRoom(string[] items, params string[] flags)
        {
            Game game = new Game();
            foreach (string item in items)
            {
                game.Player.AddItem(item, 0, 0);
            }
            foreach (string flag in flags)
            {
                game.Player.Data[flag] = true;
            }
            game.EnterRoom();
            return game;
        }

        /// <summary>
        /// From the menu into the room, past the intro comic of a new game.
        /// </summary>
        public Scene EnterRoom()
        {
            MainMenu menu = Top<MainMenu>();
            Tap(Field<WindowObject>(menu, "m_playButton"), 1200);
            if (Top<DORRATRO.BusinessLogic.MiniGames.BaseComics>() != null)
            {
                Frames(1200);
                Tap(640, 360, 1600);
            }
            Assert.Null(Top<MainMenu>());
            return Top<Scene>();
        }

        /// <summary>
        /// Opens the puzzle behind a tap zone of the room, given in background units.
        /// </summary>
        public T Open<T>(float x, float y) where T : WindowObject
        {
            Scene scene = Top<Scene>();
            Tap(scene.Sprite.GetPoint(x / scene.Sprite.Size.X, y / scene.Sprite.Size.Y), 600);
            T window = Top<T>();
            Assert.NotNull(window);
            return window;
        }

        /// <summary>
        /// The screen point of a point in a window's own units, once it has finished appearing.
        /// </summary>
        public static Vector2 Local(WindowObject window, float x, float y)
        {
            return window.Sprite.GetPoint(x / window.Sprite.Size.X, y / window.Sprite.Size.Y);
        }

        public static Vector2 Local(WindowObject window, Vector2 point)
        {
            return Local(window, point.X, point.Y);
        }

        /// <summary>
        /// Runs frames until the condition holds (animations and queued actions take frames, which
        /// come slower on a busy machine), for at most ms; returns whether it holds.
        /// </summary>
        public bool FramesUntil(Func<bool> condition, int ms = 8000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!condition() && DateTime.Now < end)
            {
                Frames(20);
            }
            return condition();
        }

        /// <summary>
        /// Closes the item panel when it is open, so it covers no puzzle.
        /// </summary>
        public void MinimizeItemPanel()
        {
            if (!Field<bool>(Field<Inventory>(Controller, "m_inventory"), "m_minimized"))
            {
                Key(InputKeys.ZoomM, 600);
            }
        }

        /// <summary>
        /// Opens the item panel when it is minimized, then drags the item out of it and drops it
        /// on the screen point, read once the panel is open (a puzzle realigns to it).
        /// </summary>
        public void DropItem(string item, Func<Vector2> target, int wait = 600)
        {
            Inventory inventory = Field<Inventory>(Controller, "m_inventory");
            if (Field<bool>(inventory, "m_minimized"))
            {
                Key(InputKeys.ZoomM);
            }
            foreach (object icon in Field<System.Collections.IList>(inventory, "m_items"))
            {
                WindowObject iconObject = (WindowObject)icon;
                if (Field<string>(iconObject, "m_id") == item)
                {
                    Drag(Center(iconObject), target(), wait);
                    return;
                }
            }
            throw new InvalidOperationException("No " + item + " in the item panel");
        }

        /// <summary>
        /// Reads a private field, to find where a piece lies; the play itself goes through
        /// touches.
        /// </summary>
        public static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                {
                    return (T)field.GetValue(owner);
                }
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }
    }
}
