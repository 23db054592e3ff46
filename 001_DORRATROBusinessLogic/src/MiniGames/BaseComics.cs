/*
 * Shows a full-screen comic: a background, optional side columns and text panels that appear one
 * after another over a screen blackout that fades in and out. The constructor scales and positions
 * the window and adds the picture children hidden. It then uses the controller's delayed actions
 * to schedule the picture fade-in and each text panel. Update moves the blackout level by elapsed
 * time, and Draw paints it before the window. Releasing a touch calls Remove, which fades
 * everything out, lowers the blackout and, after a delay, removes the window and raises OnClose.
 */
using System;
using System.Collections.Generic;
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic.MiniGames
{
    public class BaseComics : Window
    {
        public const int AppearDuration = 1000;
        public const int TextAppearDuration = 500;
        public const int TextDelay = 3000;

        /// <summary>
        /// Blackout state holds the current level, its change per millisecond and the milliseconds
        /// left. Blackout sets the last two and Update applies them.
        /// </summary>
        private float m_blackoutValue;
        private float m_blackoutVector;
        private int m_blackoutTimeLeft;
        private long m_lastUpdate;

        public event Action OnClose;

        /// <summary>
        /// Set by Remove so that text panels whose delayed action fires later are not added to a
        /// closing window.
        /// </summary>
        bool m_removed;

        public BaseComics(GameController controller, PlayerBase player, string preffix, Vector2 textPos, params string[] textSprites)
            : base(controller, new DummyObject.DummySprite(new Vector2(0,0), new Vector2(2730,1536)), WindowFlags.FullScreen)
        {
            m_lastUpdate = GameTime.Now;
            // The 2730x1536 sprite is scaled to fill the screen height, or the width if that
            // leaves a gap. On an 800x480 screen, for example, Scale is 480/1536 = 0.3125, giving
            // a width of about 853. That gives X = (800 - 853) / 2 ≈ -26.6 and Y = 0, so the
            // picture is centred horizontally and anchored to the bottom.
            Scale = Controller.ScreenHeight / Sprite.Size.Y;
            if (Sprite.Size.X * Scale < Controller.ScreenWidth)
                Scale = Controller.ScreenWidth / Sprite.Size.X;
            Position = new Vector2((Controller.ScreenWidth - Sprite.Size.X * Scale) / 2, Controller.ScreenHeight - Sprite.Size.Y * Scale);

            AddChild(new WindowObject(this, controller.CreateSprite(preffix + "_back", new Vector2(341, 0))));

            // The side column sprites at x 0 and 2389 are added only when 2048 scaled units do not
            // cover the screen width. At 0.3125 on an 800-wide screen, 640 < 800, so they are
            // added.
            if (2048 * Scale < Controller.ScreenWidth)
            {
                AddChild(new WindowObject(this, controller.CreateSprite(preffix + "_left_1", new Vector2(0, 0))));
                AddChild(new WindowObject(this, controller.CreateSprite(preffix + "_left_2", new Vector2(0, 512))));
                AddChild(new WindowObject(this, controller.CreateSprite(preffix + "_left_3", new Vector2(0, 1024))));

                AddChild(new WindowObject(this, controller.CreateSprite(preffix + "_right_1", new Vector2(2389, 0))));
                AddChild(new WindowObject(this, controller.CreateSprite(preffix + "_right_2", new Vector2(2389, 512))));
                AddChild(new WindowObject(this, controller.CreateSprite(preffix + "_right_3", new Vector2(2389, 1024))));
            }

            // Panel i is added and faded in at TextDelay * i + AppearDuration ms, so three panels
            // appear at 1000, 4000 and 7000 ms.
            for (int i = 0; i < textSprites.Length; i++)
            {
                var text = new WindowObject(this, controller.CreateSprite(textSprites[i], textPos));
                (Controller as GameController).AddAction(new SimpleAction(() =>
                    {
                        if (!m_removed)
                        {
                            AddChild(text);
                            text.Sprite.FadeIn(TextAppearDuration);
                        }
                    }, TextDelay * i + AppearDuration ));
            }
            // Only the children added so far are hidden. Text panels join later and fade in on
            // their own.
            foreach (var child in Children)
                child.Visible = false;

            // The blackout rises from 0 to 1 over the same second after which FadeIn shows the
            // pictures.
            Blackout(1, AppearDuration);
            (Controller as GameController).AddAction(new SimpleAction(FadeIn, AppearDuration));
            m_removed = false;
        }

        private void FadeIn()
        {
            foreach (var child in Children)
            {
                if (child != null)
                {
                    child.Visible = true;
                }
            }
            foreach (var child in Children)
            {
                if (child != null && child.Visible)
                {
                    child.Sprite.FadeIn(AppearDuration);
                }
            }
        }

        public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
        {
            if (Controlling)
            {
                if (unpress)
                {
                    Remove();
                }
            }
            return base.Touch(x, y, press, unpress, pointer);
        }

        public override void Remove()
        {
            // Cleared first so further touches no longer call Remove. The actual removal and
            // OnClose wait AppearDuration (1000 ms), which is longer than the 750 ms fades and the
            // 500 ms blackout, so the fade-out finishes first.
            Controlling = false;
            m_removed = true;
            (Controller as GameController).AddAction(new SimpleAction(() =>
                {
                    base.Remove();
                    if (OnClose != null)
                        OnClose();
                }, AppearDuration));

            Sprite.Fade(750);
            foreach (var child in Children)
            {
                if (child != null && child.Visible)
                {
                    child.Sprite.Fade(750);
                }
            }
            Blackout(0, TextAppearDuration);
        }

        protected void Blackout(float target, int time)
        {
            // The rate is per millisecond. Going from 1 to 0 over 500 ms gives -0.002, so a 16 ms
            // frame lowers the level by 0.032.
            m_blackoutVector = (target - m_blackoutValue) / time;
            m_blackoutTimeLeft = time;
        }

        public override bool Update()
        {
            if (!base.Update())
                return false;

            if (m_blackoutTimeLeft > 0)
            {
                int diff = (int)(GameTime.Now - m_lastUpdate);
                // Clamping to the remaining time makes the level stop at the target instead of
                // overshooting on a long frame.
                if (diff > m_blackoutTimeLeft)
                    diff = m_blackoutTimeLeft;
                m_blackoutTimeLeft -= diff;
                m_blackoutValue += m_blackoutVector * diff;
            }
            // Refreshed every call, even when no blackout is running, so a newly started blackout
            // measures time from the previous frame.
            m_lastUpdate = GameTime.Now;
            return true;
        }

        public override void Draw(object canvas)
        {
            (Controller as GameController).DrawBlackout(m_blackoutValue);
            // Drawn after the blackout so the window's pictures appear on top of it.
            base.Draw(canvas);
        }
    }
}
