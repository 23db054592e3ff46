/*
 * Runs the cage mini-game from flags in Player.Data. Until "cage_open" is set, the locked door is
 * drawn and every touch falls through. Once it is set, the closed door and, while "cage_win" is
 * unset, the magnet are drawn. Releasing on the magnet with no item selected sets "cage_win",
 * hides the magnet and gives the player "item_magnet".
 */
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic.MiniGames
{
	public class Cage : BaseMiniGame
	{
		WindowObject m_door;
		WindowObject m_magnet;

		public Cage(GameController controller, PlayerBase player, Vector2 startPosition)
			: base(controller, controller.CreateSprite("cage_back", startPosition), player)
		{

			if(player.Data.ContainsKey("cage_open"))
			{
				if(!Player.Data.ContainsKey("cage_win"))
				{
					m_magnet = new WindowObject(this, controller.CreateSprite("cage_magnet", new Vector2(224f + 512f, 302f + 241f)));
					AddChild(m_magnet);
				}

				m_door = new WindowObject(this, controller.CreateSprite("cage_door_closed", new Vector2(248f + 966f, 186f + 103f)));
			}
			else
			{
				m_door = new WindowObject(this, controller.CreateSprite("cage_door_locked", new Vector2(220f + 448f, 289f - 60f)));
			}
			AddChild(m_door);
		}

		public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
		{
			if(base.Touch(x, y, press, unpress, pointer))
			{	
				return true;
			}

			if(Player.Data.ContainsKey("cage_win"))
			{	
				return false;
			}

			if(!Player.Data.ContainsKey("cage_open"))
			{
				return false;
			}

			// m_magnet is only created when "cage_open" is set and "cage_win" is not, and these
			// are the only states that reach this check.
			if(unpress && m_magnet.Sprite.HitTest(x, y) && Player.CurrentItem == null)
			{	
				CompleteGame(x, y);
			}


			return false;
		}

		void CompleteGame(float x, float y)
		{
			Player.Data["cage_win"] = true;
			m_magnet.Visible = false;
			Player.AddItem("item_magnet", x, y);
		}
	}
}
