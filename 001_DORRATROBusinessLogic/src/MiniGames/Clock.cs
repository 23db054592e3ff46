/*
 * Runs the clock mini-game, whose progress lives in Player.Data flags. The player first puts
 * "item_arrow" onto the face to show the hour hand, and may put "item_gear" into the mechanism.
 * Then, with no item selected, they turn the hands by tapping or dragging. CheckWin saves the time
 * after every release and, once the gear is in and the time matches, plays the opening animation
 * and sets "clock_open". A later tap on the revealed lighter sets "clock_win" and gives
 * "item_lighter".
 */
using System;
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic.MiniGames
{
	public class Clock : BaseMiniGame
	{
		WindowObject m_gear1;
		WindowObject m_gear2;
		WindowObject m_gear3;
		WindowObject m_axle;
		WindowObject m_arrow1;
		WindowObject m_arrow2;
		WindowObject m_box;
		WindowObject m_lighter;

		/// <summary>
		/// Kept in 0..59 and 0..11 by UpdateArrows, though a drag step can push them out of range
		/// until it normalizes them; saved to Player.Data by CheckWin and read back in the
		/// constructor.
		/// </summary>
		int m_minutes;
		int m_hours;

		/// <summary>
		/// m_drag is the hand grabbed on press, or null. m_draged records whether the pointer moved
		/// before release, which tells a tap apart from a drag. m_nextSound is the earliest
		/// GameTime.Now at which the rotate sound may play again.
		/// </summary>
		WindowObject m_drag;
		bool m_draged;
		long m_nextSound;

		public Clock(GameController controller, PlayerBase player, Vector2 startPosition)
			: base(controller, controller.CreateSprite("clock_back", startPosition), player)
		{
			m_hours = !Player.Data.ContainsKey("clock_hours") ? 0 : (int)Player.Data["clock_hours"];
			m_minutes = !Player.Data.ContainsKey("clock_minutes") ? 0 : (int)Player.Data["clock_minutes"];

			m_axle = new WindowObject(this, controller.CreateSprite("clock_axle", new Vector2(432f + 543f, 176f + 645f)));
			m_axle.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
			AddChild(m_axle);

			m_gear1 = new WindowObject(this, controller.CreateSprite("clock_gear_01", new Vector2(432f + 543f, 176f + 645f)));
			m_gear1.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
			m_gear1.Visible = Player.Data.ContainsKey("clock_gear_put");
			AddChild(m_gear1);

			m_gear2 = new WindowObject(this, controller.CreateSprite("clock_gear_02", new Vector2(381f + 433f, 195f + 507f)));
			m_gear2.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
			AddChild(m_gear2);

			m_gear3 = new WindowObject(this, controller.CreateSprite("clock_gear_03", new Vector2(1132f, 176f + 518f)));
			m_gear3.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
			AddChild(m_gear3);

			m_box = new WindowObject(this, controller.CreateSprite("clock_box", new Vector2(592f + 501f, 66f + 196f)));

			AddChild(m_box);

			m_lighter = new WindowObject(this, controller.CreateSprite("clock_lighter", new Vector2(202 + 1060f, 180f + 220f)));
			m_lighter.Visible = false;

			AddChild(m_lighter);

			if(Player.Data.ContainsKey("clock_open"))
			{
				m_box.Position = new Vector2(836 + 501f, 66f + 196f);
				m_lighter.Position = new Vector2(1060 + 446f, 180f + 220f);
				m_lighter.Visible = !Player.Data.ContainsKey("clock_win");
			}

			WindowObject cap1 = new WindowObject(this, controller.CreateSprite("clock_cap_1", new Vector2(432f + 247f, 63f + 499f)));
			AddChild(cap1);

			WindowObject cap2 = new WindowObject(this, controller.CreateSprite("clock_cap_2", new Vector2(654f + 497f, 230f)));
			AddChild(cap2);

			m_arrow1 = new WindowObject(this, controller.CreateSprite("clock_arrow_1", new Vector2(414f + 561f, 523f + 36f)));
			m_arrow1.Sprite.PivotShift = new Vector2(0.236f, 0.5f);
			m_arrow1.Visible = Player.Data.ContainsKey("clock_arrow_put");
			AddChild(m_arrow1);

			m_arrow2 = new WindowObject(this, controller.CreateSprite("clock_arrow_2", new Vector2(414f + 561f, 523f + 36f)));
			m_arrow2.Sprite.PivotShift = new Vector2(0.5f, 0.8135f);
			AddChild(m_arrow2);

			// Each hour is 30 degrees and the hour hand gains half a degree per minute; for
			// example, 3:40 gives 3*30 + 40/2 = 110 degrees, with 240 degrees for the minute hand.
			m_arrow1.Rotation = m_hours * 30 + m_minutes / 2;
			m_arrow2.Rotation = m_minutes * 6;
		}

		public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
		{
			if(base.Touch(x, y, press, unpress, pointer))
			{	
				return true;
			}

			if(Player.Data.ContainsKey("clock_win"))
			{	
				return false;
			}

			//-- Gear
			if(!Player.Data.ContainsKey("clock_gear_put"))
			{
				if(unpress && m_gear1.Sprite.HitTest(x, y) && Player.CurrentItem == "item_gear")
				{
					PutGear();
					return true;
				}
			}

			//-- Arrow
			if(!Player.Data.ContainsKey("clock_arrow_put"))
			{
				// The arrow goes onto the clock face as a whole, not onto a hand, so the hit test
				// uses the background sprite.
				if(unpress && Sprite.HitTest(x, y) && Player.CurrentItem == "item_arrow")
				{
					PutArrow();
					return true;
				}

				// Nothing past this point works until the hour hand has been placed.
				return false;
			}

			// Turning the hands or taking the lighter needs an empty hand; touches with an item
			// selected are left to others.
			if(Player.CurrentItem != null)
			{	
				return false;
			}

			//-- Lighter
			if(Player.Data.ContainsKey("clock_open"))
			{
				if(unpress && m_lighter.Sprite.HitTest(x, y))
				{
					CompleteGame(x, y);
					return true;
				}

				return false;
			}

			// A press starts a grab. It returns true even when it misses both hands, so the press
			// is consumed anyway.
			if(m_drag == null)
			{
				if(press)
				{
					if(m_arrow1.Sprite.HitTest(x, y))
					{
						m_drag = m_arrow1;
					}
					else if(m_arrow2.Sprite.HitTest(x, y))
					{
						m_drag = m_arrow2;
					}

					if(m_drag != null)
					{
						m_draged = false;
					}

					return true;
				}
				return false;
			}

			// A release with no movement in between is a tap, which moves the grabbed hand one
			// step; a release after a drag just ends it. In both cases the time is saved and
			// checked.
			if(unpress)
			{
				if(!m_draged)
				{
					if(m_drag == m_arrow1)
					{
						MoveArrow1();
					}
					if(m_drag == m_arrow2)
					{
						MoveArrow2();
					}
				}

				m_drag = null;
				CheckWin();
				return true;
			}

			if(m_drag != null)
			{
				m_draged = true;
				// Angle from the touch point toward the shared hand centre, in radians in (-pi,
				// pi]. The same centre serves both hands because they are placed at the same
				// position.
				float direction = (float)Math.Atan2(m_arrow1.ActualPosition.Y - y, m_arrow1.ActualPosition.X - x);

				if(m_drag == m_arrow2)
				{
					// Maps the angle to a minute in roughly -45..15; e.g. direction = pi gives 60
					// * (pi/2) / (2pi) = 15. The jump is then wrapped to the shorter way round:
					// minutes 50 and minNow -10 give diff -60, which becomes 0.
					int minNow = (int)(60.0 * (direction - Math.PI / 2.0) / (Math.PI * 2.0));
					int diff = minNow - m_minutes;
					if(diff > 30)
					{
						diff -= 60;
					}
					else if(diff < -30)
					{
						diff += 60;
					}
					m_minutes += diff;
				}
				else if(m_drag == m_arrow1)
				{
					// Same idea for hours: the angle maps into about -12..0 and jumps of more than
					// six hours wrap by twelve.
					int houNow = (int)(12.0 * (direction - Math.PI) / (Math.PI * 2.0));
					int diff = houNow - m_hours;

					if(diff > 6)
					{
						diff -= 12;
					}
					else if(diff < -6)
					{
						diff += 12;
					}
					m_hours += diff;
				}

				UpdateArrows();

				return true;
			}

			return false;
		}

		void CompleteGame(float x, float y)
		{
			Controlling = true;
			Player.Data["clock_win"] = true;
			m_lighter.Visible = false;
			Player.AddItem("item_lighter", x, y);
		}

		void CheckWin()
		{
			if(!Player.Data.ContainsKey("clock_arrow_put"))
			{
				return;
			}

			Player.Data["clock_hours"] = m_hours;
			Player.Data["clock_minutes"] = m_minutes;

			//	hours = 3
			//	minutes = 40

			if(!Player.Data.ContainsKey("clock_gear_put"))
			{
				return;
			}

			// Passes only when m_hours is 0 and m_minutes is 40.
			if(m_hours + 3 != 3 || m_minutes != 40)
			{	
				return;
			}

			// Control is withheld while the gears turn and the box slides aside; BoxOpen hands it
			// back when the box move ends.
			Controlling = false;
			m_drag = null;

			Player.Data["clock_open"] = true;

			m_lighter.Visible = true;
			GameSound.PlaySound("open_clock_01");

			m_gear1.Rotate(-180f, 1000);
			m_axle.Rotate(-180f, 1000);

			m_gear2.Rotate(180f, 1000);
			m_gear3.Rotate(180f, 1000);

			// These targets match the open positions that the constructor uses when "clock_open"
			// is already set.
			m_box.Move(new Vector2(836 + 501f, 66f + 196f), 1000, BoxOpen);

			m_lighter.Move(new Vector2(1060 + 446f, 180f + 220f), 1000, null);
		}

		void BoxOpen()
		{
			Controlling = true;
		}

		void PutArrow()
		{
			Player.Data["clock_arrow_put"] = true;
			Player.RemoveItem("item_arrow");

			m_arrow1.Visible = true;
			GameSound.PlaySound("set");
		}

		void PutGear()
		{
			Player.Data["clock_gear_put"] = true;
			Player.RemoveItem("item_gear");
			m_gear1.Visible = true;
			GameSound.PlaySound("set");

			CheckWin();
		}

		void MoveArrow1()
		{
			m_hours++;
			UpdateArrows();
		}

		void MoveArrow2()
		{
			m_minutes++;
			UpdateArrows();
		}

		void UpdateArrows()
		{
			// Rotation is animated from the values before they are wrapped, so 60 minutes turns
			// the minute hand to 360 degrees. After that the count becomes 0 and the hour
			// advances.
			m_arrow1.Rotate(m_hours * 30 + m_minutes / 2, 200);
			m_arrow2.Rotate(m_minutes * 6, 200);

			if(m_minutes >= 60)
			{
				m_minutes -= 60;
				m_hours++;
			}
			else if(m_minutes < 0)
			{
				m_minutes += 60;
				m_hours--;
			}

			if(m_hours < 0)
			{
				m_hours += 12;
			}
			// Hours at 12 or above reset to 0, not to m_hours - 12.
			if(m_hours >= 12)
			{
				m_hours = 0;
			}

			// Throttles the rotate sound to once per 500 of GameTime.Now, however many drag events
			// arrive.
			if(m_nextSound < GameTime.Now)
			{
				GameSound.PlaySound("rotate_arrow");
				m_nextSound = GameTime.Now + 500;
			}
		}
	}
}
