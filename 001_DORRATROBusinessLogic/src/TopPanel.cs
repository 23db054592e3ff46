/*
 * Draws the top bar with a menu button and reserves its height as the controller's TopPadding. The
 * button shows only while a Scene is the sole window, and pressing it removes that Scene. Hide and
 * Show slide the bar above the screen or onto it.
 */
using System.Collections.Generic;
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic
{
    public class TopPanel : Window
    {
        private const float PanelSize = 77;

		private ButtonObject m_menuButton;

		private bool m_buttonVisible;

		public TopPanel(GameController controller)
            : base(controller, controller.CreateSprite("top_panel", new Vector2(0, 0)),
                   WindowFlags.Border)
        {
			// Panel height in screen pixels, e.g. 77 at ScreenScale 2 gives 154. The bar starts at
			// that negative offset, off-screen, until Show moves it down.
			controller.TopPadding = (int)(PanelSize * Controller.ScreenScale);
			Position = new Vector2(0, -Controller.TopPadding);
			string sizeSuffix = string.Empty;
			// Picks a pre-sized asset for small scales, drawn at scale 1: below 0.275 the quarter
			// sprite, below 0.55 the half sprite, below 1.1 the full one. From 1.1 up the full
			// sprite is scaled. For example 0.4 picks _half at scale 1.
			float buttonScale = Controller.ButtonScale;
			if (buttonScale < 0.275f)
			{
				buttonScale = 1f;
				sizeSuffix = "_quarter";
			}
			else if (buttonScale < 0.55f)
			{
				buttonScale = 1f;
				sizeSuffix = "_half";
			}
			else if (buttonScale < 1.1f)
			{
				buttonScale = 1f;
			}
			// Anchored at the panel's right edge with a right-side pivot; dividing by the panel's
			// Scale makes the final size buttonScale.
			m_menuButton = new ButtonObject(this, controller.CreateSprite("menu_button" + sizeSuffix, new Vector2(Sprite.Size.X, 0)));
			m_menuButton.Sprite.PivotShift = new Vector2(1, 0);
			m_menuButton.Scale = buttonScale / Scale;
			m_menuButton.OnPress += HandleOnPress;
			AddChild(m_menuButton);
			m_buttonVisible = true;
        }

		/// <summary>
		/// Removes only the first Scene in the window list.
		/// </summary>
		public void HandleOnPress(ButtonObject button)
		{
			for (int i = 0; i < Controller.Windows.Count; i++)
			{
				if (Controller.Windows[i] is Scene)
				{
					Controller.Windows[i].Remove();
					return;
				}
			}
		}

		public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
		{
			if (base.Touch(x, y, press, unpress, pointer))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// When the button's visibility should change, fades it in or out over 300 and enables it
		/// only while visible.
		/// </summary>
		public override bool Update()
		{
			bool result = base.Update();
			bool buttonVisible = Controller.Windows.Count == 1 && Controller.Windows[0] is Scene;
			if (buttonVisible != m_buttonVisible)
			{
				if (buttonVisible)
					m_menuButton.Sprite.FadeIn(300);
				else
					m_menuButton.Sprite.Fade(300);
				m_buttonVisible = buttonVisible;
				m_menuButton.Enabled = m_buttonVisible;
			}
			return result;
		}

		public void Hide(int time)
        {
			Move(new Vector2(0, -Controller.TopPadding), time, null);
        }

        public void Show(int time)
        {
			Move(new Vector2(0, 0), time, null);
        }

    }
}
