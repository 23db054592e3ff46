/*
 * Runs the lamp mini-game: releasing the lamp item over the scene lights it and reveals a razor,
 * which can then be picked up with empty hands. Progress is kept in Player.Data under lamp_put and
 * lamp_win, and the constructor restores the matching visuals.
 */
using static DORRATRO.BusinessLogic.DummyObject;
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic.MiniGames
{
	public class Lamp : BaseMiniGame
	{
		private WindowObject m_lampLight1;
		private WindowObject m_lampLight2;
		private WindowObject m_razor;
		private WindowObject m_lamp;

		public Lamp(GameController controller, PlayerBase player, Vector2 startPosition)
			: base(controller, controller.CreateSprite("lamp_back", startPosition), player)
		{
			m_lampLight1 = new WindowObject(this, controller.CreateSprite("lamp_back_light_1", new Vector2(38, 485)));
			m_lampLight1.Rotation = -90;
			m_lampLight2 = new WindowObject(this, controller.CreateSprite("lamp_back_light_2", new Vector2(30, 485)));

			if (!player.Data.ContainsKey("lamp_win"))
			{
				m_razor = new WindowObject(this, controller.CreateSprite("lamp_razor", new Vector2(47, 40)));
			}

			// Without a placed lamp, the lights and razor start hidden and a hidden lamp sprite is
			// prepared for PutLamp.
			if (Player.Data.ContainsKey("lamp_put"))
			{
				m_lampLight1.Visible = true;
				m_lampLight2.Visible = true;
			}
			else
			{
				m_lampLight1.Visible = false;
				m_lampLight2.Visible = false;
				m_razor.Visible = false;
				m_lamp = new WindowObject(this, controller.CreateSprite("lamp_lamp", new Vector2(438, 517)));
				m_lamp.Visible = false;
				AddChild(m_lamp);
			}

			AddChild(m_lampLight1);
			AddChild(m_lampLight2);
			if(m_razor != null)
				AddChild(m_razor);
		}

		public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
		{
			if (base.Touch(x, y, press, unpress, pointer))
				return true;

			if (Player.Data.ContainsKey("lamp_win"))
				return false;

			// Before the lamp is placed every touch is consumed; only releasing the lamp item over
			// the scene places it.
			if (!Player.Data.ContainsKey("lamp_put"))
			{
				if (unpress && Sprite.HitTest(x, y) && Player.CurrentItem == "item_lamp")
				{
					PutLamp();
				}
				return true;
			}

			if (unpress && m_razor.Sprite.HitTest(x, y) && Player.CurrentItem == null)
			{
				CompleteGame(x, y);
			}

			return false;
		}

		/// <summary>
		/// Records the win and gives the razor to the player at the touch point.
		/// </summary>
		private void CompleteGame(float x, float y)
		{
			Controlling = true;
			Player.Data["lamp_win"] = true;
			m_razor.Visible = false;
			Player.AddItem("item_razor", x, y);
		}

		private void PutLamp()
		{
			// Controlling stays false while the lights and razor fade in; LampLit sets it back
			// after 1000 ms and hides the lamp sprite, which shows only during that interval.
			Controlling = false;
			Player.Data["lamp_put"] = true;
			Player.RemoveItem("item_lamp");
			m_lamp.Visible = true;
			m_lampLight1.Visible = true;
			m_lampLight2.Visible = true;
			m_razor.Visible = true;
			m_lampLight1.Sprite.FadeIn(1000);
			m_lampLight2.Sprite.FadeIn(1000);
			m_razor.Sprite.FadeIn(800);
			GameSound.PlaySound("set");
			((GameController)Controller).AddAction(new SimpleAction(LampLit, 1000));
		}

		private void LampLit()
		{
			m_lamp.Visible = false;
			Controlling = true;
		}
	}
}
