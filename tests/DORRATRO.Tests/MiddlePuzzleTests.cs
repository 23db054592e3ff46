/*
 * Plays the middle room puzzles through the shared Game harness, with one fresh game per test
 * holding the items that the test needs. Each puzzle is opened from its room tap zone and fed
 * items dragged from the item panel. It is then played with drags to points given in the puzzle's
 * own units, which Game.Local turns into screen points. Private fields are read to find pieces and
 * their indices, and the player's flags and items are checked after each step.
 */
using System.Collections;
using DORRATRO.BusinessLogic;
using DORRATRO.BusinessLogic.MiniGames;
using ElmeTro.UI;
using ElmeTro.Utility;
using Xunit;

namespace DORRATRO.Tests
{
    /// <summary>
    /// Chess, Tv, HanoiTower, ShoeShelf and Watchmaker, each opened from its tap zone in the room
    /// and played with touches and item drops.
    /// </summary>
    [Collection("Game")]
    public class MiddlePuzzleTests
    {
        /// <summary>
        /// Maps a cell index to a cell centre on a board five cells wide, with cells 243 units
        /// apart: column cell % 5, row cell / 5. Cell 13 is column 3, row 2, so x = 196 + 3.5 × 243
        /// - 1 = 1045.5 and y = 48 + 2.5 × 243 - 16 = 639.5.
        /// </summary>
        private static Vector2 ChessCell(Chess chess, int cell)
        {
            return Game.Local(chess, new Vector2(196 + (cell % 5 + 0.5f) * 243 - 1, 48 + (cell / 5 + 0.5f) * 243 - 16));
        }

        private static void ChessMove(Game game, Chess chess, int from, int to)
        {
            // After each release, 200 ms of frames pass before the next move.
            game.Drag(ChessCell(chess, from), ChessCell(chess, to), 200);
        }

        [Fact]
        public void ChessTakesTheKingThenTheWinningMovesButRefusesTheKingOnCell13()
        {
            Game game = Game.InRoom(new[] { "item_king" });
            Chess chess = game.Open<Chess>(132, 1029);
            // The king is dropped at local 804, 545, and the 3400 ms of frames afterward pass
            // before any piece is dragged.
            game.DropItem("item_king", () => Game.Local(chess, new Vector2(804, 545)));
            game.MinimizeItemPanel();
            Assert.True(game.Player.Data.ContainsKey("chess_king_put"));
            Assert.DoesNotContain("item_king", game.Player.Items);
            game.Frames(3400);

            // The array is read once, so later moves are seen only through this same reference.
            int[] cells = Game.Field<int[]>(chess, "m_cells");
            ChessMove(game, chess, 13, 17);
            Assert.Equal(10, cells[17]);
            // This drag onto 13 is refused: 14 keeps piece 12 and 13 stays empty.
            ChessMove(game, chess, 14, 13);
            Assert.Equal(12, cells[14]);
            Assert.Equal(0, cells[13]);

            // The rest of a shortest solution, as pairs of cells (from, to): the pieces shuffle
            // round cells 9, 13, 14, 17, 18 and 19 until the white king reaches cell 17.
            int[] moves = { 9, 13, 14, 9, 18, 14, 19, 18, 13, 19, 17, 13, 18, 17, 14, 18, 9, 14, 13, 9, 19, 13, 14, 19, 18, 14, 17, 18, 13, 17, 18, 13, 14, 18, 13, 14, 9, 13, 14, 9, 18, 14, 19, 18, 13, 19, 17, 13, 18, 17 };
            // The 50 numbers make 25 moves, taken as (from, to) pairs.
            for (int i = 0; i < moves.Length; i += 2)
            {
                ChessMove(game, chess, moves[i], moves[i + 1]);
            }
            // Piece 12 has reached cell 17, and the win flag is checked after a further 4 s.
            Assert.Equal(12, cells[17]);
            game.Frames(4000);
            Assert.True(game.Player.Data.ContainsKey("chess_win"));
        }

        [Fact]
        public void TvTurnsOnlyWhenInsulatedPlaysTheTapeAndTheRoomOpensTheCage()
        {
            Game game = Game.InRoom(new[] { "item_insulating_tape", "item_knob_tv", "item_videotape" });
            Tv tv = game.Open<Tv>(679, 760);
            // The same point serves both for dropping the knob item and for tapping the knob.
            Vector2 knob = Game.Local(tv, new Vector2(982, 266));
            game.DropItem("item_knob_tv", () => knob);
            game.MinimizeItemPanel();
            Assert.True(game.Player.Data.ContainsKey("tv_knob_used"));
            game.Tap(knob);
            // Without insulation, the tap does not turn the knob.
            Assert.False(game.Player.Data.ContainsKey("tv_knob_turned"));

            game.DropItem("item_insulating_tape", () => Game.Local(tv, new Vector2(1206, 910)));
            game.MinimizeItemPanel();
            Assert.True(game.Player.Data.ContainsKey("tv_insulated"));
            game.Tap(knob);
            Assert.True(game.Player.Data.ContainsKey("tv_knob_turned"));

            game.DropItem("item_videotape", () => Game.Local(tv, new Vector2(700, 500)));
            game.MinimizeItemPanel();
            game.Frames(3400);
            Assert.True(game.Player.Data.ContainsKey("tv_win"));
            // All three items have been used up.
            Assert.Empty(game.Player.Items);
            Assert.True(game.Player.Data.ContainsKey("cage_open"));
        }

        /// <summary>
        /// Peg points of the tower in its own units, indexed 0 to 2.
        /// </summary>
        private static readonly Vector2[] s_hanoiCells = { new Vector2(737, 702), new Vector2(1181, 300), new Vector2(1608, 702) };

        private static void HanoiMove(Game game, HanoiTower hanoi, int from, int to)
        {
            game.Drag(Game.Local(hanoi, s_hanoiCells[from]), Game.Local(hanoi, s_hanoiCells[to]), 500);
        }

        [Fact]
        public void HanoiRefusesALargerFigureOnASmallerOneAndOpensOnceTheLastFigureJoinsTheStack()
        {
            Game game = Game.InRoom(new[] { "item_hanoi_figure" });
            HanoiTower hanoi = game.Open<HanoiTower>(484, 904);
            IList figures = Game.Field<IList>(hanoi, "m_figures");
            HanoiMove(game, hanoi, 2, 0);
            // The first move puts figure 3 on peg 0. The second would set figure 2 on it, so it is
            // refused and figure 2 stays on peg 2.
            Assert.Equal(0, Game.Field<int>(figures[3], "m_index"));
            HanoiMove(game, hanoi, 2, 0);
            Assert.Equal(2, Game.Field<int>(figures[2], "m_index"));

            // Six more moves as (from, to) pairs; hanoi_open stays unset until the last figure is
            // dropped on peg 0.
            int[] moves = { 2, 1, 0, 1, 2, 0, 1, 2, 1, 0, 2, 0 };
            for (int i = 0; i < moves.Length; i += 2)
            {
                HanoiMove(game, hanoi, moves[i], moves[i + 1]);
            }
            Assert.False(game.Player.Data.ContainsKey("hanoi_open"));

            game.DropItem("item_hanoi_figure", () => Game.Local(hanoi, s_hanoiCells[0]));
            game.MinimizeItemPanel();
            Assert.True(game.Player.Data.ContainsKey("hanoi_open"));
            // 9 s of frames pass before the tap at 558, 236 that wins.
            game.Frames(9000);
            game.Tap(Game.Local(hanoi, new Vector2(558, 236)));
            Assert.True(game.Player.Data.ContainsKey("hanoi_win"));
            // Only the insulating tape remains, since the hanoi figure was used.
            Assert.Equal(new[] { "item_insulating_tape" }, game.Player.Items.ToArray());
        }

        /// <summary>
        /// Six shelf points in the shelf's units: even indices are on the left, odd on the right,
        /// rows from top to bottom.
        /// </summary>
        private static readonly Vector2[] s_shoeCells =
        {
            new Vector2(330, 300), new Vector2(1640, 300), new Vector2(320, 620), new Vector2(1660, 620), new Vector2(330, 920), new Vector2(1640, 920)
        };

        [Fact]
        public void ShoeShelfTakesBothShoesBalancesBySwapsAndGivesTheLamp()
        {
            Game game = Game.InRoom(new[] { "item_shoe_01", "item_shoe_02" });
            ShoeShelf shelf = game.Open<ShoeShelf>(241, 836);
            // Each shoe item is dropped on the first hidden shoe, and the break prevents a second
            // drop for the same item.
            foreach (string item in new[] { "item_shoe_01", "item_shoe_02" })
            {
                foreach (WindowObject shoe in Game.Field<WindowObject[]>(shelf, "m_shoes"))
                {
                    if (!shoe.Visible)
                    {
                        game.DropItem(item, () => Game.Center(shoe));
                        game.MinimizeItemPanel();
                        break;
                    }
                }
            }
            // The two drops filled slots 03 and 05.
            Assert.True(game.Player.Data.ContainsKey("shoe_shelf_03_put"));
            Assert.True(game.Player.Data.ContainsKey("shoe_shelf_05_put"));

            // For each cell in turn, the first shoe that belongs there but sits elsewhere is
            // dragged onto it, one drag per cell.
            for (int cell = 0; cell < 6; cell++)
            {
                foreach (WindowObject shoe in Game.Field<WindowObject[]>(shelf, "m_shoes"))
                {
                    if (Game.Field<int>(shoe, "m_targetIndex") == cell && Game.Field<int>(shoe, "m_index") != cell)
                    {
                        game.Drag(Game.Center(shoe), Game.Local(shelf, s_shoeCells[cell]));
                        break;
                    }
                }
            }
            Assert.True(game.Player.Data.ContainsKey("shoe_shelf_open"));
            game.Tap(Game.Local(shelf, new Vector2(978, 326)));
            Assert.True(game.Player.Data.ContainsKey("shoe_shelf_win"));
            Assert.Equal(new[] { "item_lamp" }, game.Player.Items.ToArray());
        }

        /// <summary>
        /// A point inside the tile's touch box (a cell around its centre) that no tile drawn above
        /// it covers, so a press there picks this tile; or null.
        /// </summary>
        private static Vector2? FreePointOf(Watchmaker watchmaker, WindowObject tile)
        {
            // Children later in the list are drawn above this tile.
            int order = watchmaker.Children.IndexOf(tile);
            // 25 candidate points at offsets of -40 to 40 in steps of 20, scanned row by row from
            // the top left.
            for (int dy = -40; dy <= 40; dy += 20)
            {
                for (int dx = -40; dx <= 40; dx += 20)
                {
                    Vector2 point = tile.Position + new Vector2(dx, dy);
                    // A point lower than screen y 650 counts as covered.
                    bool covered = Game.Local(watchmaker, point).Y > 650;
                    for (int i = order + 1; i < watchmaker.Children.Count && !covered; i++)
                    {
                        Vector2 other = watchmaker.Children[i].Position;
                        // Only a later child of the same type covers the point, inside a half-open
                        // box 51 units each way from that child's position.
                        covered = watchmaker.Children[i].GetType() == tile.GetType()
                            && point.X >= other.X - 51 && point.X < other.X + 51 && point.Y >= other.Y - 51 && point.Y < other.Y + 51;
                    }
                    if (!covered)
                    {
                        return point;
                    }
                }
            }
            // Null when all 25 points are covered.
            return null;
        }

        /// <summary>
        /// Drags a tile so that its centre comes to the home point of a board cell.
        /// </summary>
        private static void DragTileTo(Game game, Watchmaker watchmaker, WindowObject tile, int cell)
        {
            // .Value throws if the tile has no free point.
            Vector2 from = FreePointOf(watchmaker, tile).Value;
            // Home points are 102 units apart on a board six cells wide; cell 7 is column 1, row
            // 1, at 824, 244.
            Vector2 home = new Vector2(722 + 102 * (cell % 6), 142 + 102 * (cell / 6));
            // The finger moves by home minus the tile's position, so the grab offset is kept and
            // the tile's position lands on home.
            game.Drag(Game.Local(watchmaker, from), Game.Local(watchmaker, from + home - tile.Position), 600);
        }

        [Fact]
        public void WatchmakerCutByTheRazorFixesTilesOnlyAtTheBorderOrBesideAFixedOneAndGivesTheArrow()
        {
            Game game = Game.InRoom(new[] { "item_razor" });
            Watchmaker watchmaker = game.Open<Watchmaker>(420, 433);
            game.DropItem("item_razor", () => Game.Local(watchmaker, new Vector2(970, 545)));
            game.MinimizeItemPanel();
            Assert.True(game.Player.Data.ContainsKey("watchmaker_unlocked"));
            game.Frames(1600);

            WindowObject[] tiles = Game.Field<WindowObject[]>(watchmaker, "m_cells");
            int inner = -1;
            int border = -1;
            // Searches cells 7 to 46 for the first inner tile beside a border tile, where both
            // tiles can be grabbed.
            for (int cell = 7; cell < 47 && inner < 0; cell++)
            {
                // An inner tile of the second row or column, beside a border tile.
                int beside = cell / 6 == 1 ? cell - 6 : cell % 6 == 1 ? cell - 1 : -1;
                // cell % 6 < 5 leaves out the last column. Cell 7 (row 1) pairs with cell 1 above
                // it; cell 13 (row 2, column 1) pairs with cell 12 on its left.
                if (beside >= 0 && cell % 6 < 5 && FreePointOf(watchmaker, tiles[cell]) != null && FreePointOf(watchmaker, tiles[beside]) != null)
                {
                    inner = cell;
                    border = beside;
                }
            }
            DragTileTo(game, watchmaker, tiles[inner], inner);
            // On its own the inner tile is not put; once its border neighbour is put, the same
            // drag puts it.
            Assert.False(Game.Field<bool>(tiles[inner], "m_put"));
            DragTileTo(game, watchmaker, tiles[border], border);
            Assert.True(Game.Field<bool>(tiles[border], "m_put"));
            DragTileTo(game, watchmaker, tiles[inner], inner);
            Assert.True(Game.Field<bool>(tiles[inner], "m_put"));

            // With an answer of paid, the help button and then the dialog's second child set
            // watchmaker_open.
            game.Controller.Store.AnswerPaid(true);
            game.Tap(Game.Field<ButtonObject>(watchmaker, "m_helpButton"), 600);
            game.Tap(game.Top<GameDialog>().Children[1], 1000);
            Assert.True(game.Player.Data.ContainsKey("watchmaker_open"));
            // A tap at the razor's drop point, then on the opened box, gives the arrow.
            game.Tap(Game.Local(watchmaker, new Vector2(970, 545)));
            game.Tap(Game.Center(Game.Field<WindowObject>(watchmaker, "m_boxOpen")));
            Assert.True(game.Player.Data.ContainsKey("watchmaker_win"));
            Assert.Equal(new[] { "item_arrow" }, game.Player.Items.ToArray());
        }
    }
}
