using System;
using DORRATRO.BusinessLogic;
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic.MiniGames
{
    /// <summary>
    /// A base mini game. This class handles a couple of things including "animating" the window in and out
    /// and as well as handling the blackout to make it behave as a popup
    /// </summary>
    public abstract class BaseMiniGame : Window
	{
		#region Constructor
        /// <summary>
        /// The amount of miliseconds it will take to trigger the pop out of the window
        /// </summary>
        public const int AppearDuration = 300;
		
		private readonly PlayerBase m_player;
        /// <summary>
        /// A window that appears when at a certain level
        /// </summary>
        /// <param name="controller">The controller</param>
        /// <param name="player"></param>
        /// <param name="sprite">The sprite to use</param>
        protected BaseMiniGame(GameController controller, SpriteBase sprite, PlayerBase player)
            : this(controller, sprite, player, true, true, false)
        {
        }

        /// <summary>
        /// A window that appears when at a certain level
        /// </summary>
        /// <param name="controller">The controller</param>
        /// <param name="player"></param>
        /// <param name="sprite">The sprite to use</param>
        protected BaseMiniGame(GameController controller, SpriteBase sprite, PlayerBase player, bool useBlackOut, bool animate, bool useHelp)
            : base(controller, sprite, useHelp ? WindowFlags.ShowCloseButton | WindowFlags.ShowHelpButton : WindowFlags.ShowCloseButton)
		{
            m_player = player;
			float newscale = controller.ScreenScale;
            Scale = 0.01f;
            m_blackoutValue = 0;
            m_useBlackout = useBlackOut;
            m_animate = animate;

            if (useBlackOut)
            {
                // m_useBlackout and m_blackoutValue are set above because Blackout reads both.
                // Starting from 0, the dim rises to 0.5 over 150 ms, which is about 0.0033 per
                // millisecond.
                Blackout(0.5f, 150);
            }
            m_lastUpdate = GameTime.Now;
            
            m_maxScale = newscale;

            // If the window at screen scale is taller than the space between the paddings, shrink
            // it to fit, rounded down to one decimal so the rounding below cannot grow it again.
            // For example, with a screen of 800, paddings of 50 and 50 and a sprite 1000 tall,
            // the scale becomes 700 / 1000 = 0.7, and with a sprite 900 tall 0.77 becomes 0.7.
            if (m_maxScale * Sprite.Size.Y > Controller.ScreenHeight - Controller.TopPadding - Controller.BottomPadding)
            {
                m_maxScale = (float)Math.Floor((Controller.ScreenHeight-Controller.TopPadding - Controller.BottomPadding) / Sprite.Size.Y * 10) / 10.0f;
            }

            // The scale is rounded to one decimal, so 0.74 becomes 0.7 and 0.76 becomes 0.8.
            m_maxScale = (float)Math.Round(m_maxScale * 10) / 10.0f;

            // The window is never enlarged beyond its sprite's native size.
            if (m_maxScale > 1) m_maxScale = 1;

            if (Position.X == 0 && Position.Y == 0)
            {
                // With no position set yet, the window starts centred horizontally and one full
                // scaled height above the top edge, so it slides in from off screen.
                Position = new Vector2((Controller.ScreenWidth - (Sprite.Size.X * m_maxScale)) / 2, (-Sprite.Size.Y * m_maxScale));
            }

            // Remove slides the window back to this position when it closes.
            m_startPosition = Position;

            if (animate)
            {
                sprite.FadeIn(75);
                Realign();
                // Realign and ScaleTo both run over AppearDuration, so the slide and the growth
                // finish together.
                this.ScaleTo(m_maxScale,AppearDuration);
            }
            else
            {
                Scale = m_maxScale;
            }
            // Handle buttons sizes
            string buttonSuffix = string.Empty;
            float btnScale = Controller.ButtonScale;


            // Small button scales switch to a smaller button asset drawn at scale 1. Below 0.275
            // the quarter asset is used and below 0.55 the half asset. Scales from 0.55 up to 1.1
            // use the full asset at 1, and scales of 1.1 or more are kept as they are.
            if (btnScale < (float).275)
            {
                btnScale = 1;
                buttonSuffix = "_quarter";
            }
            else if (btnScale < (float).55)
            {
                btnScale = 1;
                buttonSuffix = "_half";
            }
            else if (btnScale < (float)1.1)
            {
                btnScale = 1;
            }

            // Close button
            if ((Flags & WindowFlags.ShowCloseButton) == WindowFlags.ShowCloseButton)
            {                
                // The position is in the window sprite's coordinates, so the button sits near the
                // top-right corner.
                m_closeButton = new ButtonObject(this, controller.CreateSprite("close_button" + buttonSuffix, 
                    new Vector2(Sprite.Size.X - 72, 46)));
                m_closeButton.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
                // The button is scaled along with the window, so dividing by m_maxScale keeps its
                // on-screen size at btnScale. For example, a window scale of 0.5 gives a button
                // scale of 2.
                m_closeButton.Scale = btnScale / m_maxScale;
                m_closeButton.ClickSound = "close_window";
                m_closeButton.OnPress += track =>
                {
                    Remove();
                };

                AddChild(m_closeButton);
            }

            // Adding a help button
            if (Player.Data.ContainsKey("system_purchases") && (bool)Player.Data["system_purchases"] && ((Flags & WindowFlags.ShowHelpButton) == WindowFlags.ShowHelpButton))
            {
                var helpButtonSprite = controller.CreateSprite("help_button" + buttonSuffix,
                    new Vector2(72, 46));
                m_helpButton = new ButtonObject(this, helpButtonSprite);
                m_helpButton.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
                m_helpButton.Scale = btnScale / m_maxScale;
                // The help call is queued as an action instead of being run inside the press
                // handler.
                m_helpButton.OnPress += e =>
                {
                   ((GameController) Controller).AddAction(new SimpleAction(CallHelp, 1));
                };
                AddChild(m_helpButton);
            }

            GameSound.PlaySound("open_window");
        }

        public PlayerBase Player
        {
            get
            {
                return m_player;
            }
        }

	    /// <summary>
	    /// Returns whether the help button should be visible
	    /// </summary>
	    /// <param name="purchaseId"></param>
	    /// <returns></returns>
	    protected virtual bool IsHelpVisible(out string purchaseId)
	    {
			purchaseId = string.Empty;
		    return false;
	    }

	    private void CallHelp()
	    {
		    string purchaseId;
			// Visibility is checked again because it may have changed since the button was shown.
			if (!IsHelpVisible(out purchaseId)) return;
            GameDialog dialog = new GameDialog(((GameController)Controller), Player, "skip", "continue_button");
			dialog.OnClick += (e, t) =>
			{
                ((GameController)Controller).MakePurchase(purchaseId, CompletePurchase);
			};
			Controller.Windows.Add(dialog);
	    }

	    private void CompletePurchase(bool success)
	    {
		    if (success)
		    {
				// OnHelp runs only after a purchase succeeds.
				OnHelp();
		    }
	    }

		protected virtual void OnHelp()
        {
        }
        #endregion

        /// <summary>
        /// Moves the window to the center of the screen
        /// </summary>
        #region Helpers
        public virtual void Realign()
        {
            // The target position uses m_maxScale, so the window lands where its final size will
            // be centred.
            if (Sprite.Size.Y * Scale <= Controller.ScreenHeight - Controller.TopPadding - Controller.BottomPadding)
            {
                Move(
                    new Vector2(
                        (Controller.ScreenWidth - (Sprite.Size.X * m_maxScale)) / 2,
                        (Controller.ScreenHeight - Controller.BottomPadding - Controller.TopPadding - (Sprite.Size.Y * m_maxScale)) / 2 + Controller.TopPadding), AppearDuration);
            }
                
        }


        private float m_blackoutValue;
        private float m_blackoutVector;
        private int m_blackoutTimeLeft;
        private bool m_useBlackout;
        private bool m_animate;

        protected void Blackout(float target, int time)
        {
            if (m_useBlackout)
            {
                m_blackoutVector = (target - m_blackoutValue) / time;
                m_blackoutTimeLeft = time;
            }
        }

        #endregion

        /// <summary>
        /// Updates the mini game
        /// </summary>
        /// <returns>A bool indicating if the update was successful</returns>
        #region Methods
        public override bool Update()
        {
            if (!base.Update())
            {
                return false;
            }
            // Help visibility is refreshed on every update.
            if (m_helpButton != null)
            {
                string purchaseId;
                m_helpButton.Visible = IsHelpVisible(out purchaseId);
            }
            if (m_useBlackout && m_blackoutTimeLeft > 0)
            {
                // The elapsed time is clamped to the time left, so the dim stops exactly at its
                // target.
                int timeLapse = (int)(GameTime.Now - m_lastUpdate);
                if (timeLapse > m_blackoutTimeLeft)
                {
                    timeLapse = m_blackoutTimeLeft;
                }
                m_blackoutTimeLeft -= timeLapse;
                m_blackoutValue += m_blackoutVector * timeLapse;
            }
            // This is updated even when no dim is running, so a later Blackout does not count the
            // idle time.
            m_lastUpdate = GameTime.Now;

            return true;
        }
        // The close button needs to be on top
        public override void AddChild(WindowObject child)
        {
            base.AddChild(child);
            // Re-adding the buttons after any other child is meant to keep them drawn above it.
            if (m_closeButton != child && m_closeButton != null) base.AddChild(m_closeButton);
            if (m_helpButton != child && m_helpButton != null) base.AddChild(m_helpButton);
        }

        public override void Draw(object canvas)
        {
            // The dim is drawn before the window, so it darkens only what is behind it.
            if (m_useBlackout)
            {
                ((GameController)Controller).DrawBlackout(m_blackoutValue);
            }
            base.Draw(canvas);
        }

        /// <summary>
        /// Removes the window from the game
        /// </summary>
        public override void Remove()
        {
            // Immediately no longer controlling
            Controlling = false;
            if (m_animate)
            {
                ((GameController) Controller).AddAction(new SimpleAction(base.Remove, AppearDuration));
                Move(m_startPosition, AppearDuration);
                Sprite.Fade(225);
                foreach (WindowObject child in Children)
                {
                    if (child != null && child.Visible)
                    {
                        child.Sprite.Fade(225);
                    }
                }
                this.ScaleTo(.01f,AppearDuration);
            }
            else
            {
                base.Remove();
            }
            
            if (m_useBlackout)
            {
                // The dim fades back to 0 over 150 ms.
                Blackout(0, 150);
            }
        }

        #endregion

        private Vector2 m_startPosition;

        private long m_lastUpdate;
        private float m_maxScale;

        private ButtonObject m_closeButton;
        private ButtonObject m_helpButton;
    }
}
