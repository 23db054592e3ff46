/*
 * Builds the main menu: a background scaled to fill the screen, two eyes that glance around on a
 * random timer, hanging decorations that swing on a sine wave, and a set of buttons whose size and
 * position follow the visible part of the background. The constructor lays everything out once.
 * Update drives the eyes and the swinging every frame. The button handlers either change sound
 * state and flags in the player's Data dictionary, or queue dialogs through the controller.
 * Pressing play adds the scene, puts the menu back on top of it, fades every sprite of the menu
 * and then removes it. NextMusic hands music chaining to the first Scene or MainMenu found before
 * this window in the controller's window list, so only one owner restarts the track.
 */
using System;
using System.Collections.Generic;
using DORRATRO.BusinessLogic.MiniGames;
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic
{
    public partial class MainMenu : ElmeTro.UI.Window
    {
        /// <summary>
        /// Serves both as the fade length and removal delay after play is pressed, and as the hold
        /// time returned by the sideways and raised eye moves, in the same units as GameTime.Now.
        /// </summary>
        public const int FadeDuration = 500;
        /// <summary>
        /// Static, so the atlases are registered only by the first MainMenu ever built, and the
        /// text atlas uses that first player's system_lang.
        /// </summary>
        private static bool s_registered = false;
        private readonly PlayerBase m_player;
        private ButtonObject m_playButton;
        private ElmeTro.UI.WindowObject m_eyeLeft, m_eyeRight, m_eyesCap;
        private long m_nextEyeMovement;
        private DecorationObject[] m_decorations;
        private ButtonObject m_resetbutton, m_soundEnabledButton, m_soundDisabledButton;

        public MainMenu(GameController controller, PlayerBase player)
            : base(controller, new DummyObject.DummySprite(new Vector2(0, 0), new Vector2(2730, 1536)), WindowFlags.NoLockBackground)
        {
            if (!s_registered)
            {
                controller.RegisterSpriteAtlas("main_menu", 0);
                controller.RegisterSpriteAtlas("scene", GameSprite.GameTextureFlags.LargePlusNpot);
                controller.RegisterSpriteAtlas("text_" + player.Data["system_lang"], 0);
                controller.RegisterSpriteAtlas("comix_main", 0);
                s_registered = true;
            }
            m_player = player;

            // setup background
            Scale = controller.ScreenHeight / Sprite.Size.Y;
            if (Sprite.Size.X * Scale < Controller.ScreenWidth)
                Scale = Controller.ScreenWidth / Sprite.Size.X;
            Position = new Vector2((Controller.ScreenWidth - Sprite.Size.X * Scale) / 2, Controller.ScreenHeight - Sprite.Size.Y * Scale);

            // back sprite
            AddChild(new ElmeTro.UI.WindowObject(this, controller.CreateSprite("main_menu_back", new Vector2(341, 0))));

            // landscape sprites
            if (2048 * Scale < Controller.ScreenWidth)
            {
                AddChild(new ElmeTro.UI.WindowObject(this, controller.CreateSprite("main_menu_left_1", new Vector2(0, 0))));
                AddChild(new ElmeTro.UI.WindowObject(this, controller.CreateSprite("main_menu_left_2", new Vector2(0, 512))));
                AddChild(new ElmeTro.UI.WindowObject(this, controller.CreateSprite("main_menu_left_3", new Vector2(0, 1024))));
                AddChild(new ElmeTro.UI.WindowObject(this, controller.CreateSprite("main_menu_right_1", new Vector2(2389, 0))));
                AddChild(new ElmeTro.UI.WindowObject(this, controller.CreateSprite("main_menu_right_2", new Vector2(2389, 512))));
                AddChild(new ElmeTro.UI.WindowObject(this, controller.CreateSprite("main_menu_right_3", new Vector2(2389, 1024))));
            }
            
            // front sprites
            m_eyeLeft = new ElmeTro.UI.WindowObject(this, controller.CreateSprite("menu_eye_1", new Vector2(1319, 722)));
            // Centring the pivot keeps the eye targets used by the MoveEyes helpers relative to
            // the middle of each eye sprite.
            m_eyeLeft.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
            AddChild(m_eyeLeft);

            m_eyeRight = new ElmeTro.UI.WindowObject(this, controller.CreateSprite("menu_eye_2", new Vector2(1405, 722)));
            m_eyeRight.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
            AddChild(m_eyeRight);

            m_eyesCap = new ElmeTro.UI.WindowObject(this, controller.CreateSprite("menu_eyes_cap", new Vector2(1248, 600)));
            AddChild(m_eyesCap);

            // Arguments are position, rope sprite, rope step, number of rope pieces, figure
            // sprite, scale, phase shift for the swing and tint; each shadow entry is a slightly
            // offset copy of a lit entry, and list order becomes child order.
            DecorationObject[] decorations = new List<DecorationObject>()
            {
                // top decorations lighter
                new DecorationObject(controller, new Vector2(2166, -30), "decor_star_shadow_rope", 128, 2, "decor_star_shadow", 0.85f, 550, 0xffffff),
                new DecorationObject(controller, new Vector2(700, -30), "decor_star_shadow_rope", 128, 3, "decor_star_shadow", 1.25f, -150, 0xffffff),
                new DecorationObject(controller, new Vector2(2070, 00), "decor_star_shadow_rope", 128, 5, "decor_star_shadow", 1.45f, 1050, 0xffffff),
                new DecorationObject(controller, new Vector2(2436, -60), "decor_star_shadow_rope", 128, 5, "decor_star_shadow", 1.05f, -350, 0xffffff),
                new DecorationObject(controller, new Vector2(433, 0), "decor_star_shadow_rope", 128, 4, "decor_star_shadow", 2.05f, +150, 0xffffff),
                new DecorationObject(controller, new Vector2(2106, 0), "decor_star_rope", 128, 2, "decor_star", 0.80f, 500, 0xb0b0b0),
                new DecorationObject(controller, new Vector2(730, 0), "decor_star_rope", 128, 3, "decor_star", 1.20f, -200, 0xcccccc),
                new DecorationObject(controller, new Vector2(2010, 0), "decor_star_rope", 128, 5, "decor_star", 1.40f, 1000, 0xdddddd),
                new DecorationObject(controller, new Vector2(2336, -20), "decor_star_rope", 128, 5, "decor_star", 1.00f, -400, 0xbbbbbb),
                new DecorationObject(controller, new Vector2(533, -20), "decor_star_rope", 128, 4, "decor_star", 2.00f, +100, 0x999999),


                // top decorations darker
                new DecorationObject(controller, new Vector2(373, -60), "decor_moon_shadow_rope", 220, 3, "decor_moon_shadow", 1.05f, 350, 0xffffff),
                new DecorationObject(controller, new Vector2(68, 0), "decor_moon_shadow_rope", 220, 4, "decor_moon_shadow", 1.25f, -150, 0xffffff),
                new DecorationObject(controller, new Vector2(2277, -60), "decor_moon_shadow_rope", 220, 4, "decor_moon_shadow", 1.35f, 550, 0xffffff),
                new DecorationObject(controller, new Vector2(2662, -60), "decor_moon_shadow_rope", 220, 3, "decor_moon_shadow", 1.15f, 350, 0xffffff),
                new DecorationObject(controller, new Vector2(433, 0), "decor_moon_rope", 220, 3, "decor_moon", 1.0f, 300, 0xcccccc),
                new DecorationObject(controller, new Vector2(168, 0), "decor_moon_rope", 220, 4, "decor_moon", 1.2f, -100, 0x777777),
                new DecorationObject(controller, new Vector2(2217, -40), "decor_moon_rope", 220, 4, "decor_moon", 1.3f, 500, 0xbbbbbb),
                new DecorationObject(controller, new Vector2(2562, 0), "decor_moon_rope", 220, 3, "decor_moon", 1.1f, 300, 0x999999)
            }.ToArray();
            // Kept so Update can recompute each decoration's rotation every frame.
            m_decorations = decorations;

            foreach (DecorationObject decoration in decorations)
                AddChild(decoration);

            // play button
            string sizeSuffix = string.Empty;
            float button_scale;
            // Small screens size buttons by how much of the background width fits on screen;
            // others use the controller's ButtonScale.
            if (Controller.IsSmallScreen)
                button_scale = Controller.ScreenWidth / Sprite.Size.X;
            else button_scale = Controller.ButtonScale;
            // Low scales switch to pre-shrunk artwork instead of scaling down: 0.2 picks the
            // "_quarter" sprites and 0.4 the "_half" sprites, both drawn at 1; 0.8 snaps to 1; 1.1
            // or more is kept as is.
            if (button_scale < 0.275f)
            {
                button_scale = 1f;
                sizeSuffix = "_quarter";
            }
            else if (button_scale < 0.55f)
            {
                button_scale = 1f;
                sizeSuffix = "_half";
            }
            else if (button_scale < 1.1f)
                button_scale = 1f;

            // calculate real bounds (even if window not intersect with screen edges)
            float screenSideW = Controller.ScreenWidth / Scale;
            float leftSideButton = Sprite.Size.X / 2f - screenSideW / 2f;
            float rightSideButton = Sprite.Size.X / 2f + screenSideW / 2f;
            // When the scale came from the height, this is the bottom edge: 768 + 768/(2*0.5) =
            // 1536.
            float anchor = Sprite.Size.Y / 2f + Controller.ScreenHeight / (2f * Scale);

            // The shadow is added before the button and shares its anchor and pivot, so it sits
            // under it.
            AddChild(new ElmeTro.UI.WindowObject(this, controller.CreateSprite("play_button_shadow", new Vector2(Sprite.Size.X / 2, anchor))) { Sprite = { PivotShift = new Vector2(0.5f, 1.15f) } });
            // Dividing by the window Scale cancels the parent's scaling, leaving the button at
            // button_scale on screen.
            m_playButton = new ButtonObject(this, controller.CreateSprite("play_button" + sizeSuffix, new Vector2(Sprite.Size.X / 2, anchor))) { Sprite = { PivotShift = new Vector2(0.5f, 1.15f) }, Scale = button_scale / Scale };
            m_playButton.OnPress += HandlePlayPress;
            AddChild(m_playButton);

            // Reset is offered only when volatile_first_start is present and true; the cast throws
            // if the stored value is not a bool.
            if (m_player.Data.ContainsKey("volatile_first_start") && (bool)m_player.Data["volatile_first_start"])
            {
                m_resetbutton = new ButtonObject(this, controller.CreateSprite("reset_button" + sizeSuffix, new Vector2(leftSideButton + screenSideW/5, anchor - 150)))
                {
                    Sprite = { PivotShift = new Vector2(0.5f, 0.5f) },
                    Scale = button_scale / Scale,
                    ClickSound = "reset"
                };
                m_resetbutton.OnPress += HandleResetPress;
                AddChild(m_resetbutton);
            }
            // Restore and exit share one spot; restore wins when both flags are set, and either
            // one is hidden unless volatile_first_start is true.
            if (m_player.Data.ContainsKey("system_restore") && (bool)m_player.Data["system_restore"])
            {
                ButtonObject restoreButton = new ButtonObject(this, controller.CreateSprite("restore_button" + sizeSuffix, new Vector2(rightSideButton - screenSideW / 5, anchor - 150)))
                {
                    Visible = m_player.Data.ContainsKey("volatile_first_start") && (bool)m_player.Data["volatile_first_start"],
                    Sprite = { PivotShift = new Vector2(0.5f, 0.5f) },
                    Scale = button_scale / Scale
                };
                restoreButton.OnPress += HandleRestorePress;
                AddChild(restoreButton);
            }
            else if (m_player.Data.ContainsKey("system_exit") && (bool)m_player.Data["system_exit"])
            {
                ButtonObject exitButton = new ButtonObject(this, controller.CreateSprite("exit_button" + sizeSuffix, new Vector2(rightSideButton - screenSideW / 5, anchor - 150)))
                {
                    Visible = m_player.Data.ContainsKey("volatile_first_start") && (bool)m_player.Data["volatile_first_start"],
                    Sprite = { PivotShift = new Vector2(0.5f, 0.5f) },
                    Scale = button_scale / Scale
                };
                exitButton.OnPress += HandleExitPress;
                AddChild(exitButton);
            }

            // sound setup
            m_soundEnabledButton = new ButtonObject(this, controller.CreateSprite("sound_button_enabled" + sizeSuffix, new Vector2(rightSideButton - 100, anchor - 152)))
            {
                // A missing volatile_sound key counts as sound on.
                Visible = (!m_player.Data.ContainsKey("volatile_sound") || (bool)m_player.Data["volatile_sound"] == true),
                Sprite = { PivotShift = new Vector2(0.5f, 0.5f) },
                Scale = button_scale / Scale
            };
            m_soundEnabledButton.OnPress += HandleSoundPress;
            AddChild(m_soundEnabledButton);
            m_soundDisabledButton = new ButtonObject(this, controller.CreateSprite("sound_button_disabled" + sizeSuffix, new Vector2(rightSideButton - 100, anchor - 152)))
            {
                // Exactly one of the two sound buttons is visible at a time; HandleSoundPress
                // swaps them.
                Visible = !m_soundEnabledButton.Visible,
                Sprite = { PivotShift = new Vector2(0.5f, 0.5f) },
                Scale = button_scale / Scale
            };
            m_soundDisabledButton.OnPress += HandleSoundPress;
            AddChild(m_soundDisabledButton);

            // social media setup
            ButtonObject facebookButton = new ButtonObject(this, controller.CreateSprite("facebook_button" + sizeSuffix, new Vector2(leftSideButton + 100, anchor - 152)))
            {
                Sprite = { PivotShift = new Vector2(0.5f, 0.5f) },
                Scale = button_scale / Scale
            };
            facebookButton.OnPress += HandleFacebookPress;
            AddChild(facebookButton);

            // The first glance comes 1000 after the menu is built.
            m_nextEyeMovement = GameTime.Now + 1000;

            ((GameController)Controller).ShowUI(300);

            // Starts the music chain, or passes the request to an earlier Scene or MainMenu
            // window.
            NextMusic(null);
        }

        #region routines

        /// <summary>
        /// Walks the window list from the start: reaching this menu first means no earlier owner,
        /// so it plays music_game with itself as the end callback and the track keeps chaining;
        /// finding a Scene or another MainMenu first forwards the request there and stops.
        /// </summary>
        public void NextMusic(string last)
        {
            foreach (var window in ((GameController)Controller).Windows.List)
            {
                if (window == this)
                    break;
                else if (window is Scene)
                {
                    ((Scene)window).NextMusic(last);
                    return;
                }
                else if (window is MainMenu)
                {
                    ((MainMenu)window).NextMusic(last);
                    return;
                }
            }
            GameSound.PlayMusic("music_game", NextMusic);
        }

        #endregion

        #region handlers

        void HandlePlayPress(ButtonObject button)
        {
            // ShowScene adds the scene and then this menu again, so the menu sits above the scene
            // during the fade; Remove is queued for FadeDuration so the scene shows once the fade
            // ends.
            ShowScene(this);
            // The menu, now above the scene, fades out with input off and then leaves.
            Controlling = false;
            FadeChildren(this);
            ((GameController)Controller).AddAction(new SimpleAction(Remove, FadeDuration));
        }

        /// <summary>
        /// Fades every sprite below the given object, so the decorations' ropes fade too.
        /// </summary>
        private static void FadeChildren(WindowObject parent)
        {
            foreach (WindowObject child in parent.Children)
            {
                // Depth-first, so nested children such as rope pieces inside a DecorationObject
                // fade along with their parent.
                child.Sprite.Fade(FadeDuration);
                FadeChildren(child);
            }
        }

        /// <summary>
        /// The dialog is created through a queued action with delay 1 rather than directly in the
        /// press handler; player data is cleared only when the dialog reports a click.
        /// </summary>
        void HandleResetPress(ButtonObject button)
        {
            ((GameController)Controller).AddAction(new SimpleAction(() =>
            {
                GameDialog dialog = new GameDialog((GameController)Controller, m_player, "reset", "continue_button");
                dialog.OnClick += (object sender, EventArgs e) =>
                {
                    m_player.Clear();
                };
                Controller.Windows.Add(dialog);
            }, 1));
        }
        
        void HandleSoundPress(ButtonObject button)
        {
            // Sound and music always toggle together; stopping passes nulls to PlayMusic, and
            // restarting plays music_game directly with NextMusic as the callback.
            GameSound.SoundEnabled = !GameSound.SoundEnabled;
            GameSound.MusicEnabled = GameSound.SoundEnabled;
            m_soundEnabledButton.Visible = GameSound.SoundEnabled;
            m_soundDisabledButton.Visible = !GameSound.SoundEnabled;
            if (!GameSound.MusicEnabled)
                ElmeTro.Utility.GameSound.PlayMusic(null, null);
            else ElmeTro.Utility.GameSound.PlayMusic("music_game", NextMusic);
            // Both flags are written back so the constructor's Visible checks and later reads see
            // the new state.
            m_player.Data["volatile_sound"] = GameSound.SoundEnabled;
            m_player.Data["volatile_music"] = GameSound.MusicEnabled;
        }
        
        void HandleFacebookPress(ButtonObject button)
        {
            // Only records the request in player data; nothing here opens anything.
            m_player.Data["goto_facebook"] = true;
        }

        /// <summary>
        /// Same deferred-dialog pattern as reset; a click starts a "restore" purchase through the
        /// controller.
        /// </summary>
        void HandleRestorePress(ButtonObject button)
        {
            ((GameController)Controller).AddAction(new SimpleAction(() =>
            {
                GameDialog dialog = new GameDialog((GameController)Controller, m_player, "restore", "continue_button");
                dialog.OnClick += (object sender, EventArgs e) =>
                {
                    ((GameController)Controller).MakePurchase("restore", null);
                };
                Controller.Windows.Add(dialog);
            }, 1));
        }

        void HandleExitPress(ButtonObject button)
        {
            // Only flags the request in player data.
            m_player.Data["exit"] = true;
        }
        
        private void ShowScene(Window caller)
        {
            // Adding the caller after the scene places the menu above it for the fade-out.
            Controller.Windows.Add(Scene.LoadScene((GameController)Controller, "main.xml", m_player));
            Controller.Windows.Add(caller);
            ((GameController)Controller).ShowUI(FadeDuration);
        }

        #endregion

        #region update

        public override bool Update()
        {
            // The key works as a one-shot signal: it is removed before music is restarted, so it
            // fires once per set.
            if (m_player.Data.ContainsKey("continue_music"))
            {
                m_player.Data.Remove("continue_music");
                this.NextMusic(null);
            }

            // eyes movement
            if (GameTime.Now > m_nextEyeMovement)
                MoveEyes();

            // rotate decorations
            for (int i = 0; i < m_decorations.Length; ++i)
            {
                // Each decoration swings on its own phase: a sin of time/400 plus RotateShift,
                // amplitude 0.3, multiplied by the decoration's scale, so the 2.05 star swings up
                // to 0.615 and the 0.85 one up to 0.255.
                float rotation = (float)Math.Sin((GameTime.Now / 400f + m_decorations[i].RotateShift)) * 0.3f;
                m_decorations[i].Rotation = rotation * m_decorations[i].Scale;
            }

            return base.Update();
        }
        
        #endregion

        #region eyes movement

        private void MoveEyes()
        {
            // Any result above 3, whatever the bound convention of GetRandomInt, falls to the
            // centring move.
            int random = ElmeTro.Utility.Utils.GetRandomInt(0, 5);
            int nextMove = 0;
            switch (random)
            {
                case 0: nextMove = MoveEyesRight(); break;
                case 1: nextMove = MoveEyesLeft(); break;
                case 2: nextMove = MoveEyesTop(); break;
                case 3: nextMove = MoveEyesHill(); break;
                case 4:
                default: nextMove = MoveEyesCenter(); break;
            }
            // Total wait is the move's hold time plus 1000..2000; e.g. MoveEyesTop returns 1500,
            // so with 1200 the next glance comes 2700 later.
            nextMove += ElmeTro.Utility.Utils.GetRandomInt(1000, 2000);
            m_nextEyeMovement = GameTime.Now + nextMove;
        }

        /// <summary>
        /// Looking right moves the left eye 11 and the right eye 28 from their rest spots (1319 and
        /// 1405), over a random 100..300.
        /// </summary>
        private int MoveEyesRight()
        {
            int timeMove = ElmeTro.Utility.Utils.GetRandomInt(100, 300);
            m_eyeLeft.Move(new Vector2(1330, 722), timeMove);
            m_eyeRight.Move(new Vector2(1433, 722), timeMove);
            return FadeDuration;
        }

        /// <summary>
        /// Mirror of the right glance: the left eye moves 28 and the right eye 11 toward smaller x.
        /// </summary>
        private int MoveEyesLeft()
        {
            int timeMove = ElmeTro.Utility.Utils.GetRandomInt(100, 300);
            m_eyeLeft.Move(new Vector2(1291, 722), timeMove);
            m_eyeRight.Move(new Vector2(1394, 722), timeMove);
            return FadeDuration;
        }

        /// <summary>
        /// Raises both eyes 40 above rest over 200..300.
        /// </summary>
        private int MoveEyesHill()
        {
            int timeMove = ElmeTro.Utility.Utils.GetRandomInt(200, 300);
            m_eyeLeft.Move(new Vector2(1319, 682), timeMove);
            m_eyeRight.Move(new Vector2(1405, 682), timeMove);
            return FadeDuration;
        }

        /// <summary>
        /// Raises both eyes 20 above rest over a fixed 300 and holds longer, 1500.
        /// </summary>
        private int MoveEyesTop()
        {
            m_eyeLeft.Move(new Vector2(1319, 702), 300);
            m_eyeRight.Move(new Vector2(1405, 702), 300);
            return 1500;
        }

        /// <summary>
        /// Returns both eyes to the rest positions set in the constructor.
        /// </summary>
        private int MoveEyesCenter()
        {
            m_eyeLeft.Move(new Vector2(1319, 722), 200);
            m_eyeRight.Move(new Vector2(1405, 722), 200);
            return 1500;
        }

        #endregion

        #region private classes

        /// <summary>
        /// A hanging ornament: split rope pieces chained below one another and the figure at the
        /// end; its dummy sprite is step wide and step*split tall, and MainMenu.Update rotates it
        /// as a whole about its position.
        /// </summary>
        private class DecorationObject : ElmeTro.UI.Window
        {
            private readonly ElmeTro.UI.WindowObject m_figure;
            /// <summary>
            /// Phase offset added to time/400 inside the sine in MainMenu.Update, so ornaments do
            /// not swing in step.
            /// </summary>
            private readonly int m_rotateShift;
            public DecorationObject(ElmeTro.UI.IWindowController controller, ElmeTro.Utility.Vector2 position, string spriteName, int step, int split, string figureSprite, float scale, int rotateShift, int color)
                : base(controller, new DummyObject.DummySprite(position, new ElmeTro.Utility.Vector2(step, step * split)))
            {
                m_rotateShift = rotateShift;

                ElmeTro.Utility.Vector2 shift = new Vector2(0, 0);
                Scale = scale;
                for (int i = 0; i < split; ++i)
                {
                    ElmeTro.UI.WindowObject window = new ElmeTro.UI.WindowObject(this, ((GameController)controller).CreateSprite(spriteName, new Vector2(0, 0)));
                    // Each piece's pivot Y moves by a further -(step-1)/step, so neighbours
                    // overlap by one unit; with step 128 and split 2 the pieces get 0 and
                    // -127/128.
                    window.Sprite.PivotShift = new Vector2(0.5f, -shift.Y / step);
                    window.Sprite.ColorTint(color);
                    AddChild(window);
                    shift.Y += (step - 1);
                }
                m_figure = new ElmeTro.UI.WindowObject(this, ((GameController)controller).CreateSprite(figureSprite, new Vector2(0, 0)));
                // The figure goes after the last rope piece; with step 128 and split 2, shift.Y is
                // 254, giving pivot Y -254/128.
                m_figure.Sprite.PivotShift = new Vector2(0.5f, -shift.Y / step);
                m_figure.Sprite.ColorTint(color);
                AddChild(m_figure);
            }

            /// <summary>
            /// Read by MainMenu.Update for the swing phase.
            /// </summary>
            public int RotateShift { get { return m_rotateShift; } }
        }
        
        #endregion
    }
}
