/*
 * Runs a rotation puzzle of 22 box pieces laid out in staggered rows, with 11 buttons. Each button
 * turns the four pieces around it one step along a fixed path. Pieces track their current slot in
 * Index against a fixed TargetIndex. MoveFigures rotates a path, and CheckCompleted starts
 * OpenGame once all of them match. OpenGame, HideFigures and OpenBox then run as a chain of timed
 * actions. Player.Data "shoe_box_open" makes any later unclaimed release give the shoe, and
 * "shoe_box_win" shows the caps.
 */
using System;
using ElmeTro.Utility;
using ElmeTro.UI;

namespace DORRATRO.BusinessLogic.MiniGames
{
	public class ShoeBox : BaseMiniGame
	{
		/// <summary>
		/// Divisor for duration, so a move lasts as many units as its distance. For example, slot 0
		/// to slot 5 is about 240.
		/// </summary>
		private static readonly int s_moveSpeed = 1;

		private static readonly float s_figureWidth = 336;
		private static readonly float s_figureHeight = 344;
		private static readonly float s_figureSpace = 0;

		private static readonly Vector2 s_boardPosition = new Vector2(306, 198);
		/// <summary>
		/// 22 slot positions, built in the static constructor and indexed by slot number.
		/// </summary>
		private static readonly Vector2[] s_positions;

		private static readonly Vector2 s_buttonPosition = new Vector2(474, 369);
		private static readonly Vector2[] s_buttonPositions;

		/// <summary>
		/// Each entry lists the four slots around one button, in the order pieces rotate. The first
		/// entry pairs slot 0 (top), 5 (right), 9 (bottom) and 4 (left). Button i drives path i.
		/// </summary>
		private static readonly int[][] s_paths = new int[][]
		{
			new int[]{0, 5, 9, 4},
			new int[]{1, 6, 10, 5},
			new int[]{2, 7, 11, 6},
			new int[]{3, 8, 12, 7},

			new int[]{5, 10, 14, 9},
			new int[]{6, 11, 15, 10},
			new int[] {7, 12, 16, 11},

			new int[]{9, 14, 18, 13},
			new int[]{10, 15, 19, 14},
			new int[]{11, 16, 20, 15},
			new int[]{12, 17, 21, 16}

		};

		/// <summary>
		/// Number of random unanimated rotations used to shuffle.
		/// </summary>
		private int m_difficulty = 10;

		private ShoeBoxObject[] m_figures;
		private ButtonObject[] m_buttons;
		private WindowObject m_openField;
		private WindowObject[] m_openCaps;

		static ShoeBox()
		{
			// Slot rows hold 4, 5, 4, 5 and 4 pieces (22 in total). Even rows are shifted half a
			// piece, and rows are only half a piece apart, so the rows interlock.
			s_positions = new Vector2[22];

			int index;

			index = 0;
			for (int y = 0; y < 5; y++)
			{
				for (int x = 0; x < (y % 2 == 0 ? 4 : 5); x++)
				{
					// Example: slot 5 is row 1, x 1, giving the board offset (336, 172).
					s_positions[index++] = s_boardPosition + new Vector2((x + (y % 2 == 0 ? 0.5f : 0)) * (s_figureWidth + s_figureSpace), y * (s_figureHeight / 2 + s_figureSpace));
				}
			}

			// Button rows hold 4, 3 and 4 (11 in total), in the same order as s_paths. Button 0
			// sits at offset (168, 171), near the centre of path 0's diamond at (168, 172).
			s_buttonPositions = new Vector2[11];

			index = 0;
			for (int y = 0; y < 3; y++)
			{
				for (int x = 0; x < (y % 2 == 0 ? 4 : 3); x++)
				{
					s_buttonPositions[index++] = s_buttonPosition + new Vector2((x + (y % 2 == 0 ? 0 : 0.5f)) * (s_figureWidth + s_figureSpace), y * (s_figureHeight / 2 + s_figureSpace));
				}
			}
		}

		public ShoeBox(GameController controller, PlayerBase player, Vector2 startPosition) : base(controller, controller.CreateSprite("shoe_box_back", startPosition), player, true, true, true)
		{
			m_openField = new WindowObject(this, controller.CreateSprite("shoe_box_back_open", new Vector2(31, 9)));
			AddChild(m_openField);

			m_openCaps = new WindowObject[4];
			m_openCaps[0] = new WindowObject(this, controller.CreateSprite("shoe_box_back_cap_1", new Vector2(476, 576)));
			m_openCaps[0].Rotation = -90;
			m_openCaps[1] = new WindowObject(this, controller.CreateSprite("shoe_box_back_cap_4", new Vector2(476, 76)));
			m_openCaps[2] = new WindowObject(this, controller.CreateSprite("shoe_box_back_cap_2", new Vector2(476, 576)));
			m_openCaps[3] = new WindowObject(this, controller.CreateSprite("shoe_box_back_cap_3", new Vector2(476, 825)));

			foreach (WindowObject cap in m_openCaps)
			{
				AddChild(cap);
				// The open lid caps appear only once the shoe has been taken.
				cap.Visible = Player.Data.ContainsKey("shoe_box_win");
			}

			// Puzzle
			if (!Player.Data.ContainsKey("shoe_box_open"))
			{
				m_figures = new ShoeBoxObject[s_positions.Length];

				for (int i = 0; i < m_figures.Length; i++)
				{
					// Target and current slot both start as i, so the pieces begin solved and are
					// then shuffled.
					m_figures[i] = new ShoeBoxObject(this, controller.CreateSprite("shoe_box_piece_" + (i + 1), s_positions[i]), i, i);
					m_figures[i].Sprite.PivotShift = new Vector2(0.5f, 0.5f);
					AddChild(m_figures[i]);
				}

				m_buttons = new ButtonObject[s_buttonPositions.Length];

				for (int i = 0; i < m_buttons.Length; i++)
				{
					m_buttons[i] = new ButtonObject(this, controller.CreateSprite("shoe_box_button", s_buttonPositions[i]));
					m_buttons[i].Sprite.PivotShift = new Vector2(0.5f, 0.5f);
					// A per-iteration copy, because a lambda capturing the for variable itself
					// would see its final value, 11.
					int index = i;
					m_buttons[i].ClickSound = "rotate_puzzles";
					m_buttons[i].OnPress += 
						(ButtonObject sender) => 
						{
							MoveFigures(index, true);
							CheckCompleted();
					};
					AddChild(m_buttons[i]);
				}

				m_openField.Visible = false;
				// Shuffling with real rotations keeps the layout reachable, so the buttons can
				// always solve it.
				for (int i = 0; i < m_difficulty; i++)
				{
					MoveFigures(Utils.GetRandomInt(0, s_paths.Length), false);
				}
			}
		}

		protected override bool IsHelpVisible(out string purchaseId)
		{
			purchaseId = "skip_shuffle";
			if (Player.Data.ContainsKey("shoe_box_open"))
			{
				return false;
			}
			return true;
		}

		protected override void OnHelp()
		{
			// Snaps every piece to its target slot and opens the box without running
			// CheckCompleted.
			for (int i = 0; i < m_figures.Length; i++)
			{
				m_figures[i].MoveTo(m_figures[i].TargetIndex, 0, null);
			}
			OpenGame();
		}

		public override bool Touch (float x, float y, bool press, bool unpress, int pointer)
		{
			bool result = base.Touch (x, y, press, unpress, pointer);
			if (result) 
			{
				return true;
			}

			if (Player.Data.ContainsKey("shoe_box_win"))
			{
				return false;
			}

			if (Player.CurrentItem != null)
			{
				return false;
			}

			// Level is open
			if (Player.Data.ContainsKey("shoe_box_open"))
			{
				if (unpress)
				{
					CompleteGame(x, y);
					return true;
				}
				return false;
			}

			// Puzlle
			return false;
		}

		/// <summary>
		/// All four pieces are looked up before any is moved. A single pass would find a piece
		/// already moved onto a later slot of the path.
		/// </summary>
		private void MoveFigures(int path, bool animate)
		{
			ShoeBoxObject[] tiles = new ShoeBoxObject[s_paths[path].Length];

			for (int i = 0; i < s_paths[path].Length; i++)
			{
				for (int j = 0; j < m_figures.Length; j++)
				{
					if (m_figures[j].Index == s_paths[path][i])
					{
						tiles[i] = m_figures[j];
						break;
					}
				}
			}

			for (int i = 0; i < s_paths[path].Length; i++)
			{
				// Each piece moves to the next slot on the path, wrapping around. For path 0 that
				// is 0 to 5, 5 to 9, 9 to 4 and 4 to 0.
				int index = s_paths[path][(i + 1) % s_paths[path].Length];
				tiles[i].MoveTo(index, animate ? s_moveSpeed : 0, null);
				tiles[i].Index = index;
			}
		}

		private void CheckCompleted()
		{
			for (int i = 0; i < m_figures.Length; i++)
			{
				if (m_figures[i].Index != m_figures[i].TargetIndex)
				{
					return;
				}
			}

			OpenGame();
		}

		/// <summary>
		/// Clears Controlling and stores "shoe_box_open", then fades the buttons. HideFigures runs
		/// after 3000, and it queues OpenBox, which sets Controlling back to true.
		/// </summary>
		private void OpenGame()
		{
			Controlling = false;
			Player.Data["shoe_box_open"] = true;
			for (int i = 0; i < m_buttons.Length; i++)
			{
				m_buttons[i].Sprite.Fade(AppearDuration);
			}
			((GameController) Controller).AddAction(new SimpleAction(HideFigures, 3000));
		}

		private void HideFigures()
		{
			m_openField.Visible = true;
			m_openField.Sprite.FadeIn(AppearDuration);
			for (int i = 0; i < m_figures.Length; i++)
			{
				m_figures[i].Sprite.Fade(AppearDuration);
			}
			GameSound.PlaySound("open_box_01");
			((GameController) Controller).AddAction(new SimpleAction(OpenBox, AppearDuration));
		}

		private void OpenBox()
		{
			for (int i = 0; i < m_figures.Length; i++)
			{
				m_figures[i].Visible = false;
			}

			for (int i = 0; i < m_buttons.Length; i++)
			{
				m_buttons[i].Visible = false;
			}

			Controlling = true;
		}

		/// <summary>
		/// Stores "shoe_box_win", fades in all four caps and gives the shoe item at the touch
		/// point.
		/// </summary>
		private void CompleteGame(float x, float y)
		{
			Player.Data["shoe_box_win"] = true;
			foreach (WindowObject w in m_openCaps)
			{
				w.Visible = true;
				w.Sprite.FadeIn(AppearDuration);
			}

			Player.AddItem("item_shoe_01", x, y);
		}

		private class ShoeBoxObject : WindowObject
		{
			private readonly int m_targetIndex;
			private int m_index;

			public ShoeBoxObject(WindowObject parent, SpriteBase sprite, int targetIndex, int index) : base(parent, sprite)
			{
				m_targetIndex = targetIndex;
				m_index = index;
			}

			public int TargetIndex
			{
				get
				{
					return m_targetIndex;
				}
			}

			public int Index
			{
				get
				{
					return m_index;
				}
				set
				{
					m_index = value;
				}
			}

			/// <summary>
			/// Only places the sprite; Index is left to the caller, as MoveFigures does.
			/// </summary>
			public void MoveTo(int cell, int speed, Action callback)
			{
				Vector2 position;

				position = s_positions[cell];

				if (speed != 0)
				{
					Move(position, (int) (position.Distance(Position) / speed), callback);
				}
				else
				{
					Position = position;
				}
			}
		}
	}
}
