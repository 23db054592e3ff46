using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic.MiniGames
{
	/// <summary>
	/// Fridge scene: the lighter dropped on the burner lights the flame and the door opens; the
	/// chess king inside is then taken with empty hands. Built from "fridge_lit" and "fridge_win".
	/// </summary>
	public class Fridge : BaseMiniGame
	{
		/// <summary>
		/// Last frame of fridge_anim, the open door.
		/// </summary>
		private const int DoorOpenFrame = 4;

		/// <summary>
		/// fridge_anim plays its 5 frames at 15 per second: 5 x 66 ms.
		/// </summary>
		private const int DoorOpenTime = 330;

		private WindowObject m_burner;
		private WindowObject m_flame;
		private WindowObject m_door;
		private WindowObject m_king;

		public Fridge(GameController controller, PlayerBase player, Vector2 startPosition)
			: base(controller, controller.CreateSprite("fridge_back", startPosition), player)
		{
			bool lit = Player.Data.ContainsKey("fridge_lit");

			m_burner = new WindowObject(this, controller.CreateSprite("fridge_burner", new Vector2(770, 800)));
			AddChild(m_burner);

			m_flame = new WindowObject(this, controller.CreateSprite("fridge_flame", new Vector2(870, 640)));
			m_flame.Visible = lit;
			AddChild(m_flame);

			// The door stands still on its closed or open frame; OpenDoor plays it once.
			m_door = new WindowObject(this, controller.CreateSprite("fridge_anim", new Vector2(970, 400)));
			m_door.Sprite.Pause();
			m_door.Sprite.Frame = lit ? DoorOpenFrame : 0;
			AddChild(m_door);

			m_king = new WindowObject(this, controller.CreateSprite("fridge_king", new Vector2(905, 260)));
			m_king.Visible = lit && !Player.Data.ContainsKey("fridge_win");
			AddChild(m_king);
		}

		public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
		{
			if (base.Touch(x, y, press, unpress, pointer))
				return true;

			if (Player.Data.ContainsKey("fridge_win"))
				return false;

			if (!Player.Data.ContainsKey("fridge_lit"))
			{
				if (unpress && m_burner.Sprite.HitTest(x, y) && Player.CurrentItem == "item_lighter")
				{
					LightFlame();
					return true;
				}
				return false;
			}

			if (unpress && m_king.Visible && m_king.Sprite.HitTest(x, y) && Player.CurrentItem == null)
			{
				CompleteGame(x, y);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Input stays off from the lighting until the door has opened, about 1000 ms plus DoorOpenTime.
		/// </summary>
		private void LightFlame()
		{
			Controlling = false;
			Player.Data["fridge_lit"] = true;
			Player.RemoveItem("item_lighter");
			m_flame.Visible = true;
			GameSound.PlaySound("fridge_flame");
			((GameController)Controller).AddAction(new SimpleAction(OpenDoor, 1000));
		}

		private void OpenDoor()
		{
			m_door.Sprite.Resume();
			GameSound.PlaySound("fridge_door");
			((GameController)Controller).AddAction(new SimpleAction(DoorOpened, DoorOpenTime));
		}

		private void DoorOpened()
		{
			m_door.Sprite.Pause();
			m_door.Sprite.Frame = DoorOpenFrame;
			m_king.Visible = true;
			Controlling = true;
		}

		private void CompleteGame(float x, float y)
		{
			Player.Data["fridge_win"] = true;
			m_king.Visible = false;
			Player.AddItem("item_king", x, y);
		}
	}
}
