/*
 * Runs the safe mini-game: three dials sit under caps, and each cap is shown until the "tv_win",
 * "lamp_win" or "chess_win" flag is set. A tap on an uncovered knob rolls its digit forward with
 * two sliding number sprites. The digit is saved as "safe_number_<i>". When all caps are gone and
 * the digits read the combination, timed actions slide the numbers away, fade the locks and then
 * hide them, and "safe_open" is set. A tap on the revealed key then sets "safe_win" and gives
 * "item_key". Once "safe_open" is stored, the dial objects are no longer built.
 */
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic.MiniGames
{
	public class Safe : BaseMiniGame
	{
		static readonly Vector2[] s_knobPositions = new Vector2[] {
			new Vector2(193f + 322f, 542f + 229f),
			new Vector2(305f + 513f, 579f + 192f),
			new Vector2(417f + 702f, 505f + 266f)
		};

		static readonly Vector2[] s_numberPositions = new Vector2[] {
			new Vector2(236f + 280f, -44f + 422f),
			new Vector2(347f + 472f, 378f),
			new Vector2(1120f, 67f + 311f)
		};

		/// <summary>
		/// Vertical travel of one digit slide, used to place the incoming digit above and send the
		/// outgoing one below.
		/// </summary>
		static readonly float s_numberHeight = 292f;

		/// <summary>
		/// Compared with the sprite frame of each visible digit, so frame index i shows digit i.
		/// </summary>
		static readonly int[] s_safeCombination = new int[] { 4, 2, 8 };

		WindowObject m_door_1;
		WindowObject m_door_2;
		WindowObject m_door_3;
		WindowObject m_key;

		/// <summary>
		/// Per dial, m_numbers holds the digit in view and m_backNumbers the spare sprite used for
		/// the roll. RotateKnob swaps the two each time.
		/// </summary>
		WindowObject[] m_backNumbers;
		WindowObject[] m_numbers;
		WindowObject[] m_knobs;
		WindowObject[] m_caps;
		WindowObject[] m_backCaps;

		public Safe(GameController controller, PlayerBase player, Vector2 startPosition)
			: base(controller, controller.CreateSprite("safe_back", startPosition), player)
		{
			if(!player.Data.ContainsKey("safe_win"))
			{
				// The key exists until "safe_win" is set but stays hidden until the safe is open.
				m_key = new WindowObject(this, controller.CreateSprite("safe_key", new Vector2(696f, 789f)));
				m_key.Rotation = -90f;
				m_key.Visible = player.Data.ContainsKey("safe_open");
				AddChild(m_key);
			}

			if(!player.Data.ContainsKey("safe_open"))
			{
				// These caps are drawn beneath the digits and fade out on unlock. The m_caps set,
				// added after the doors, covers the dials until the matching puzzle is won.
				m_backCaps = new WindowObject[s_numberPositions.Length];
				for(int i = 0; i < s_numberPositions.Length; i++)
				{
					m_backCaps[i] = new WindowObject(this, controller.CreateSprite("safe_cap", s_numberPositions[i] + new Vector2(48f, 48f)));
					m_backCaps[i].Sprite.PivotShift = new Vector2(0.5f, 0.5f);
					m_backCaps[i].Rotation = -90f;
					AddChild(m_backCaps[i]);
				}

				m_backNumbers = new WindowObject[s_numberPositions.Length];
				m_numbers = new WindowObject[s_numberPositions.Length];

				for(int i = 0; i < s_numberPositions.Length; i++)
				{
					m_backNumbers[i] = new WindowObject(this, controller.CreateSprite("safe_numbers", s_numberPositions[i]));
					m_backNumbers[i].Sprite.PivotShift = new Vector2(0.5f, 0.5f);
					m_backNumbers[i].Visible = false;
					AddChild(m_backNumbers[i]);

					m_numbers[i] = new WindowObject(this, controller.CreateSprite("safe_numbers", s_numberPositions[i]));
					m_numbers[i].Sprite.PivotShift = new Vector2(0.5f, 0.5f);
					AddChild(m_numbers[i]);

					// Restores each dial's saved digit; without a saved value the sprite keeps its
					// default frame.
					if(Player.Data.ContainsKey("safe_number_" + i))
					{
						m_numbers[i].Sprite.Frame = (int)Player.Data["safe_number_" + i];
					}
				}

				m_door_1 = new WindowObject(this, controller.CreateSprite("safe_locked_1", new Vector2(155f + 178f, 03f + 11f)));
				AddChild(m_door_1);

				m_door_2 = new WindowObject(this, controller.CreateSprite("safe_locked_2", new Vector2(333f, 721f + 197f)));
				AddChild(m_door_2);

				m_door_3 = new WindowObject(this, controller.CreateSprite("safe_locked_3", new Vector2(1094f, 725f + 190f)));
				AddChild(m_door_3);

				m_caps = new WindowObject[s_numberPositions.Length];
				for(int i = 0; i < s_numberPositions.Length; i++)
				{
					m_caps[i] = new WindowObject(this, controller.CreateSprite("safe_cap", s_numberPositions[i] + new Vector2(48f, 48f)));
					m_caps[i].Sprite.PivotShift = new Vector2(0.5f, 0.5f);
					m_caps[i].Rotation = -90f;
					AddChild(m_caps[i]);
				}
				m_caps[0].Visible = !Player.Data.ContainsKey("tv_win");
				m_caps[1].Visible = !Player.Data.ContainsKey("lamp_win");
				m_caps[2].Visible = !Player.Data.ContainsKey("chess_win");

				m_knobs = new WindowObject[s_knobPositions.Length];
				for(int i = 0; i < s_knobPositions.Length; i++)
				{
					m_knobs[i] = new WindowObject(this, controller.CreateSprite("safe_knob", s_knobPositions[i]));
					m_knobs[i].Sprite.PivotShift = new Vector2(0.5f, 0.5f);
					AddChild(m_knobs[i]);
				}
			}
		}

		public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
		{
			if(base.Touch(x, y, press, unpress, pointer))
			{	
				return true;
			}

			if(Player.Data.ContainsKey("safe_win"))
			{	
				return false;
			}

			if(Player.CurrentItem != null)
			{	
				return false;
			}

			// Once "safe_open" is set the dial arrays may be null, as they are not built after a
			// reload, so this branch must return before the dial code below.
			if(Player.Data.ContainsKey("safe_open"))
			{
				if(unpress && m_key.Sprite.HitTest(x, y))
				{
					CompleteGame(x, y);
					return true;
				}

				return false;
			}

			if(unpress)
			{
				for(int i = 0; i < m_knobs.Length; i++)
				{
					// A dial can only turn after its cap has been hidden.
					if(!m_caps[i].Visible)
					{
						if(m_knobs[i].Sprite.HitTest(x, y))
						{
							RotateKnob(i);
							return true;
						}
					}
				}
			}

			return false;
		}

		void RotateKnob(int index)
		{
			Controlling = false;
			// Control is withheld until the knob's 30-degree turn ends. RotateFinished restores
			// it, and the digit slides take the same AppearDuration.
			m_knobs[index].Rotate(m_knobs[index].Rotation + 30f, AppearDuration, RotateFinished);
			WindowObject backNumber = m_backNumbers[index];
			// The next digit wraps from 9 to 0 and is saved right away, before the animation ends.
			backNumber.Sprite.Frame = (m_numbers[index].Sprite.Frame + 1) % 10;
			// The incoming digit starts three quarters of a slot above the centre and slides in.
			// The outgoing one starts a quarter below and slides a full slot down.
			backNumber.Position = s_numberPositions[index] - new Vector2(0f, s_numberHeight * 0.75f);
			backNumber.Visible = true;
			backNumber.Move(s_numberPositions[index], AppearDuration);
			Player.Data["safe_number_" + index] = backNumber.Sprite.Frame;

			WindowObject number = m_numbers[index];
			number.Position = s_numberPositions[index] + new Vector2(0f, s_numberHeight * 0.25f);
			number.Move(s_numberPositions[index] + new Vector2(0f, s_numberHeight), AppearDuration);

			// Swapping keeps m_numbers pointing at the sprite that now shows the current digit,
			// which is what CheckCompleted reads.
			m_backNumbers[index] = number;
			m_numbers[index] = backNumber;

			GameSound.PlaySound("safe_number");
		}

		void RotateFinished()
		{
			// After the swap, m_backNumbers holds the digits that slid out, so hiding them leaves
			// only the current digits in view.
			for(int i = 0; i < m_backNumbers.Length; i++)
			{
				m_backNumbers[i].Visible = false;
			}
			Controlling = true;

			CheckCompleted();
		}

		void CheckCompleted()
		{
			for(int i = 0; i < m_numbers.Length; i++)
			{
				// Any cap still shown or any digit off the combination keeps the safe locked; e.g.
				// digits 4, 2, 8 with all three caps hidden pass.
				if(m_caps[i].Visible || m_numbers[i].Sprite.Frame != s_safeCombination[i])
				{
					return;
				}
			}

			//Completed
			Player.Data["safe_open"] = true;
			// "safe_open" is stored before the animation, so a reload skips straight to the open
			// state. The chain StartUnlock, DoUnlock, HideMisc then runs after delays of 500, 1000
			// and 1000 while control is held back.
			Controlling = false;
			((GameController)Controller).AddAction(new SimpleAction(StartUnlock, 500));
		}

		void StartUnlock()
		{
			for(int i = 0; i < m_numbers.Length; i++)
			{
				m_numbers[i].Move(s_numberPositions[i] + new Vector2(0f, s_numberHeight), 500);
			}

			((GameController)Controller).AddAction(new SimpleAction(DoUnlock, 1000));
		}

		void DoUnlock()
		{
			GameSound.PlaySound("safe_open");

			m_key.Visible = true;

			// The doors, back caps, digits and knobs fade now, and HideMisc makes them invisible
			// after the fades.
			m_door_1.Sprite.Fade(1000);
			m_door_2.Sprite.Fade(1000);
			m_door_3.Sprite.Fade(1000);
			for(int o = 0; o < m_numbers.Length; o++)
			{
				m_backCaps[o].Sprite.Fade(1000);
				m_numbers[o].Sprite.Fade(1000);
				m_knobs[o].Sprite.Fade(1000);
			}

			Controlling = true;

			((GameController)Controller).AddAction(new SimpleAction(HideMisc, 1000));
		}

		void HideMisc()
		{
			m_door_1.Visible = false;
			m_door_2.Visible = false;
			m_door_3.Visible = false;
			for(int o = 0; o < m_numbers.Length; o++)
			{
				m_backCaps[o].Visible = false;
				m_numbers[o].Visible = false;
				m_knobs[o].Visible = false;
			}
		}

		void CompleteGame(float x, float y)
		{
			// Playing and hiding the key only happen here, so reaching this requires "safe_open"
			// without "safe_win", which is also when m_key exists.
			Controlling = true;
			Player.Data["safe_win"] = true;
			m_key.Visible = false;
			Player.AddItem("item_key", x, y);
		}
	}
}
