using System;
using System.IO;
using DORRATRO.BusinessLogic;
using DORRATRO.Code;
using ElmeTro.UI;
using ElmeTro.Utility;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Input;
using TK = OpenTK.Graphics.OpenGL;

namespace DORRATRO
{
    /// <summary>
    /// Opens the game window and joins the game to it: GL, sound, saved progress, the controller
    /// and the input.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The toolkit's end stops its X11 input thread, or the process outlives the window.
            using (Toolkit.Init())
            using (GameWindow window = new GameWindow(1280, 720, GraphicsMode.Default, "DORRATRO"))
            {
                DesktopController controller = Start(window);
                window.RenderFrame += (sender, e) => DrawFrame(window, controller);
                window.Run(60);
            }
            GameSound.Deinit();
        }

        /// <summary>
        /// Starts the game in a window whose GL context is current, loads the saved progress and
        /// routes the window's mouse and keys to the controller.
        /// </summary>
        public static DesktopController Start(GameWindow window)
        {
            ElmeTro.OpenGL.GL.Init(window.Width, window.Height);
            if (!GameSound.Valid && GameSound.Init(Path.Combine(DesktopController.DataPath, "sounds")))
            {
                GameSound.SoundEnabled = true;
                GameSound.MusicEnabled = true;
            }

            SettingsWrapper settings = new SettingsWrapper();
            PlayerBase player = new PlayerBase();
            string[] items = new string[0];
            if (settings.Values != null)
            {
                foreach (var pair in settings.Values)
                {
                    if (pair.Key == DesktopController.ItemsKey)
                    {
                        items = (string[])pair.Value;
                    }
                    else
                    {
                        player.Data[pair.Key] = pair.Value;
                    }
                }
            }
            player.Data["system_lang"] = "en";
            player.Data["system_exit"] = true;
            player.Data["system_restore"] = false;
            player.Data["system_purchases"] = true;
            player.Data["volatile_first_start"] = true;

            DesktopController controller = new DesktopController(window, player, settings);
            // Items go back after the controller exists, so the item panel shows them.
            foreach (string item in items)
            {
                player.AddItem(item, 0, 0);
            }

            window.MouseDown += (sender, e) =>
            {
                if (e.Button == MouseButton.Left)
                {
                    controller.OnTouch(e.X, e.Y, true, false, 0);
                }
            };
            window.MouseMove += (sender, e) =>
            {
                if (e.Mouse.LeftButton == ButtonState.Pressed)
                {
                    controller.OnTouch(e.X, e.Y, false, false, 0);
                }
            };
            window.MouseUp += (sender, e) =>
            {
                if (e.Button == MouseButton.Left)
                {
                    controller.OnTouch(e.X, e.Y, false, true, 0);
                }
            };
            window.KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    controller.OnKey((int)InputKeys.BackM, false);
                }
                else if (e.Key == Key.Space)
                {
                    controller.OnKey((int)InputKeys.ZoomM, false);
                }
            };
            return controller;
        }

        public static void DrawFrame(GameWindow window, DesktopController controller)
        {
            TK.GL.ClearColor(0, 0, 0, 1);
            TK.GL.Clear(TK.ClearBufferMask.ColorBufferBit);
            controller.OnDraw(null);
            window.SwapBuffers();
        }
    }
}
