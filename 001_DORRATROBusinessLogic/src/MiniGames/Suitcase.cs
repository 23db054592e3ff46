/*
 * Runs the suitcase mini-game: releasing the key item over the case plays a timed sequence that
 * ends with the lock shown open. Each step schedules the next through SimpleAction or a Move
 * callback, from OpenCase through MoveKey, AnimateKey and OpenLock to CompleteGame, with
 * Controlling false from OpenCase until CompleteGame. A case already won keeps only the open lock.
 */
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic.MiniGames
{
	public partial class Suitcase : BaseMiniGame
	{
		private WindowObject m_lockOpen;
		private WindowObject m_lockClosed;
		private WindowObject m_keyMoving;
		private WindowObject m_keyAnim;

		public Suitcase(GameController controller, PlayerBase player, Vector2 startPosition)
			: base(controller, controller.CreateSprite("lock_suitcase_back", startPosition), player)
		{
			m_lockOpen = new WindowObject(this, controller.CreateSprite("suitcase_unlock", new Vector2(517, 22)));
			AddChild(m_lockOpen);

			// A won case stops here, so the closed lock and key are never created and Touch
			// returns before it would use them.
			if (Player.Data.ContainsKey("suitcase_win"))
				return;

			m_lockClosed = new WindowObject(this, controller.CreateSprite("suitcase_lock", new Vector2(511, 363)));
			AddChild(m_lockClosed);
			m_lockOpen.Visible = false;

			m_keyMoving = new WindowObject(this, controller.CreateSprite("key_cursor", new Vector2(-54, 859)));
			m_keyMoving.Visible = false;
			AddChild(m_keyMoving);
		}

		public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
		{
			if (base.Touch(x, y, press, unpress, pointer))
				return true;

			if (Player.Data.ContainsKey("suitcase_win"))
				return false;

			if (unpress && Sprite.HitTest(x, y) && Player.CurrentItem == "item_key")
			{
				OpenCase();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Shows the key at its start point, waits AppearDuration, then MoveKey slides it to (-14,
		/// 659) over another AppearDuration.
		/// </summary>
		private void OpenCase()
		{
			Controlling = false;
			Player.RemoveItem("item_key");
			m_keyMoving.Visible = true;
			GameSound.PlaySound("set");
			((GameController)Controller).AddAction(new SimpleAction(MoveKey, AppearDuration));
		}

		private void MoveKey()
		{
			m_keyMoving.Move(new Vector2(-14, 659), AppearDuration, AnimateKey);
		}

		/// <summary>
		/// The moving key fades out as the key animation is added; 500 ms later OpenLock pauses
		/// that animation on its current frame, and CompleteGame follows after AppearDuration.
		/// </summary>
		private void AnimateKey()
		{
			m_keyMoving.Sprite.Fade(100);
			m_keyAnim = new WindowObject(this, ((GameController)Controller).CreateSprite("suitcase_key", new Vector2(-51, 622)));
			AddChild(m_keyAnim);
			GameSound.PlaySound("open_suitcase");
			((GameController)Controller).AddAction(new SimpleAction(OpenLock, 500));
		}

		private void OpenLock()
		{
			m_keyAnim.Sprite.Pause();
			((GameController)Controller).AddAction(new SimpleAction(CompleteGame, AppearDuration));

		}

		/// <summary>
		/// The lock shows open, as a reopened won suitcase does, and input comes back on.
		/// </summary>
		private void CompleteGame()
		{
			Player.Data["suitcase_win"] = true;
			m_keyAnim.Visible = false;
			m_lockClosed.Visible = false;
			m_lockOpen.Visible = true;
			Controlling = true;
		}
	}
}
