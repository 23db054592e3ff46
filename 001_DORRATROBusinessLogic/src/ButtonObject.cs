/*
 * Turns a sprite-backed window into a push button. A release inside the sprite while the button is
 * enabled plays ClickSound and shrinks the button to 95% and back. OnPress is raised only after
 * both scale steps have finished.
 */
using System;
using ElmeTro.Utility;
using ElmeTro.UI;

namespace DORRATRO.BusinessLogic
{
	public class ButtonObject : WindowObject
	{
		private bool m_enabled;
		
		private float m_actualScale;
		/// <summary>
		/// True from the first release until the scale-back finishes. While it is set, further
		/// releases are still consumed but start no new bounce and fire no second OnPress.
		/// </summary>
		private bool m_scaling;

		private string m_clickSound;
		
		public event Action<ButtonObject> OnPress;

		public ButtonObject(WindowObject parent, SpriteBase sprite) : base(parent, sprite)
		{
			m_enabled = true;
			m_clickSound = "button";
		}

		public bool Enabled
		{
			get
			{
				return m_enabled;
			}
			set
			{
				m_enabled = value;
			}
		}

		public string ClickSound
		{
			get
			{
				return m_clickSound;
			}
			set
			{
				m_clickSound = value;
			}
		}

		public override bool Touch (float x, float y, bool press, bool unpress, int pointer)
		{
			if (m_enabled && Sprite.HitTest(x, y))
			{
				if (unpress && !m_scaling) 
				{
					m_scaling = true;
					m_actualScale = Scale;
					ScaleTo (m_actualScale * 0.95f, 100, ButtonPressed);
					GameSound.PlaySound(m_clickSound);
				}
				return true;
			}
			return false;
		}

		private void ButtonPressed()
		{
			ScaleTo (m_actualScale, 100, () => 
			{
				m_scaling = false;
				if (OnPress != null)
				{
					OnPress(this);
				}
			});
		}
	}
}
