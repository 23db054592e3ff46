/*
 * Runs a picture puzzle on a 7 by 6 grid whose columns and rows are shuffled by swapping them. The
 * player drags whole columns sideways or whole rows up and down until every piece is back in its
 * source cell. Progress lives in Player.Data. With no key the puzzle is built, "painting_open"
 * shows a blinking figure that a release on it collects, and "painting_win" leaves only the empty
 * figure. Touch tracks one drag at a time in the m_drag fields, and GetCell maps local points to
 * cell numbers. PaintingObject.MoveTo places pieces through the shared m_positions table, and
 * CheckCompleted switches to the open state once every piece matches.
 */
using System;
using ElmeTro.Utility;
using ElmeTro.UI;

namespace DORRATRO.BusinessLogic.MiniGames
{
	public class Painting : BaseMiniGame
	{
		/// <summary>
		/// Board origin in local, unscaled units. With the 7 by 6 grid this board gives cells of
		/// 172 by 156.
		/// </summary>
		private static readonly Vector2 s_boardStart = new Vector2(115, 92);
		private static readonly Vector2 s_boardSize = new Vector2(1204, 936);
		/// <summary>
		/// Divisor in PaintingObject.MoveTo, so a slide of one column (172 units) gets a duration
		/// of 86.
		/// </summary>
		private static readonly int s_putSpeed = 2;
		/// <summary>
		/// Each round may swap one pair of columns and one pair of rows. A round where the two
		/// random values are equal swaps nothing on that axis.
		/// </summary>
		private static readonly int s_shuffleCount = 20;

		private WindowObject m_back;

		private WindowObject m_figureGlow;
		private WindowObject m_figureNone;

		/// <summary>
		/// Indexed by source cell (row * 7 + column) and never reordered. A piece's current slot is
		/// held only in its X and Y.
		/// </summary>
		private PaintingObject[] m_cells;

		private int m_gameWidth = 7;
		private int m_gameHeight = 6;

		private int m_cellWidth;
		private int m_cellHeight;

		/// <summary>
		/// Top-left grid point for each cell number, read by PaintingObject.MoveTo through Parent.
		/// </summary>
		private Vector2[] m_positions;

		/// <summary>
		/// Piece position minus finger point at press. Adding it to later finger points keeps the
		/// grab offset, so the piece does not jump under the finger.
		/// </summary>
		private Vector2 m_dragShift;

		private PaintingObject m_drag;
		/// <summary>
		/// At most one of these two is non-null during a drag. The axis is chosen once the finger
		/// has moved 10 units.
		/// </summary>
		private PaintingObject[] m_dragRow;
		private PaintingObject[] m_dragColumn;

		/// <summary>
		/// Set when a drag ends with no axis chosen, or by leaving the board. The next release that
		/// arrives with no piece dragged clears it and is consumed.
		/// </summary>
		private bool m_dragCancelled;
		
		public Painting(GameController controller, PlayerBase player, Vector2 startPosition) : base(controller, controller.CreateSprite("painging_back", startPosition), player, true, true, true)
		{
			// Figure
			m_figureNone = new WindowObject(this, controller.CreateSprite("painting_figure_none", new Vector2(283, 734)));

			if (!Player.Data.ContainsKey("painting_win"))
			{
				m_figureGlow = new WindowObject(this, controller.CreateSprite("painting_figure_glow", new Vector2(283, 734)));
				m_figureGlow.Visible = false;
				AddChild(m_figureGlow);

				// Open
				if (Player.Data.ContainsKey("painting_open"))
				{
					m_figureGlow.Visible = true;
					m_figureGlow.Sprite.Blink(2000);
				}
				// Puzzle
				else
				{
					m_back = new WindowObject(this, controller.CreateSprite("painting_empty", s_boardStart));
					m_back.Scale = 4;
					AddChild(m_back);

					m_cells = new PaintingObject[m_gameHeight * m_gameWidth];
					m_positions = new Vector2[m_gameHeight * m_gameWidth];
					// Example: 1204 / 7 = 172 and 936 / 6 = 156, so cell 9 (row 1, column 2)
					// starts at (115 + 344, 92 + 156).
					m_cellWidth = (int) (s_boardSize.X / m_gameWidth);
					m_cellHeight = (int) (s_boardSize.Y / m_gameHeight);

					for (int row = 0; row < m_gameHeight; row++)
					{
						for (int column = 0; column < m_gameWidth; column++)
						{
							int cell = row * m_gameWidth + column;

							m_positions[cell] = s_boardStart + new Vector2(m_cellWidth * column, m_cellHeight * row);
							// Current slot starts equal to the source slot. The frame equals the
							// cell number, so each piece shows its own part of the picture.
							PaintingObject figure = new PaintingObject(this, controller.CreateSprite("painting_picture", m_positions[cell]), column, row, column, row);
							figure.Sprite.Frame = cell;
							AddChild(figure);
							m_cells[cell] = figure;
						}
					}

					// Shuffle
					for (int i = 0; i < s_shuffleCount; i++)
					{
						int s1 = Utils.GetRandomInt(0, m_gameWidth);
						int s2 = Utils.GetRandomInt(0, m_gameWidth);
						if (s1 != s2)
						{
							foreach (PaintingObject p in m_cells)
							{
								if (p.X == s1)
								{
									p.X = s2;
								}
								else if (p.X == s2)
								{
									p.X = s1;
								}
							}
						}

						s1 = Utils.GetRandomInt(0, m_gameHeight);
						s2 = Utils.GetRandomInt(0, m_gameHeight);
						if (s1 != s2)
						{
							foreach (PaintingObject p in m_cells)
							{
								if (p.Y == s1)
								{
									p.Y = s2;
								}
								else if (p.Y == s2)
								{
									p.Y = s1;
								}
							}
						}
					}

					foreach (PaintingObject p in m_cells)
					{
						// Speed 0 snaps each piece at once to its shuffled slot and rewrites its X
						// and Y from the cell number.
						p.MoveTo(p.X + p.Y * m_gameWidth, 0, null);
					}
				}
				// The empty figure stays visible only when "painting_win" is already set.
				m_figureNone.Visible = false;
			}
			AddChild(m_figureNone);
		}

		protected override bool IsHelpVisible(out string purchaseId)
		{
			purchaseId = "skip_painting";
			if (Player.Data.ContainsKey("painting_open"))
			{
				return false;
			}
			return true;
		}

		protected override void OnHelp()
		{
			// Snaps every piece to its source slot, so the following CheckCompleted always
			// succeeds and opens the figure.
			foreach (PaintingObject p in m_cells)
			{
				p.MoveTo(p.SourceX + p.SourceY * m_gameWidth, 0, null);
			}

			CheckCompleted();
		}

		public override bool Touch (float x, float y, bool press, bool unpress, int pointer)
		{
			bool result = base.Touch (x, y, press, unpress, pointer);
			if (result) 
			{
				return true;
			}

			if (Player.Data.ContainsKey("painting_win"))
			{
				return false;
			}

			if (Player.CurrentItem != null)
			{
				return false;
			}

			// Puzzle
			if (!Player.Data.ContainsKey("painting_open"))
			{
				// Converts to the board's local unscaled space, the same space used by m_positions
				// and GetCell.
				float tx = (x - Position.X) / Scale;
				float ty = (y - Position.Y) / Scale;
				// While dragging, the cell is taken under the piece centre rather than the finger.
				// Example: piece position (459, 248) + (86, 78) = (545, 326), which is cell 16.
				int cell = m_drag != null ? GetCell(tx + m_dragShift.X + m_cellWidth / 2, ty + m_dragShift.Y + m_cellHeight / 2) : GetCell(tx, ty);

				// A drag ends on release, or as soon as the dragged piece's centre leaves the
				// board.
				if (unpress || (m_drag != null && cell == -1))
				{
					if (m_drag != null)
					{
						if (m_dragColumn != null)
						{
							for (int i = 0; i < m_dragColumn.Length; i++)
							{
								// The dragged line was positioned by hand, so it is eased back
								// into its slot; X and Y already hold the slot it last stepped
								// into.
								m_dragColumn[i].MoveTo(m_dragColumn[i].X + m_dragColumn[i].Y * m_gameWidth, s_putSpeed, null);
							}
							GameSound.PlaySound("puzzle_move_01");
						}
						else if (m_dragRow != null)
						{
							for (int i = 0; i < m_dragRow.Length; i++)
							{
								m_dragRow[i].MoveTo(m_dragRow[i].X + m_dragRow[i].Y * m_gameWidth, s_putSpeed, null);
							}
							GameSound.PlaySound("puzzle_move_01");
						}
						else
						{
							// A tap that never chose an axis moved nothing, so there is nothing to
							// snap back.
							m_dragCancelled = true;
						}

						if (cell == -1)
						{
							m_dragCancelled = true;
						}
						else
						{
							CheckCompleted();
						}
						m_drag = null;
						m_dragRow = null;
						m_dragColumn = null;
						return true;
					}
					else if (m_dragCancelled)
					{
						m_dragCancelled = false;
						return true;
					}
				}

				if (m_drag != null)
				{
					if (m_dragColumn == null && m_dragRow == null)
					{
						// Stored press offset minus the current offset, which is the finger's
						// movement since the press with the sign reversed.
						Vector2 dragShift = m_drag.Position - new Vector2(tx, ty) - m_dragShift;
						if (dragShift.Length() < 10)
						{	
							return true;
						}

						// Mostly horizontal movement carries the whole column. Each row holds
						// exactly one piece with that X, so exactly 6 pieces fill the array.
						if (Math.Abs(dragShift.X) > Math.Abs(dragShift.Y))
						{
							m_dragColumn = new PaintingObject[m_gameHeight];
							int index = 0;
							foreach (PaintingObject p in m_cells)
							{
								if (p.X == m_drag.X)
								{
									m_dragColumn[index] = p;
									AddChild(p);
									index++;
								}
							}
						}
						else
						{
							m_dragRow = new PaintingObject[m_gameWidth];
							int index = 0;
							foreach (PaintingObject p in m_cells)
							{
								if (p.Y == m_drag.Y)
								{
									m_dragRow[index] = p;
									AddChild(p);
									index++;
								}
							}
						}
					}
						
					if (m_dragColumn != null)
					{
						// Column under the dragged piece's centre; cell is never -1 here because
						// that case returned above.
						int targetX = cell % m_gameWidth;

						for (int i = 0; i < m_dragColumn.Length; i++)
						{
							// The column follows the finger directly, bypassing MoveTo, so its X
							// is updated by hand below.
							m_dragColumn[i].Position = new Vector2(tx + m_dragShift.X, m_dragColumn[i].Position.Y);
						}

						if (m_drag.X != targetX)
						{
							// The target is clamped to one step per touch event. Example: dragging
							// column 2 over column 5 gives targetX 3, column 3 slides into slot 2,
							// and the dragged column's X becomes 3. Later events continue
							// stepping.
							if (m_drag.X < targetX)
							{
								targetX = m_drag.X + 1;
								for (int i = m_drag.X + 1; i <= targetX; i++)
								{
									foreach (PaintingObject p in m_cells)
									{
										if (p.X == i)
										{
											// Only the neighbour column matches here; the dragged
											// column still has X equal to m_drag.X and is left
											// alone.
											p.MoveTo(p.X - 1 + p.Y * m_gameWidth, s_putSpeed, null);
										}
									}
								}
							}
							else if (m_drag.X > targetX)
							{
								targetX = m_drag.X - 1;
								for (int i = targetX; i <= m_drag.X - 1; i++)
								{
									foreach (PaintingObject p in m_cells)
									{
										if (p.X == i)
										{
											p.MoveTo(p.X + 1 + p.Y * m_gameWidth, s_putSpeed, null);
										}
									}
								}
							}
							// Update movable destination
							for (int i = 0; i < m_dragColumn.Length; i++)
							{
								m_dragColumn[i].X = targetX;
							}
						}
					}
					else if (m_dragRow != null)
					{
						// Same stepping as the column case, applied to rows and Y.
						int targetY = cell / m_gameWidth;

						for (int i = 0; i < m_dragRow.Length; i++)
						{
							m_dragRow[i].Position = new Vector2(m_dragRow[i].Position.X, ty + m_dragShift.Y);
						}

						if (m_drag.Y != targetY)
						{
							if (m_drag.Y < targetY)
							{
								targetY = m_drag.Y + 1;
								for (int i = m_drag.Y + 1; i <= targetY; i++)
								{
									foreach (PaintingObject p in m_cells)
									{
										if (p.Y == i)
										{
											p.MoveTo(p.X + (p.Y - 1) * m_gameWidth, s_putSpeed, null);
										}
									}
								}
							}
							else if (m_drag.Y > targetY)
							{
								targetY = m_drag.Y - 1;
								for (int i = targetY; i <= m_drag.Y - 1; i++)
								{
									foreach (PaintingObject p in m_cells)
									{
										if (p.Y == i)
										{
											p.MoveTo(p.X + (p.Y + 1) * m_gameWidth, s_putSpeed, null);
										}
									}
								}
							}

							// Update movable destination
							for (int i = 0; i < m_dragRow.Length; i++)
							{
								m_dragRow[i].Y = targetY;
							}
						}
					}
				}
				// Start finger position
				else if (press && cell != -1)
				{
					// Searches by current slot because m_cells is indexed by source cell.
					foreach (PaintingObject p in m_cells)
					{
						if (p.X + p.Y * m_gameWidth == cell)
						{
							m_drag = p;
							m_dragShift = m_drag.Position - new Vector2(tx, ty);
							AddChild(m_drag);
							break;
						}
					}
				}

				return true;
			}
			// Open
			else if (unpress)
			{
				// Takes raw touch coordinates for the hit test, unlike the local tx and ty used by
				// the puzzle.
				if (Player.Data.ContainsKey("painting_open") && m_figureGlow.Sprite.HitTest(x, y))
				{
					CompleteGame(x, y);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Maps a local point to row * 7 + column, or -1 outside the board. Example: (469, 253)
		/// gives column 354 / 172 = 2 and row 161 / 156 = 1, which is cell 9.
		/// </summary>
		private int GetCell(float x, float y)
		{
			// Needed because the int cast truncates toward zero, which would map points just left
			// of or above the board to column or row 0.
			if (x < s_boardStart.X || y < s_boardStart.Y)
			{
				return -1;
			}
			int col = (int) ((x - s_boardStart.X) / m_cellWidth);
			int row = (int) ((y - s_boardStart.Y) / m_cellHeight);
			if (col >= m_gameWidth || row >= m_gameHeight)
			{
				return -1;
			}
			return col + row * m_gameWidth;
		}

		/// <summary>
		/// Returns at the first piece away from its source. Otherwise it stores "painting_open",
		/// fades the glow in and queues GlowFigure 100 later to start blinking.
		/// </summary>
		private void CheckCompleted()
		{
			foreach (PaintingObject p in m_cells)
			{
				if (p.X != p.SourceX || p.Y != p.SourceY)
				{
					// Not completed yet
					return;
				}
			}

			Player.Data["painting_open"] = true;
			m_figureGlow.Visible = true;
			m_figureGlow.Sprite.FadeIn(100);
			AddChild(m_figureGlow);
			((GameController) Controller).AddAction(new SimpleAction(GlowFigure, 100));
		}

		private void GlowFigure()
		{
			m_figureGlow.Sprite.Blink(2000);
		}

		/// <summary>
		/// Stores "painting_win", takes the glow figure away and hands the item to the player at
		/// the touch point.
		/// </summary>
		private void CompleteGame(float x, float y)
		{
			Player.Data["painting_win"] = true;
			m_figureGlow.Visible = false;
			m_figureGlow.Remove();
			m_figureNone.Visible = true;

			Player.AddItem("item_hanoi_figure", x, y);
		}

		/// <summary>
		/// A puzzle piece: its fixed source slot plus its current slot, which changes as columns
		/// and rows move.
		/// </summary>
		private class PaintingObject : WindowObject
		{
			private readonly int m_sourceX;
			private readonly int m_sourceY;

			private int m_x;
			private int m_y;

			public PaintingObject(WindowObject parent, SpriteBase sprite, int sourcex, int sourcey, int x, int y) : base(parent, sprite)
			{
				m_sourceX = sourcex;
				m_sourceY = sourcey;
				m_x = x;
				m_y = y;
			}

			public int X
			{
				get
				{
					return m_x;
				}
				set
				{
					m_x = value;
				}
			}

			public int Y
			{
				get
				{
					return m_y;
				}
				set
				{
					m_y = value;
				}
			}

			public int SourceX
			{
				get
				{
					return m_sourceX;
				}
			}

			public int SourceY
			{
				get
				{
					return m_sourceY;
				}
			}

			/// <summary>
			/// Looks up the grid point for the cell, then moves there with duration = distance /
			/// speed, or jumps there when speed is 0.
			/// </summary>
			public void MoveTo(int cell, int speed, Action callback)
			{
				Vector2 position;

				position = ((Painting) Parent).m_positions[cell];

				if (speed != 0)
				{
					Move(position, (int) (position.Distance(Position) / speed), callback);
				}
				else
				{
					Position = position;
				}

				// X and Y change at once, before any animation ends, so the drag logic already
				// sees the new slot. Example: cell 23 gives X 2 and Y 3.
				X = cell % ((Painting) Parent).m_gameWidth;
				Y = cell / ((Painting) Parent).m_gameWidth;
			}
		}
	}
}
