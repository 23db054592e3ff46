/*
 * Runs a tower-stacking puzzle on three fixed cells, then a short unlock animation and a final tap
 * that gives the player an item. Progress is kept in Player.Data flags: hanoi_figure_put once the
 * fourth piece is placed from the inventory, hanoi_open once every piece sits on cell 0, and
 * hanoi_win once the item is taken. The constructor builds only the parts those flags still call
 * for. Touch handles dragging and item use, and CheckCompleted tests the goal after each change. A
 * chain of timed actions (RotateFigures, HideLock, HideBoard, HideMisc) plays the reveal with
 * Controlling off until the last step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElmeTro.Utility;
using ElmeTro.UI;

namespace DORRATRO.BusinessLogic.MiniGames
{
    public class HanoiTower : BaseMiniGame
    {
        /// <summary>
        /// A piece: Figure is its fixed rank, Index the cell (0 to 2) it occupies, and Movable
        /// whether it may be picked up; a piece may only rest on pieces of lower rank.
        /// </summary>
        private class HanoiObject : WindowObject
        {
            private readonly int m_figure;

            private int m_index;

            private bool m_movable;

            public HanoiObject(WindowObject parent, SpriteBase sprite, int figure, int index, bool movable)
                : base(parent, sprite)
            {
                m_figure = figure;
                m_index = index;
                m_movable = movable;
            }

            public int Figure
            {
                get
                {
                    return m_figure;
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

            public bool Movable
            {
                get
                {
                    return m_movable;
                }
            }

            /// <summary>
            /// Moves to the centre of the given cell over a duration of distance divided by speed,
            /// so a piece 240 units away at speed 3 takes 80. Speed 0 places it at once without
            /// calling callback.
            /// </summary>
            public void MoveTo(int cell, int speed, Action callback)
            {
                Vector2 newPosition = s_positions[cell];
                if (speed != 0)
                {
                    Move(newPosition, (int)(newPosition.Distance(Position) / speed), callback);
                }
                else
                {
                    Position = newPosition;
                }
            }
        }

        /// <summary>
        /// Piece being dragged, set on press and cleared on release; null when nothing is held.
        /// </summary>
        private HanoiObject m_drag;

        /// <summary>
        /// All pieces on the board; stays null when the constructor runs with hanoi_open already
        /// set.
        /// </summary>
        private List<HanoiObject> m_figures;

        private WindowObject m_backField;

        private WindowObject m_lockCap;

        private WindowObject m_lock;

        private WindowObject m_fingerCap;

        private WindowObject m_chain;

        private WindowObject m_chainCap;

        private WindowObject m_figureGlow;

        private WindowObject m_insulationTape;

        private WindowObject m_eye;

        /// <summary>
        /// Hit radius around each cell centre for GetCell; neighbouring centres are about 586 and
        /// 599 units apart, more than twice this, so the zones never overlap.
        /// </summary>
        private static readonly float s_cellRadius = 258f;

        private static readonly int s_dropReturnSpeed = 3;

        private static readonly int s_putSpeed = 3;

        /// <summary>
        /// Cell centres in the window's local coordinates; a cell number is an index into this
        /// array.
        /// </summary>
        private static readonly Vector2[] s_positions =
        {
            new Vector2(737f, 702f),
            new Vector2(1181f, 300f),
            new Vector2(1608f, 702f)
        };

        public HanoiTower(GameController controller, PlayerBase player, Vector2 startPosition)
            : base(controller, controller.CreateSprite("hanoi_back", startPosition), player, true, true, true)
        {
            // Tape and eye stay until the reward has been taken.
            if (!Player.Data.ContainsKey("hanoi_win"))
            {
                m_insulationTape = new WindowObject(this, controller.CreateSprite("hanoi_tape", new Vector2(433, 161)));
                AddChild(m_insulationTape);
                m_eye = new WindowObject(this, controller.CreateSprite("hanoi_eye", new Vector2(624, 325)));
                AddChild(m_eye);
            }

			// Board, lock and pieces exist only while the puzzle is unsolved; once hanoi_open is
			// set they are never created.
			if (!Player.Data.ContainsKey("hanoi_open"))
			{
				m_backField = new WindowObject(this, controller.CreateSprite("hanoi_back_game", new Vector2(32, 9)));
				AddChild(m_backField);
				m_chain = new WindowObject(this, controller.CreateSprite("hanoi_chain", new Vector2(875, 952)));
				AddChild(m_chain);
				m_chainCap = new WindowObject(this, controller.CreateSprite("hanoi_chain_cap", new Vector2(639, 931)));
				AddChild(m_chainCap);
				m_lockCap = new WindowObject(this, controller.CreateSprite("hanoi_lock_cap", new Vector2(1048, 982f)));
				AddChild(m_lockCap);
				m_lock = new WindowObject(this, controller.CreateSprite("hanoi_lock_closed", new Vector2(1041, 626)));
				AddChild(m_lock);
				m_figures = new List<HanoiObject>();
				// Rank 0 is the fixed base on cell 0; ranks 1 to 3 start stacked on cell 2 with
				// rank 3 on top, since higher ranks rest on lower ones.
				m_figures.Add(new HanoiObject(this, controller.CreateSprite("hanoi_figure_0", s_positions[0]), 0, 0, false));
				m_figures.Add(new HanoiObject(this, controller.CreateSprite("hanoi_figure_1", s_positions[2]), 1, 2, true));
				m_figures.Add(new HanoiObject(this, controller.CreateSprite("hanoi_figure_2", s_positions[2]), 2, 2, true));
				m_figures.Add(new HanoiObject(this, controller.CreateSprite("hanoi_figure_3", s_positions[2]), 3, 2, true));
				if (Player.Data.ContainsKey("hanoi_figure_put"))
				{    // When 4 figure was put
					m_figures.Add(new HanoiObject(this, controller.CreateSprite("hanoi_figure_4", s_positions[2]), 4, 2, true));
				}
				foreach (HanoiObject item in m_figures)
				{
					item.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
					AddChild(item);
				}
				m_figureGlow = new WindowObject(this, controller.CreateSprite("hanoi_figure_4_glow", s_positions[0]));
				m_figureGlow.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
				m_figureGlow.Visible = false;
				AddChild(m_figureGlow);
				m_fingerCap = new WindowObject(this, controller.CreateSprite("hanoi_finger", new Vector2(723 - 253, 933 - 188)));
				AddChild(m_fingerCap);
			}
        }

        /// <summary>
        /// The skip purchase is offered only after the fourth piece is placed and before the lock
        /// opens.
        /// </summary>
        protected override bool IsHelpVisible(out string purchaseId)
        {
            purchaseId = "skip_hanoi";
            if (Player.Data.ContainsKey("hanoi_open"))
            {
                return false;
            }
            if (!Player.Data.ContainsKey("hanoi_figure_put"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Solves the puzzle by snapping every piece to cell 0, then runs the normal completion
        /// check. IsHelpVisible ensures the board exists and hanoi_figure_put is set, so the check
        /// passes.
        /// </summary>
        protected override void OnHelp()
        {
            foreach (HanoiObject figure in m_figures)
            {
                figure.MoveTo(0, 0, null);
                figure.Index = 0;
                AddChild(figure);
            }
            CheckCompleted();
        }

        /// <summary>
        /// Tried in priority order: base window, finished state, inventory item, post-solve reward
        /// tap, a release, an ongoing drag, then a new press.
        /// </summary>
        public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
        {
            if (base.Touch(x, y, press, unpress, pointer))
            {
                return true;
            }
            if (Player.Data.ContainsKey("hanoi_win"))
            {
                return false;
            }
            // Converts screen coordinates to the local space of s_positions; the HitTest calls
            // below still take the screen values.
            float localX = (x - Position.X) / Scale;
            float localY = (y - Position.Y) / Scale;
            bool validCell = false;
            int cell = -1;
            if (m_drag != null)
            {
                cell = GetCell(localX, localY);
                validCell = ValidCell(cell, m_drag.Index, m_drag.Figure);
            }
            // Holding any item blocks dragging; only the spare piece can be used, and only when
            // released over a cell.
            if (!String.IsNullOrEmpty(Player.CurrentItem))
            {                // Has item
                if (unpress && Player.CurrentItem == "item_hanoi_figure")
                {
                    cell = GetCell(localX, localY);
                    // fromCell -1 never equals a cell, so the stacking rule is always checked;
                    // rank 4 is the highest, so no piece blocks it.
                    if (cell != -1 && ValidCell(cell, -1, 4))
                    {
                        HanoiObject added = new HanoiObject(this, ((GameController)Controller).CreateSprite("hanoi_figure_4", s_positions[cell]), 4, cell, true);
                        added.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
                        AddChild(added);
                        m_figures.Add(added);
                        Player.RemoveItem("item_hanoi_figure");
                        Player.Data["hanoi_figure_put"] = true;
                        GameSound.PlaySound("set");
                        CheckCompleted();
                        return true;
                    }
                }
                return false;
            }
            // Once solved the board is gone, and only a tap on the tape or the eye does anything.
            if (Player.Data.ContainsKey("hanoi_open"))
            {
                if (Player.CurrentItem != null)
                {
                    return false;
                }
                if (unpress)
                {
                    if (m_insulationTape.Sprite.HitTest(x, y) || m_eye.Sprite.HitTest(x, y))
                    {
                        CompleteGame(x, y);
                        return true;
                    }
                }
                return false;
            }
            if (unpress && m_drag != null)
            {
                // Dropping onto the piece's own cell counts as a failed move and takes the else
                // branch, which plays the error sound.
                if (validCell && cell != m_drag.Index)
                {
                    m_drag.MoveTo(cell, s_putSpeed, null);
                    // The new cell is recorded at once, so CanMove and ValidCell treat the piece
                    // as placed while it is still animating.
                    m_drag.Index = cell;
                    GameSound.PlaySound("set");
                    CheckCompleted();
                }
                else
                {
                    // Clears the tint applied while hovering over an invalid cell.
                    m_drag.Sprite.ColorTint(-1);
                    m_drag.MoveTo(m_drag.Index, s_dropReturnSpeed, null);
                    GameSound.PlaySound("error");
                }
                m_drag = null;
                return true;
            }
            if (m_drag != null)
            {
                // The piece follows the finger in local coordinates. The tint marks an invalid
                // target; outside every cell (cell -1) it stays plain.
                m_drag.Position = new Vector2(localX, localY);
                if (cell != -1 && !validCell)
                {
                    m_drag.Sprite.ColorTint(0x1FFF9090);
                }
                else
                {
                    m_drag.Sprite.ColorTint(-1);
                }
                return true;
            }
            // Only a movable piece with no higher rank on its cell can be picked up, and the first
            // such hit wins. The press is consumed even when nothing is hit.
            if (press)
            {
                foreach (HanoiObject item in m_figures)
                {
                    if (item.Movable && item.Sprite.HitTest(x, y) && CanMove(item))
                    {
                        m_drag = item;
                        AddChild(m_drag);
                        break;
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Records the win and gives the insulating tape at the tap position; hanoi_win makes later
        /// touches fall through.
        /// </summary>
        private void CompleteGame(float x, float y)
        {
            Player.Data["hanoi_win"] = true;
            m_eye.Sprite.Fade(100);
            m_insulationTape.Visible = false;
            Player.AddItem("item_insulating_tape", x, y);
        }

        /// <summary>
        /// Solved means the spare piece has been placed and every piece is on cell 0. Then
        /// Controlling is turned off, hanoi_open is set, and the glow blinks for 2000 before
        /// RotateFigures starts the reveal.
        /// </summary>
        private void CheckCompleted()
        {
            if (!Player.Data.ContainsKey("hanoi_figure_put"))
            {
                return;
            }
            foreach (HanoiObject figure in m_figures)
            {
                if (figure.Index != 0)
                {
                    return;
                }
            }
            Controlling = false;
            Player.Data["hanoi_open"] = true;
            AddChild(m_figureGlow);
            m_figureGlow.Visible = true;
            m_figureGlow.Sprite.Blink(2000);
            ((GameController)Controller).AddAction(new SimpleAction(RotateFigures, 2000));
        }

        /// <summary>
        /// Turns the pieces and the glow by 90 over 2000 while the chain slides; HideLock runs when
        /// the chain move ends.
        /// </summary>
        private void RotateFigures()
        {
            foreach (HanoiObject figure in m_figures)
            {
                figure.Rotate(90, 2000, null);
            }
            m_figureGlow.Rotate(90, 2000, null);
            GameSound.PlaySound("rotate_hanoi");
            GameSound.PlaySound("chain_lock");
            m_chain.Move(new Vector2(640, 952), 2000, HideLock);
        }

        /// <summary>
        /// Fades the lock, then waits 2000 before fading out the rest of the board.
        /// </summary>
        private void HideLock()
        {
            m_lock.Sprite.Fade(1000);
            ((GameController)Controller).AddAction(new SimpleAction(HideBoard, 2000));
        }

        /// <summary>
        /// Fades every board part over 1000. HideMisc is scheduled at 1100 so it hides them only
        /// after the fades end.
        /// </summary>
        private void HideBoard()
        {
            m_lock.Visible = false;
            m_backField.Sprite.Fade(1000);
            m_lockCap.Sprite.Fade(1000);
            m_fingerCap.Sprite.Fade(1000);
            m_chain.Sprite.Fade(1000);
            m_chainCap.Sprite.Fade(1000);
            m_figureGlow.Sprite.Fade(1000);
            GameSound.PlaySound("open_box_01");
            foreach (HanoiObject figure in m_figures)
            {
                figure.Sprite.Fade(1000);
            }
            ((GameController)Controller).AddAction(new SimpleAction(HideMisc, 1100));
        }

        /// <summary>
        /// Hides the faded parts and turns Controlling back on, ending the sequence started in
        /// CheckCompleted.
        /// </summary>
        private void HideMisc()
        {
            m_lockCap.Visible = false;
            m_backField.Visible = false;
            m_fingerCap.Visible = false;
            m_figureGlow.Visible = false;
            m_chain.Visible = false;
            m_chainCap.Visible = false;
            foreach (HanoiObject figure in m_figures)
            {
                figure.Visible = false;
            }
            Controlling = true;
        }

        /// <summary>
        /// True when no piece on the same cell has a higher rank, so the piece is on top of its
        /// stack.
        /// </summary>
        private bool CanMove(HanoiObject piece)
        {
            foreach (HanoiObject figure in m_figures)
            {
                if (figure.Index == piece.Index && figure.Figure > piece.Figure)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the first cell whose centre is within s_cellRadius of the local point, or -1.
        /// For example (800, 700) is about 63 from cell 0's centre, so it maps to 0.
        /// </summary>
        private int GetCell(float x, float y)
        {
            for (int i = 0; i < s_positions.Length; i++)
            {
                if (s_positions[i].Distance(new Vector2(x, y)) <= s_cellRadius)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// A target is valid when it is a real cell and either the piece's own cell or a cell with
        /// no higher rank. Rank 2 onto a cell with ranks 0 and 1 passes; onto a cell holding rank 3
        /// it fails.
        /// </summary>
        private bool ValidCell(int cell, int fromCell, int figure)
        {
            if (cell == -1)
            {
                return false;
            }
            if (cell == fromCell)
            {
                return true;
            }
            foreach (HanoiObject item in m_figures)
            {
                if (item.Index == cell && item.Figure > figure)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
