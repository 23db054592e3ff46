/*
 * Runs a three-stage close-up whose progress lives in Player.Data flags. Using the razor item sets
 * "watchmaker_unlocked" and plays a timed cutting sequence. Placing all 54 tiles of a 6 by 9
 * jigsaw sets "watchmaker_open" and reveals a painting. Opening the box and tapping it sets
 * "watchmaker_win" and gives "item_arrow". The constructor builds only the objects the current
 * flags call for, and Touch routes each touch to the stage those flags select. GetCell turns a
 * drop point into a target cell or one of two miss codes, and CheckCompleted ends the puzzle once
 * every tile is placed.
 */
using System;
using ElmeTro.Utility;
using ElmeTro.UI;

namespace DORRATRO.BusinessLogic.MiniGames
{
    public class Watchmaker : BaseMiniGame
    {
		/// <summary>
		/// Puzzle tile that remembers the column and row of the board cell it belongs to and
		/// whether it currently sits there.
		/// </summary>
		class PuzzleObject : WindowObject
		{
			readonly int m_sourceX;
			readonly int m_sourceY;
			bool m_put;
			public PuzzleObject(WindowObject parent, SpriteBase sprite, int sourcex, int sourcey)
				: base(parent, sprite)
			{
				m_sourceX = sourcex;
				m_sourceY = sourcey;
			}
			public int SourceX { get { return m_sourceX; } }
			public int SourceY { get { return m_sourceY; } }
			public bool Put { get { return m_put; } set { m_put = value; } }
			/// <summary>
			/// Duration is distance divided by speed, so a higher speed means a shorter move; for
			/// example 300 units at speed 3 takes 100. A speed of 0 jumps straight to the target
			/// without calling the callback.
			/// </summary>
			public void MoveTo(Vector2 target, int speed, Action callback)
			{
				if (speed != 0)
					Move(target, (int)(target.Distance(Position)/ speed), callback);
				else
					Position = target;
			}
		}
        static readonly Vector2 s_boardStart = new Vector2(722, 142);
		static readonly int s_returnSpeed = 3;
		static readonly int s_putSpeed = 2;
		static readonly Vector2 s_zone1Start = new Vector2(105, 260);
		static readonly Vector2 s_zone1Size = new Vector2(380, 780);
        static readonly Vector2 s_zone2Start = new Vector2(1461,260);
        static readonly Vector2 s_zone2Size = new Vector2(380, 780);
        static readonly int s_gameWidth = 6;
        static readonly int s_gameHeight = 9;
        static readonly int s_cellWidth = 102;
        static readonly int s_cellHeight = 102;
		/// <summary>
		/// Board position of each cell, indexed row by row as y * 6 + x and filled by the static
		/// constructor.
		/// </summary>
		static Vector2[] s_positions = new Vector2[s_gameWidth * s_gameHeight];
		static Watchmaker()
		{
			// Example: index 8 is column 2, row 1, so it gets (722 + 204, 142 + 102) = (926, 244).
			for (int y = 0; y < s_gameHeight; y++)
				for (int x = 0; x < s_gameWidth; x++)
					s_positions[y * s_gameWidth + x] = s_boardStart + new Vector2(s_cellWidth * x, s_cellHeight * y);
		}
        public Watchmaker(GameController controller, PlayerBase player, Vector2 startPosition)
			: base(controller, controller.CreateSprite("watchmaker_back", startPosition), player, true, true, true)
        {
            m_painting = new WindowObject(this, controller.CreateSprite("watchmaker_painting", new Vector2(631, 1057)));
            m_painting.Rotation = -90;
            m_painting.Visible = false;
            AddChild(m_painting);
            m_boxOpen = new WindowObject(this, controller.CreateSprite("watchmaker_open", new Vector2(922, 682)));
            m_boxOpen.Visible = false;
            AddChild(m_boxOpen);
            // Once won, only the painting and open box are shown (else branch). Otherwise the
            // arrow is prepared hidden, and either the painting (puzzle already solved) or a
            // freshly scattered puzzle is built.
            if (!Player.Data.ContainsKey("watchmaker_win"))
            {
                m_arrow = new WindowObject(this, controller.CreateSprite("watchmaker_arrow", new Vector2(923, 782)));
                m_arrow.Visible = false;
                AddChild(m_arrow);
                if (Player.Data.ContainsKey("watchmaker_open"))
                {
                    m_painting.Visible = true;
                }
                else
                {
                    m_cells = new PuzzleObject[s_positions.Length];
                    for (int y = 0; y < s_gameHeight; ++y)
                    {
                        for (int x = 0; x < s_gameWidth; ++x)
                        {
                            int index = y * s_gameWidth + x;
                            // Each tile lands in the left or right zone with even odds, at a
                            // random point inside that zone's 380 by 780 rectangle.
                            bool inZone1 = Utils.GetChance(0.5f);
                            float startX = (inZone1 ? s_zone1Start.X : s_zone2Start.X) + Utils.GetRandomFloat(0, inZone1 ? s_zone1Size.X : s_zone2Size.X);
                            float startY = (inZone1 ? s_zone1Start.Y : s_zone2Start.Y) + Utils.GetRandomFloat(0, inZone1 ? s_zone1Size.Y : s_zone2Size.Y);
                            // Sprite names run from puzzle_01 to puzzle_54; indexes below 9 get a
                            // leading zero, so index 0 becomes "puzzle_01".
                            var puzzle = new PuzzleObject(this, controller.CreateSprite("puzzle_" + (index < 9 ? "0" + (index + 1) : "" + (index + 1)), new Vector2(startX, startY)), x, y);
                            puzzle.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
                            AddChild(puzzle);
                            m_cells[index] = puzzle;
                        }
                    }

                    // The scotch pieces and the hidden razor are created only until the razor has
                    // been used; after the unlock flag is set they are not built again.
                    if (!Player.Data.ContainsKey("watchmaker_unlocked"))
                    {
                        m_scotch1 = new WindowObject(this, controller.CreateSprite("watchmaker_scotch_1", new Vector2(528, 301)));
                        AddChild(m_scotch1);
                        m_razor = new WindowObject(this, controller.CreateSprite("watchmaker_razor", new Vector2(897, 367)));
                        m_razor.Visible = false;
                        AddChild(m_razor);
                        m_scotch2 = new WindowObject(this, controller.CreateSprite("watchmaker_scotch_2", new Vector2(975, 399)));
                        AddChild(m_scotch2);
                    }
                }
            }
            else
            {
                m_painting.Visible = true;
                m_boxOpen.Visible = true;
            }
        }
        /// <summary>
        /// Help is offered only while the puzzle is unlocked but not yet solved, a state in which
        /// m_cells has been built.
        /// </summary>
        protected override bool IsHelpVisible(out string purchaseId)
        {
            purchaseId = "skip_watchmaker";
            if (!Player.Data.ContainsKey("watchmaker_unlocked"))
                return false;
            if (Player.Data.ContainsKey("watchmaker_open"))
                return false;
            return true;
        }

        /// <summary>
        /// Marks every tile placed without moving it; CheckCompleted then finishes the puzzle, and
        /// ResumeCompleted hides the tiles.
        /// </summary>
        protected override void OnHelp()
        {
            foreach (var cell in m_cells)
				cell.Put = true;
			CheckCompleted();
        }

        public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
        {
            if (base.Touch(x, y, press, unpress, pointer))
                return true;
            if (Player.Data.ContainsKey("watchmaker_win"))
                return false;
            // Locked stage: only the razor reacts, and only on release; the touch is still
            // reported as unhandled.
            if (!Player.Data.ContainsKey("watchmaker_unlocked"))
            {
                if (Player.CurrentItem != "item_razor")
                    return false;
                if (unpress)
                    UnlockPuzzle();
                return false;
            }
            // Any other held item blocks both the puzzle and the box stages.
            if (Player.CurrentItem != null)
                return false;
            if (!Player.Data.ContainsKey("watchmaker_open"))
            {
				// Converts the screen point into this close-up's local, unscaled coordinates, the
				// space that tile positions use.
				var tx = (x - Position.X) / Scale;
				var ty = (y - Position.Y) / Scale;
				if (m_drag != null)
				{
					// Keeps the finger-to-tile offset captured at press, so the tile does not jump
					// under the finger.
					m_drag.Position = new Vector2(tx + m_dragShift.X, ty + m_dragShift.Y);
					// The drop point is the tile position shifted half a cell right and down.
					// Example: a tile at (926, 244) tests (977, 295), which gives column 2, row 1,
					// cell 8.
					int cell = GetCell(m_drag.Position.X + s_cellWidth / 2, m_drag.Position.Y + s_cellHeight / 2);
					if (unpress)
					{
						if (m_drag != null)
						{
							// -2 leaves the tile where it was dropped, no longer placed; -1 sends
							// it back to where the drag began.
							if (cell == -2)
							{ m_drag.Put = false; }
							else if (cell == -1)
							{
								// Sending a tile back uses speed 3, against 2 for a snap, so the
								// return is quicker.
								m_drag.MoveTo(m_dragOrigin, s_returnSpeed, null);
								GameSound.PlaySound("error");
							}
							else
							{
								// A tile only snaps when dropped on its own cell; a wrong cell
								// leaves it where it was released, silently, and not placed.
								if (cell == (m_drag.SourceX + m_drag.SourceY * s_gameWidth))
								{
									// The tile is marked placed before CheckCompleted runs, so the
									// last correct drop finishes the puzzle.
									m_drag.MoveTo(s_positions[cell], s_putSpeed, null);
									m_drag.Put = true;
									GameSound.PlaySound("set");
									CheckCompleted();
								}
								else
									m_drag.Put = false;
							}
						}
						// Releasing always ends the drag; moves and presses in between return true
						// with m_drag still set.
						m_drag = null;
						return true;
					}
					return true;
				}
				else
				{
					if (press)
					{
						// The first pass tests a cell-sized square around each tile's position in
						// local coordinates; with no break, the last matching child in Children
						// order wins.
						foreach (WindowObject child in Children)
						{
							if (child is PuzzleObject)
							{
								if (tx >= child.Position.X - s_cellWidth / 2)
									if (tx < child.Position.X + s_cellWidth / 2)
										if (ty >= child.Position.Y - s_cellHeight / 2)
											if (ty < child.Position.Y + s_cellHeight / 2)
												m_drag = (PuzzleObject)child;
							}
						}
						if (m_drag == null)
						{
							// Fallback: a sprite hit test with the raw screen point, taking the
							// first tile in board order that reports a hit.
							foreach (var puzzle in m_cells)
							{
								if (puzzle.Sprite.HitTest(x, y))
								{
									m_drag = puzzle;
									break;
								}
							}
						}
						if (m_drag != null)
						{
							// Saves where the drag began, so a drop outside the play area can send
							// the tile back.
							m_dragOrigin = m_drag.Position;
							m_dragShift = m_drag.Position - new Vector2(tx, ty);
							AddChild(m_drag);
						}
						return true;
					}
				}
            }
            else
            {
                // Solved stage: the first release anywhere opens the box; later releases complete
                // the game only when they land on the open box sprite.
                if (unpress)
                {
                    if (m_boxOpen.Visible)
                    {
                        if (m_boxOpen.Sprite.HitTest(x, y))
                            CompleteGame(x, y);
                    }
                    else
                        OpenBox();
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns a cell index from 0 to 53, -2 to leave the tile where dropped, or -1 to send it
        /// back. An interior cell accepts a tile only when at least one of its four neighbours is
        /// placed; otherwise the result is -2. Example: cell 8 (column 2, row 1) is returned only
        /// if cell 2, 7, 9 or 14 is placed. Edge cells skip this check, which keeps the neighbour
        /// indexes in range.
        /// </summary>
        int GetCell(float x, float y)
        {
            if (x >= s_boardStart.X)
            {
                if (y >= s_boardStart.Y)
                {
					var column = (int)((x - s_boardStart.X) / s_cellWidth);
					var row = (int)((y - s_boardStart.Y) / s_cellHeight);
                    if (column < s_gameWidth && row < s_gameHeight)
                    {
						int cell = column + row * s_gameWidth;
                        if (column != 0 && row != 0 && column != s_gameWidth - 1 && row != s_gameHeight - 1
                            && !m_cells[cell - 1].Put && !m_cells[cell + 1].Put && !m_cells[cell - s_gameWidth].Put && !m_cells[cell + s_gameWidth].Put)
                            return -2;
                        return cell;
                    }
                }
            }
            // Off the board, a point more than one cell in from the left and top, and inside the
            // background sprite less half a cell on the right, counts as a free drop; anything
            // else is -1.
            if (x > s_cellWidth && y > s_cellHeight)
            {
                if (x < Sprite.Size.X - s_cellWidth / 2)
                {
                    if (y < Sprite.Size.Y)
                        return -2;
                }
            }
            return -1;
        }
        /// <summary>
        /// Sets the flag and takes the razor at once, then stages the animation through timed
        /// actions. After 750 the razor moves for 550, the cut appears 125 into that move, and the
        /// end of the move triggers RemoveScotch.
        /// </summary>
        void UnlockPuzzle()
        {
            // Controlling stays false from here until DoRemoveScotch sets it back.
            Controlling = false;
            Player.Data["watchmaker_unlocked"] = true;
            Player.RemoveItem("item_razor");
            m_razor.Visible = true;
            ((GameController)Controller).AddAction(new SimpleAction(DoUnlockPuzzle, 750));
        }
        void DoUnlockPuzzle()
        {
            m_razor.Move(new Vector2(897, 605), 550, RemoveScotch);
            ((GameController)Controller).AddAction(new SimpleAction(ShowCut, 125));
            GameSound.PlaySound("razor_01");
        }
        void ShowCut()
        {
            m_scotchCut = new WindowObject(this, ((GameController)Controller).CreateSprite("watchmaker_cut",new Vector2(955,457)));
            AddChild(m_scotchCut);
        }
        /// <summary>
        /// Freezes the cut sprite; after 500 more, the cut, the razor and both scotch sprites fade
        /// over 1000.
        /// </summary>
        void RemoveScotch()
        {
            m_scotchCut.Sprite.Pause();
            ((GameController)Controller).AddAction(new SimpleAction(DoRemoveScotch, 500));
        }
        void DoRemoveScotch()
        {
            m_scotchCut.Sprite.Fade(1000);
            m_razor.Sprite.Fade(1000);
            m_scotch1.Sprite.Fade(1000);
            m_scotch2.Sprite.Fade(1000);
            Controlling = true;
        }
        /// <summary>
        /// Stops at the first unplaced tile, so nothing happens until all 54 tiles are placed.
        /// </summary>
        void CheckCompleted()
        {
			foreach (var child in m_cells)
				if (!child.Put)
					return;
			// The flag is set first, so reopening the close-up later builds the painting instead
			// of the tiles. Control is withheld for the 500 the painting takes to fade in, and
			// then ResumeCompleted hides the tiles.
			Player.Data["watchmaker_open"] = true;
            Controlling = false;
            m_painting.Visible = true;
            m_painting.Sprite.FadeIn(500);
            AddChild(m_painting);
            ((GameController)Controller).AddAction(new SimpleAction(ResumeCompleted, 500));
        }
        void ResumeCompleted()
        {
			foreach (var child in m_cells)
				child.Visible = false;
			Controlling = true;
        }
        /// <summary>
        /// Reached only on the first release after the puzzle is solved; the box and arrow fade in
        /// together over AppearDuration.
        /// </summary>
        void OpenBox()
        {
            m_boxOpen.Visible = true;
            m_boxOpen.Sprite.FadeIn(AppearDuration);
            AddChild(m_boxOpen);
            m_arrow.Visible = true;
            m_arrow.Sprite.FadeIn(AppearDuration);
            AddChild(m_arrow);
            GameSound.PlaySound("open_box_02");
        }
        /// <summary>
        /// Sets the win flag and hands out the arrow at the touch point. From then on, Touch
        /// returns false after the base call, and the constructor shows only the painting and the
        /// open box.
        /// </summary>
        void CompleteGame(float x, float y)
        {
            Player.Data["watchmaker_win"] = true;
            m_arrow.Visible = false;
            m_arrow.Remove();
            m_arrow.Visible = true;
            Player.AddItem("item_arrow", x, y);
        }
		/// <summary>
		/// Tiles in board order (index = row * 6 + column); null when the close-up is built after
		/// the puzzle was solved.
		/// </summary>
		PuzzleObject[] m_cells;
		Vector2 m_dragShift;
		Vector2 m_dragOrigin;
		/// <summary>
		/// Tile under the finger from press to release, null otherwise.
		/// </summary>
		PuzzleObject m_drag;
		WindowObject m_painting;
        WindowObject m_boxOpen;
        WindowObject m_arrow;
        WindowObject m_scotchCut;
        WindowObject m_scotch1;
        WindowObject m_razor;
        WindowObject m_scotch2;
    }
}
