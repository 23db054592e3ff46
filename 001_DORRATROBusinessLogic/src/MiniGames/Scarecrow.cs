/*
 * Shows a magnet on the scarecrow once "scarecrow_win" is in the player's data. Until then,
 * releasing a touch on the scene's back while holding "item_magnet_03" takes the item away, sets
 * that flag and shows the magnet, which the constructor also shows for a game already won.
 */
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic.MiniGames
{
	/// <summary>
	/// Scarecrow scene: dropping "item_magnet_03" on it sets "scarecrow_win", which makes the scene
	/// show the medallion.
	/// </summary>
	public class Scarecrow : BaseMiniGame
	{
		private WindowObject m_magnet;

		public Scarecrow(GameController controller, PlayerBase player, Vector2 startPosition)
			: base(controller, controller.CreateSprite("scarecrow_back", startPosition), player)
		{
			m_magnet = new WindowObject(this, controller.CreateSprite("scarecrow_magnet", new Vector2(900, 420)));
			m_magnet.Visible = Player.Data.ContainsKey("scarecrow_win");
			AddChild(m_magnet);
		}

		public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
		{
			if (base.Touch(x, y, press, unpress, pointer))
				return true;

			// Once won, a touch no child takes goes unhandled, so the magnet cannot be placed a
			// second time.
			if (Player.Data.ContainsKey("scarecrow_win"))
				return false;

			if (unpress && Sprite.HitTest(x, y) && Player.CurrentItem == "item_magnet_03")
			{
				CompleteGame();
				return true;
			}
			return false;
		}

		private void CompleteGame()
		{
			Player.Data["scarecrow_win"] = true;
			Player.RemoveItem("item_magnet_03");
			m_magnet.Visible = true;
			GameSound.PlaySound("set");
		}
	}
}
