/*
 * Runs a small chess puzzle on a 5-column by 4-row board inside a mini-game window. Progress lives
 * in Player.Data. Until chess_king_put is set, only the figure-6 piece shows, and a release while
 * item_king is selected reveals the rest in timed steps. After that the player drags figures 7 to
 * 12, and ValidCell checks each drop against the m_cells grid. Landing figure 12 on cell 17
 * animates figure 6 and then runs CompleteGame, which sets chess_win and slides the cell covers
 * apart. With chess_win saved, the board is built bare and ignores touches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic.MiniGames
{
  /// <summary>
  /// Cells are numbered row by row, index = column + row * 5, and m_cells, s_startGame and
  /// s_positions all use that index.
  /// </summary>
  public class Chess : BaseMiniGame
  {
    /// <summary>
    /// On a won save the constructor adds only the two desk sprites and returns, so m_cells, the
    /// pieces and both cell covers stay null. Touch and IsHelpVisible test chess_win before any
    /// code that would use them.
    /// </summary>
    public Chess(GameController controller, PlayerBase player, Vector2 startPosition) :
      base(controller, controller.CreateSprite("chess_back", startPosition), player, true, true, true)
    {
      // Board origin in window-local units: every piece sits at m_boardStart plus the s_positions
      // entry of its cell, and GetCell subtracts it again.
      m_boardStart = new Vector2(196, 48);

      if (Player.Data.ContainsKey("chess_win"))
      {
        AddChild(new WindowObject(this, controller.CreateSprite("desk_top", m_boardStart + new Vector2(s_cellSize, 1))));
        AddChild(new WindowObject(this, controller.CreateSprite("desk_bottom", m_boardStart + new Vector2(s_cellSize, s_cellSize * 3))));
        return;
      }

      // The two cell covers are kept in fields because DoCompleteGame slides them one cell size
      // apart.
      m_topCells = new WindowObject(this, controller.CreateSprite("top_cells", m_boardStart + new Vector2(s_cellSize, s_cellSize + 1)));
      AddChild(m_topCells);

      m_bottomCells = new WindowObject(this, controller.CreateSprite("bottom_cells", m_boardStart + new Vector2(s_cellSize, s_cellSize * 2)));
      AddChild(m_bottomCells);
      AddChild(new WindowObject(this, controller.CreateSprite("desk_top", m_boardStart + new Vector2(s_cellSize, 1))));
      AddChild(new WindowObject(this, controller.CreateSprite("desk_bottom", m_boardStart + new Vector2(s_cellSize, s_cellSize * 3))));

      // s_startGame has the same 20 entries as s_positions, so the loop fills every cell of
      // m_cells.
      m_cells = new int[s_positions.Length];

      for (int i = 0; i < s_startGame.Length; i++)
      {
        int val = s_startGame[i];
        m_cells[i] = val;

        // 0 marks an empty cell and gets no sprite.
        if (val != 0)
        {
          SpriteBase sprite = controller.CreateSprite(s_chessSmall[val], m_boardStart + s_positions[i]);
          sprite.PivotShift = new Vector2(0.5f, 0.5f);

          // Only figures 7 to 12 are draggable.
          ChessObject piece = new ChessObject(this, sprite, val, i, val >= 7);

          // Figure 6 is left as created, while every other piece stays hidden until chess_king_put
          // is set; StartKingMove later animates this piece.
          if (val == 6)
          {
            m_blackKing = piece;
          }
          else
          {
            piece.Visible = Player.Data.ContainsKey("chess_king_put");

            // s_startGame holds a single 12, at cell 14, so m_whiteKing is that piece, which
            // PutKing fades in.
            if (val == 12)
              m_whiteKing = piece;
          }

          AddChild(piece);
        }
      }
    }

    /// <summary>
    /// The skip is offered only while the puzzle is playable, after the king is placed and before
    /// the win; purchaseId is assigned on every path, as an out parameter requires.
    /// </summary>
    protected override bool IsHelpVisible(out string purchaseId)
    {
      purchaseId = "skip_chess";

      if (Player.Data.ContainsKey("chess_win"))
        return false;

      if (!Player.Data.ContainsKey("chess_king_put"))
        return false;

      return true;
    }

    /// <summary>
    /// Skipping runs the same ending as a solved board.
    /// </summary>
    protected override void OnHelp()
    {
      CompleteGame();
    }

    /// <summary>
    /// Input is handled in stages: the base window first, nothing after a win, then king placement,
    /// then dragging. While a drag is active, every event updates or ends it; only a press with no
    /// drag can start one.
    /// </summary>
    public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
    {
      if (base.Touch(x, y, press, unpress, pointer))
        return true;

      if (Player.Data.ContainsKey("chess_win"))
        return false;

      // Before the king is placed, the only action is releasing with item_king selected; every
      // other touch returns false.
      if (!Player.Data.ContainsKey("chess_king_put"))
      {
        if (Player.CurrentItem == "item_king")
        {
          if (unpress)
          {
            PutKing();
            return true;
          }
        }
        return false;
      }

      // Any selected item disables the board.
      if (Player.CurrentItem != null)
        return false;

      // Converts screen coordinates to window-local ones, the space of m_boardStart and
      // s_positions.
      float locx = (x - base.Position.X) / Scale;
      float locy = (y - base.Position.Y) / Scale;

      bool deskCorrect = false;
      int deskIndex = -1;

      // The target cell is recomputed on every drag event, with m_drag.Index, the start cell, as
      // the move origin.
      if (m_drag != null)
      {
        deskIndex = GetCell(locx, locy);
        deskCorrect = ValidCell(deskIndex, m_drag.Index, m_drag.Figure);
      }

      if (unpress && m_drag != null)
      {
        // Dropping back on the start cell counts as valid but changes nothing; an invalid target
        // leaves the piece where it was.
        if (deskCorrect && deskIndex != m_drag.Index)
        {
          m_cells[deskIndex] = m_dragOld.Figure;
          m_cells[m_dragOld.Index] = 0;
          m_dragOld.Index = deskIndex;
          m_dragOld.Position = m_boardStart + s_positions[deskIndex];
        }

        // The hidden original is shown again in every case, and the drag copy is removed.
        m_dragOld.Visible = true;
        m_dragOld = null;

        m_drag.Remove();
        m_drag = null;

        GameSound.PlaySound("chess");

        // Figure 12 reaching cell 17 (column 2, row 3) solves the puzzle.
        if (m_cells[17] == 12)
        {
          StartKingMove();
        }

        return true;
      }

      if (m_drag != null)
      {
        // The copy follows the pointer, and its tint shows whether the cell under it would be
        // accepted.
        m_drag.Position = new Vector2(locx, locy);

        if (!deskCorrect)
        {
          m_drag.Sprite.ColorTint(0x4F800000);
        }
        else
        {
          // unchecked is needed because the literal is larger than int.MaxValue.
          m_drag.Sprite.ColorTint(unchecked((int)0xffffffff));
        }
        return true;
      }

      // A press picks the first movable piece whose sprite HitTest accepts the screen point, hides
      // it and drags a larger copy instead. Breaking right after AddChild also stops iterating
      // Children once they have changed.
      if (press)
      {
        foreach (WindowObject child in base.Children)
        {
          if (child is ChessObject)
          {
            if (((ChessObject)child).Movable)
            {
              if (child.Sprite.HitTest(x, y))
              {
                m_dragOld = (ChessObject)child;
                m_dragOld.Visible = false;

                m_drag = new ChessObject(this, ((GameController)Controller).CreateSprite(s_chessBig[m_dragOld.Figure], new Vector2(locx, locy)), m_dragOld.Figure, m_dragOld.Index, true);
                m_drag.Sprite.PivotShift = new Vector2(0.78f, 0.78f);

                AddChild(m_drag);
                break;
              }
            }
          }
        }
        // A press anywhere is consumed, even if it hit no piece.
        return true;
      }

      return false;
    }

    /// <summary>
    /// Starts the reveal chain. The white king fades in now, hidden figures 1 to 6 appear after
    /// 1500, and hidden figures 7 to 12 after another 1500. StartGame then restores Controlling
    /// after AppearDuration; input stays blocked for the whole chain.
    /// </summary>
    void PutKing()
    {
      Controlling = false;
      Player.Data["chess_king_put"] = true;
      Player.RemoveItem("item_king");

      m_whiteKing.Visible = true;
      m_whiteKing.Sprite.FadeIn(AppearDuration);
      GameSound.PlaySound("set");

      ((GameController)Controller).AddAction(new SimpleAction(AppearBlack, 1500));
    }

    void AppearBlack()
    {
      foreach (WindowObject child in Children)
      {
        if (child is ChessObject && ((ChessObject)child).Figure <= 6 && !child.Visible)
        {
          child.Visible = true;
          child.Sprite.FadeIn(AppearDuration);
        }
      }

      ((GameController)Controller).AddAction(new SimpleAction(AppearWhite, 1500));
    }

    void AppearWhite()
    {
      foreach (WindowObject child in Children)
      {
        // PutKing already showed the white king, so the !Visible test skips it here.
        if (child is ChessObject && ((ChessObject)child).Figure > 6 && !child.Visible)
        {
          child.Visible = true;
          child.Sprite.FadeIn(AppearDuration);
        }
      }

      ((GameController)Controller).AddAction(new SimpleAction(StartGame, AppearDuration));
    }

    void StartGame()
    {
      Controlling = true;
    }

    /// <summary>
    /// Blocks input while figure 6 moves to cell 15 and then cell 16, 750 per step; EndKingMove
    /// then waits 1500 before CompleteGame.
    /// </summary>
    void StartKingMove()
    {
      Controlling = false;

      m_blackKing.Move(m_boardStart + s_positions[15], 750, MiddleKingMove);
      GameSound.PlaySound("chess");
    }

    void MiddleKingMove()
    {
      m_blackKing.Move(m_boardStart + s_positions[16], 750, EndKingMove);
      GameSound.PlaySound("chess");
    }

    void EndKingMove()
    {
      ((GameController)Controller).AddAction(new SimpleAction(CompleteGame, 1500));
    }

    /// <summary>
    /// chess_win is saved first, so Touch and IsHelpVisible stop at once. Every piece then fades
    /// over 500, and DoCompleteGame runs after the same 500.
    /// </summary>
    void CompleteGame()
    {
      Player.Data["chess_win"] = true;
      foreach (WindowObject o in Children)
      {
        if (o is ChessObject)
        {
          o.Sprite.Fade(500);
        }
      }

      ((GameController)Controller).AddAction(new SimpleAction(DoCompleteGame, 500));
    }

    /// <summary>
    /// Hides the faded pieces and, over 1000, slides the top cover up and the bottom cover down by
    /// one cell size; GameCompleted returns control when the bottom slide ends.
    /// </summary>
    void DoCompleteGame()
    {
      foreach (WindowObject o in Children)
      {
        if (o is ChessObject)
        {
          o.Visible = false;
        }
      }

      m_topCells.Move(m_topCells.Position - new Vector2(0, s_cellSize), 1000);
      m_bottomCells.Move(m_bottomCells.Position + new Vector2(0, s_cellSize), 1000, GameCompleted);

      GameSound.PlaySound("open_box_02");
    }

    void GameCompleted()
    {
      Controlling = true;
    }

    /// <summary>
    /// Maps a window-local point to a cell index or -1. The early check matters because the int
    /// cast truncates toward zero, so a point just left of or above the board would otherwise fall
    /// in column or row 0. Example: local (696, 348) gives cx = 500/243 = 2 and cy = 300/243 = 1,
    /// so cell 7.
    /// </summary>
    int GetCell(float x, float y)
    {
      if (x < m_boardStart.X || y < m_boardStart.Y)
        return -1;

      int cx = (int)((x - m_boardStart.X) / s_cellSize);
      int cy = (int)((y - m_boardStart.Y) / s_cellSize);

      if (cx >= 5 || cy >= 4)
        return -1;

      return cx + cy * 5;
    }

    /// <summary>
    /// A move from prevCell to cell passes only if the target is on the board and empty, fits the
    /// figure's pattern and is not a barred cell, and the cells walked on the way are empty.
    /// Returning to prevCell is always allowed.
    /// </summary>
    bool ValidCell(int cell, int prevCell, int figure)
    {
      if (cell == -1)
        return false;

      if (cell == prevCell)
        return true;

      if (m_cells[cell] != 0)
        return false;

      int cx = cell % 5;
      int cy = cell / 5;

      int prevCX = prevCell % 5;
      int prevCY = prevCell / 5;

      bool result = true;

      // Patterns by figure pair: 1/7 to the row above in any column, 2/8 along a row or column,
      // 3/9 an L of 2 by 1, 4/10 diagonally, 5/11 straight or diagonally, and 6/12 one orthogonal
      // step.
      switch (figure)
      {
        case 1:
        case 7:
          result = cy == prevCY - 1;
          break;

        case 2:
        case 8:
          result = cx == prevCX && cy != prevCY || cy == prevCY && cx != prevCX;
          break;

        case 3:
        case 9:
          result = Math.Abs(prevCX - cx) == 2 && Math.Abs(prevCY - cy) == 1 || Math.Abs(prevCX - cx) == 1 && Math.Abs(prevCY - cy) == 2;
          break;

        case 4:
        case 10:
          result = Math.Abs(prevCX - cx) == Math.Abs(prevCY - cy);
          break;

        case 5:
        case 11:
          result = Math.Abs(prevCX - cx) == Math.Abs(prevCY - cy) || prevCX == cx || prevCY == cy;
          break;

        case 6:
        case 12:
          result = Math.Abs(prevCX - cx) == 1 && prevCY == cy || Math.Abs(prevCY - cy) == 1 && prevCX == cx;
          break;
      }

      // Cells 15 and 16 (columns 0 and 1 of row 3) are refused to every figure, and cell 13 to
      // figure 12.
      if (cx == 0 || cx == 1)
      {
        if (cy == 3)
          return false;
      }

      if (cx == 3 && cy == 2 && figure == 12)
      {
        return false;
      }

      // Walks from the start toward the target one sign step per axis at a time, each axis
      // stopping once it reaches the target, and rejects the move if any visited cell is occupied.
      if (result)
      {
        // For 3/9 the walk visits a diagonal neighbour first: from (0,0) to (2,1) it checks (1,1)
        // and then the target, which was already found empty.
        int dx = Math.Sign(cx - prevCX);
        int dy = Math.Sign(cy - prevCY);

        while (cx != prevCX || cy != prevCY)
        {
          if (prevCX != cx)
            prevCX += dx;
          if (prevCY != cy)
            prevCY += dy;

          if (m_cells[prevCX + prevCY * 5] != 0)
            return false;
        }
      }
      return result;
    }

    /// <summary>
    /// Index is the piece's current cell and is rewritten on a committed drop; the drag copy is a
    /// ChessObject too.
    /// </summary>
    class ChessObject : WindowObject
    {
      public ChessObject(WindowObject parent, SpriteBase sprite, int figure, int index, bool movable) : base(parent, sprite)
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

      private int m_index;
      private readonly int m_figure;
      private bool m_movable;
    }

    static readonly float s_cellSize = 243;
    /// <summary>
    /// Sprite names indexed by figure value 0 to 12; entry 0 is never looked up, since 0 means an
    /// empty cell.
    /// </summary>
    static readonly String[] s_chessSmall = new String[] {"", "pb", "rb", "knb", "bb", "qb", "kb", "pw", "rw", "knw", "bw", "qw", "kw"};
    static readonly String[] s_chessBig = new String[] {"", "pb_big", "rb_big", "knb_big", "bb_big", "qb_big", "kb_big", "pw_big", "rw_big", "knw_big", "bw_big", "qw_big", "kw_big"};

    /// <summary>
    /// Start layout, row by row, with 0 for an empty cell.
    /// </summary>
    static readonly int[] s_startGame = new int[] { 0, 3, 5, 2, 3, 0, 1, 7, 7, 11, 6, 2, 7, 10, 12, 0, 0, 0, 10, 8 };
    static readonly Vector2[] s_positions = new Vector2[20];

    /// <summary>
    /// Static field initializers run before this body, so s_cellSize is already set. Each entry is
    /// a cell center less 1 in x and 16 in y: cell 17 (column 2, row 3) gets (2.5*243 - 1, 3.5*243
    /// - 16) = (606.5, 834.5).
    /// </summary>
    static Chess()
    {
      for (int i = 0; i < s_positions.Length; i++)
      {
        int cellX = i % 5;
        int cellY = i / 5;

        s_positions[i] = new Vector2((cellX + 0.5f) * s_cellSize - 1, (cellY + 0.5f) * s_cellSize - 16);
      }
    }

    /// <summary>
    /// Figure value per cell, or 0; only the constructor and a committed drop write it.
    /// </summary>
    private int[] m_cells;
    /// <summary>
    /// During a drag, m_dragOld is the hidden original and m_drag the visible copy; both are null
    /// otherwise.
    /// </summary>
    private ChessObject m_dragOld;
    private ChessObject m_drag;

    private WindowObject m_topCells;
    private WindowObject m_bottomCells;
    private Vector2 m_boardStart;

    private WindowObject m_blackKing;
    private WindowObject m_whiteKing;
  }
}
