/*
 * Plays the suitcase's final puzzle to the end of the game and checks the paid skip help on Chess.
 * The final test goes through the sub-puzzles in a fixed order, each gated by Player.Data flags:
 * spray bulb, pipes, sliding blocks, coin swaps, then the scissors, whose last use ends the game.
 * Block and coin starts are read from the live puzzle, so the file solves them itself.
 * ReadBlockCorners and the coin frames capture the state, SolveBlocks and SolveCoins search
 * breadth-first for a shortest move list, and DragBlock and CoinCell turn moves into drags at
 * screen points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORRATRO.BusinessLogic;
using DORRATRO.BusinessLogic.MiniGames;
using ElmeTro.UI;
using ElmeTro.Utility;
using Xunit;

namespace DORRATRO.Tests
{
    /// <summary>
    /// The final puzzle inside the suitcase, the end of the game it leads to, and the skip help
    /// through the store stand-in.
    /// </summary>
    [Collection("Game")]
    public class FinalTests
    {
        /// <summary>
        /// These describe Final's grids in its local coordinates: a 4 x 4 block field at 122 per
        /// cell and a 3 x 3 coin grid from (873, 424) at 161 per cell. Drags miss their cells if
        /// these differ from Final's layout.
        /// </summary>
        private const int PipeFieldSize = 4;
        private const int PipeFieldStep = 122;
        private const int CoinFieldSize = 3;
        private const int CoinFieldStep = 161;
        private static readonly Vector2 CoinFieldStart = new Vector2(873, 424);
        // Block types by Final's numbering: 0 is 2x2, 1 is 2x1, 2 is 1x1.
        private static readonly int[] BlockWidths = { 2, 2, 1 };
        private static readonly int[] BlockHeights = { 2, 1, 1 };
        /// <summary>
        /// Target m_tag per pipe, compared modulo 4 for pipes 0..2 and modulo 2 for pipes 3 and 4.
        /// </summary>
        private static readonly int[] PipeTargets = { 1, 0, 1, 0, 0 };

        private static WindowObject Part(Final final, string field)
        {
            return Game.Field<WindowObject>(final, field);
        }

        /// <summary>
        /// The sliding blocks as the type at each block's top-left cell, -1 elsewhere.
        /// </summary>
        private static int[] ReadBlockCorners(Final final)
        {
            // Starts at -1 everywhere, then marks each block's top-left cell with its type; null
            // slots in m_pipeGame are skipped.
            int[] corners = Enumerable.Repeat(-1, PipeFieldSize * PipeFieldSize).ToArray();
            foreach (WindowObject block in Game.Field<WindowObject[]>(final, "m_pipeGame"))
            {
                if (block != null)
                {
                    corners[Game.Field<int>(block, "m_index")] = Game.Field<int>(block, "m_type");
                }
            }
            return corners;
        }

        private static WindowObject BlockAt(Final final, int corner)
        {
            // First throws if no block has its top-left at that cell.
            return Game.Field<WindowObject[]>(final, "m_pipeGame").First(block => block != null && Game.Field<int>(block, "m_index") == corner);
        }

        /// <summary>
        /// The cell a block would reach with a one-cell shift, or -1 when that leaves the field or
        /// runs into another block.
        /// </summary>
        private static int BlockTarget(int[] corners, int corner, int shiftX, int shiftY)
        {
            int type = corners[corner];
            int x = corner % PipeFieldSize + shiftX;
            int y = corner / PipeFieldSize + shiftY;
            // The whole block must fit after the shift. For example, a 2x2 block at corner 10 (x
            // 2, y 2) shifted right gives x 3, and 3 + 2 > 4, so the result is -1.
            if (x < 0 || y < 0 || x + BlockWidths[type] > PipeFieldSize || y + BlockHeights[type] > PipeFieldSize)
            {
                return -1;
            }
            for (int other = 0; other < corners.Length; other++)
            {
                // The block's own entry is skipped, so a one-cell shift may overlap the cells it
                // leaves.
                if (other == corner || corners[other] < 0)
                {
                    continue;
                }
                int ox = other % PipeFieldSize;
                int oy = other / PipeFieldSize;
                // Two rectangles overlap when, on both axes, each one starts before the other
                // ends.
                if (x < ox + BlockWidths[corners[other]] && ox < x + BlockWidths[type] && y < oy + BlockHeights[corners[other]] && oy < y + BlockHeights[type])
                {
                    return -1;
                }
            }
            // The new top-left cell, row-major with 4 cells per row.
            return x + y * PipeFieldSize;
        }

        /// <summary>
        /// Shortest list of one-cell block moves (corner, shiftX, shiftY) that brings the 2x2 block
        /// to cell 6.
        /// </summary>
        private static List<int[]> SolveBlocks(int[] start)
        {
            int[][] shifts = { new[] { 1, 0 }, new[] { -1, 0 }, new[] { 0, 1 }, new[] { 0, -1 } };
            var queue = new Queue<Tuple<int[], List<int[]>>>();
            // States are keyed by their values joined with commas, and each is queued only the
            // first time it is seen, so the first goal dequeued has the fewest moves.
            var seen = new HashSet<string> { string.Join(",", start) };
            queue.Enqueue(Tuple.Create(start, new List<int[]>()));
            while (queue.Count > 0)
            {
                var entry = queue.Dequeue();
                // The goal has the 2x2 block, type 0, with its top-left at cell 6 (x 2, y 1).
                if (entry.Item1[6] == 0)
                {
                    return entry.Item2;
                }
                for (int corner = 0; corner < entry.Item1.Length; corner++)
                {
                    if (entry.Item1[corner] < 0)
                    {
                        continue;
                    }
                    foreach (int[] shift in shifts)
                    {
                        int target = BlockTarget(entry.Item1, corner, shift[0], shift[1]);
                        if (target < 0)
                        {
                            continue;
                        }
                        int[] next = (int[])entry.Item1.Clone();
                        next[corner] = -1;
                        // A move clears the old corner and writes the type at the new one.
                        next[target] = entry.Item1[corner];
                        if (seen.Add(string.Join(",", next)))
                        {
                            // Each queued path is its own copy, so sibling branches never share a
                            // move list.
                            queue.Enqueue(Tuple.Create(next, new List<int[]>(entry.Item2) { new[] { corner, shift[0], shift[1] } }));
                        }
                    }
                }
            }
            // Reached only when every reachable layout has been tried without finding the goal.
            throw new InvalidOperationException("The blocks cannot be solved");
        }

        /// <summary>
        /// Drags a block by a share of a cell: a little over one commits a one-cell step during the
        /// drag, over half snaps it to the next cell on release.
        /// </summary>
        private static void DragBlock(Game game, Final final, int corner, int shiftX, int shiftY, float cells = 1.3f)
        {
            Vector2 from = Game.Center(BlockAt(final, corner));
            // One cell times cells, taken as the difference of two Game.Local points, so the
            // window's scale applies but not its offset. The default 1.3 commits the step during
            // the drag.
            Vector2 cell = Game.Local(final, PipeFieldStep * cells, PipeFieldStep * cells) - Game.Local(final, 0, 0);
            game.Drag(from, from + new Vector2(cell.X * shiftX, cell.Y * shiftY), 200);
        }

        private static Vector2 CoinCell(Final final, int cell)
        {
            // Maps a cell index to a local point, row-major. For example, cell 5 is column 2, row
            // 1, at (873 + 322, 424 + 161) = (1195, 585).
            Vector2 local = CoinFieldStart + new Vector2(cell % CoinFieldSize, cell / CoinFieldSize) * CoinFieldStep;
            return Game.Local(final, local.X, local.Y);
        }

        /// <summary>
        /// Shortest list of neighbour swaps (from, to) that brings every coin frame back to its
        /// cell's row frame. A horizontal swap flips bit 1 of both frames, a vertical one bit 2.
        /// </summary>
        private static List<int[]> SolveCoins(int[] frames)
        {
            var pairs = new List<int[]>();
            for (int a = 0; a < 9; a++)
            {
                if (a % CoinFieldSize < CoinFieldSize - 1)
                {
                    // Neighbour pairs carry the bit their swap flips: 1 for left-right, 2 for
                    // up-down. That makes 6 pairs of each kind, 12 in all.
                    pairs.Add(new[] { a, a + 1, 1 });
                }
                if (a + CoinFieldSize < 9)
                {
                    pairs.Add(new[] { a, a + CoinFieldSize, 2 });
                }
            }
            // Packs nine frames of 4 bits into a long, cell i at bits 4i, so every frame has to
            // stay below 16.
            Func<int[], long> key = state => state.Select((frame, i) => (long)frame << (4 * i)).Sum();
            // In the goal, each cell holds its row times 4: cells 0..2 hold 0, cells 3..5 hold 4
            // and cells 6..8 hold 8.
            long goal = key(Enumerable.Range(0, 9).Select(i => i / CoinFieldSize * 4).ToArray());
            // Maps each reached state to the state and pair index it came from. The start maps to
            // null, which ends the walk back.
            var previous = new Dictionary<long, Tuple<long, int>> { { key(frames), null } };
            var queue = new Queue<long>();
            queue.Enqueue(key(frames));
            while (queue.Count > 0)
            {
                long state = queue.Dequeue();
                if (state == goal)
                {
                    var swaps = new List<int[]>();
                    // Walks back from the goal, inserting each pair at the front so the swaps come
                    // out in play order.
                    for (var step = previous[state]; step != null; step = previous[step.Item1])
                    {
                        swaps.Insert(0, pairs[step.Item2]);
                    }
                    return swaps;
                }
                for (int p = 0; p < pairs.Count; p++)
                {
                    int[] pair = pairs[p];
                    long a = (state >> (4 * pair[0]) & 15) ^ pair[2];
                    long b = (state >> (4 * pair[1]) & 15) ^ pair[2];
                    // A swap exchanges the two frames and flips the pair's bit in each. For
                    // example, frames 4 and 0 across a horizontal pair become 1 and 5.
                    long next = state & ~(15L << (4 * pair[0])) & ~(15L << (4 * pair[1])) | b << (4 * pair[0]) | a << (4 * pair[1]);
                    // Only unseen states are recorded, so each one keeps its first, shortest,
                    // predecessor.
                    if (!previous.ContainsKey(next))
                    {
                        previous[next] = Tuple.Create(state, p);
                        queue.Enqueue(next);
                    }
                }
            }
            throw new InvalidOperationException("The coins cannot be solved");
        }

        [Fact]
        public void FinalIsWonPuzzleByPuzzleAndItsLastCutEndsTheGameWithTheFinalComic()
        {
            Game game = new Game();
            // Both suitcase flags are seeded so the suitcase is already won and open when Final is
            // reached.
            game.Player.Data["suitcase_win"] = true;
            game.Player.Data["suitcase_open"] = true;
            game.EnterRoom();
            Final final = game.Open<Final>(1024, 844);
            // Frames(300) lets the opened view settle before the first tap.
            game.Frames(300);

            game.Tap(Part(final, "m_sprayItem"));
            Assert.Contains("item_spray_bulb", game.Player.Items);
            game.DropItem("item_spray_bulb", () => Game.Center(Part(final, "m_sprayBulb")));
            Assert.True(game.Player.Data.ContainsKey("final_spray_bulb_put"));
            Assert.DoesNotContain("item_spray_bulb", game.Player.Items);
            game.MinimizeItemPanel();

            // Before the pipes are solved the bulb only blows in vain.
            game.Tap(Part(final, "m_sprayBulbPress"));
            Assert.False(game.Player.Data.ContainsKey("final_cloud_moved"));

            // Pipe 1 never turns; the others turn a quarter per tap until all lie as the solution.
            WindowObject[] pipes = Game.Field<WindowObject[]>(final, "m_pipes");
            game.Tap(pipes[1]);
            // Pipe 1 is tapped once and must still show its target, 0.
            Assert.Equal(PipeTargets[1], Game.Field<int>(pipes[1], "m_tag"));
            for (int i = 0; i < pipes.Length; i++)
            {
                // Pipes 3 and 4 are in place at either of two tags, while pipes 0..2 need their
                // exact quarter.
                while (Game.Field<int>(pipes[i], "m_tag") % (i >= 3 ? 2 : 4) != PipeTargets[i])
                {
                    Assert.False(game.Player.Data.ContainsKey("final_pipe_game_win"));
                    int before = Game.Field<int>(pipes[i], "m_tag");
                    game.Tap(pipes[i]);
                    // Each tap turns the tag one quarter, wrapping 3 to 0.
                    Assert.Equal((before + 1) % 4, Game.Field<int>(pipes[i], "m_tag"));
                }
            }

            // A block refuses to move into another one, and takes a move to a free cell; the last
            // move, a short drag that snaps on release, wins the pipes.
            int[] corners = ReadBlockCorners(final);
            // Picks a block whose one-cell move down stays inside the field but runs into another
            // block, so the refusal comes from a collision rather than the edge.
            int blocked = Enumerable.Range(0, corners.Length).First(c => corners[c] >= 0 && BlockTarget(corners, c, 0, 1) < 0 && c / PipeFieldSize + BlockHeights[corners[c]] < PipeFieldSize);
            DragBlock(game, final, blocked, 0, 1);
            // The whole layout must be unchanged after the refused drag.
            Assert.Equal(corners, ReadBlockCorners(final));
            List<int[]> moves = SolveBlocks(corners);
            for (int i = 0; i < moves.Count; i++)
            {
                Assert.False(game.Player.Data.ContainsKey("final_pipe_game_win"));
                WindowObject block = BlockAt(final, moves[i][0]);
                // The last move drags only 0.7 of a cell, so only the snap on release can complete
                // it.
                DragBlock(game, final, moves[i][0], moves[i][1], moves[i][2], i == moves.Count - 1 ? 0.7f : 1.3f);
                // The moved block's m_index must be corner + shiftX + 4 * shiftY. For example,
                // corner 5 moved up becomes 1.
                Assert.Equal(moves[i][0] + moves[i][1] + moves[i][2] * PipeFieldSize, Game.Field<int>(block, "m_index"));
            }
            Assert.Equal(0, ReadBlockCorners(final)[6]);
            Assert.True(game.Player.Data.ContainsKey("final_pipe_game_win"));

            // With the pipes won, the bulb now moves the cloud, and the 1600 wait covers its
            // motion.
            game.Tap(Part(final, "m_sprayBulbPress"), 1600);
            Assert.True(game.Player.Data.ContainsKey("final_cloud_moved"));
            game.Tap(Part(final, "m_scissorsItemBottom"));
            Assert.Contains("item_scissor_bottom", game.Player.Items);
            game.MinimizeItemPanel();

            // A coin dropped on a cell that is not its neighbour goes back; neighbours swap.
            WindowObject[] coins = Game.Field<WindowObject[]>(final, "m_coins");
            // Each coin sprite's current Frame forms the state that SolveCoins works on.
            int[] frames = coins.Select(coin => coin.Sprite.Frame).ToArray();
            // Cells 0 and 8 are opposite corners, not neighbours, so every frame must stay as it
            // was.
            game.Drag(CoinCell(final, 0), CoinCell(final, 8), 300);
            Assert.Equal(frames, coins.Select(coin => coin.Sprite.Frame).ToArray());
            foreach (int[] swap in SolveCoins(frames))
            {
                Assert.False(game.Player.Data.ContainsKey("final_coin_game_win"));
                WindowObject moved = coins[swap[0]];
                game.Drag(CoinCell(final, swap[0]), CoinCell(final, swap[1]), 300);
                // After a swap, the coin dragged from swap[0] sits in the m_coins slot of swap[1],
                // so the array follows cells, not coins.
                Assert.Same(moved, coins[swap[1]]);
            }
            Assert.True(game.Player.Data.ContainsKey("final_coin_game_win"));
            game.Frames(300);
            game.Tap(Part(final, "m_scissorsItemTop"));
            Assert.Contains("item_scissor_top", game.Player.Items);

            // The scissors are taken only when both halves are on the centre part.
            game.DropItem("item_scissor_top", () => Game.Center(Part(final, "m_scissorsMakeCenter")));
            Assert.True(game.Player.Data.ContainsKey("final_scissors_put_top"));
            game.MinimizeItemPanel();
            // A tap with only the top half put must not make the scissors.
            game.Tap(Part(final, "m_scissorsMakeTop"));
            Assert.DoesNotContain("item_scissor", game.Player.Items);
            game.DropItem("item_scissor_bottom", () => Game.Center(Part(final, "m_scissorsMakeCenter")));
            Assert.True(game.Player.Data.ContainsKey("final_scissors_put_bottom"));
            game.MinimizeItemPanel();
            // With both halves in, the tap gives item_scissor and sets final_open, and 3000 lets
            // that finish.
            game.Tap(Part(final, "m_scissorsMakeTop"), 3000);
            Assert.Contains("item_scissor", game.Player.Items);
            Assert.True(game.Player.Data.ContainsKey("final_open"));

            // Opened again, the unlocked suitcase shows its ropes and takes an empty-handed tap.
            game.Key(InputKeys.BackM, 600);
            final = game.Open<Final>(1024, 844);
            game.Frames(300);
            Assert.True(Part(final, "m_ropeLeft").Visible);
            game.Tap(Game.Local(final, 970, 545));

            // Dropping the scissors at the same local point ends the game, and the 6000 wait
            // covers the ending.
            game.DropItem("item_scissor", () => Game.Local(final, 970, 545), 6000);
            Assert.DoesNotContain("item_scissor", game.Player.Items);
            Assert.True(game.Player.Data.ContainsKey("game_over"));
            Assert.Null(game.Top<Final>());
            Assert.NotNull(game.Top<BaseComics>());
            TopPanel panel = Game.Field<TopPanel>(game.Controller, "m_topPanel");
            // The top panel is read from the controller's field, and a negative Y puts it above
            // the screen top.
            Assert.True(panel.Position.Y < 0);

            game.Frames(1200);
            // A tap after the comic must lead to the main menu with the player reset: no items,
            // and only keys starting with system_ or volatile_ left, system_lang among them.
            game.Tap(640, 360, 2000);
            Assert.Null(game.Top<BaseComics>());
            Assert.Null(game.Top<Scene>());
            Assert.NotNull(game.Top<MainMenu>());
            Assert.Empty(game.Player.Items);
            Assert.All(game.Player.Data.Keys, k => Assert.True(k.StartsWith("system_") || k.StartsWith("volatile_"), k));
            Assert.True(game.Player.Data.ContainsKey("system_lang"));
        }

        [Fact]
        public void ChessSkipHelpSolvesThePuzzleOnlyWhenTheStoreAnswersPaid()
        {
            Game game = new Game();
            game.Player.Data["chess_king_put"] = true;
            game.EnterRoom();
            Chess chess = game.Open<Chess>(132, 1029);
            game.Frames(300);
            ButtonObject help = Game.Field<ButtonObject>(chess, "m_helpButton");
            // With chess_king_put seeded, the help button must show once the puzzle has settled.
            Assert.True(help.Visible);

            game.Tap(help, 1000);
            Assert.NotNull(game.Top<GameDialog>());
            // Accepting without a paid answer closes the dialog and leaves the puzzle unsolved.
            game.Tap(game.Top<GameDialog>().Children[1], 1000);
            Assert.Null(game.Top<GameDialog>());
            Assert.False(game.Player.Data.ContainsKey("chess_win"));

            // Once the store answers paid, the same accept sets chess_win.
            game.Controller.Store.AnswerPaid(true);
            game.Tap(help, 1000);
            game.Tap(game.Top<GameDialog>().Children[1], 1000);
            Assert.True(game.Player.Data.ContainsKey("chess_win"));
        }
    }
}
