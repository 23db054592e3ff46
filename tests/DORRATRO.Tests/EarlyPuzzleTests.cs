/*
 * Plays the room's early puzzles end to end through the Game driver. Each test builds a fresh
 * Game, seeds Player.Data flags or items to skip earlier steps, enters the room and opens a puzzle
 * by tapping room coordinates. It then taps objects or drops held items and checks the flags and
 * items the puzzle leaves behind. Puzzle internals are read by field name through Game.Field, so
 * renaming such a field breaks these tests. After a drop, MinimizeItemPanel is called before
 * further taps, and BackM with a wait closes a close-up before the next opens.
 */
using DORRATRO.BusinessLogic;
using DORRATRO.BusinessLogic.MiniGames;
using ElmeTro.UI;
using ElmeTro.Utility;
using Xunit;

namespace DORRATRO.Tests
{
    /// <summary>
    /// The early puzzles of the room (the close-ups, Scarecrow, Board, Radio, Lever, ShoeBox), each
    /// opened from its tap zone and played with touches and item drops.
    /// </summary>
    [Collection("Game")]
    public class EarlyPuzzleTests
    {
        /// <summary>
        /// Opens a close-up from its tap zone, taps its (last) object and checks the win and the
        /// reward, then closes it.
        /// </summary>
        private static void OpenAndWinCloseUp<T>(Game game, float x, float y, string name, string reward) where T : BaseCloseUp
        {
            // Open<T> takes the room coordinates of the tap zone and returns the opened close-up
            // of the requested type.
            T closeUp = game.Open<T>(x, y);
            WindowObject[] objects = Game.Field<WindowObject[]>(closeUp, "m_objects");
            // Only the last entry of m_objects is tapped, so this helper wins a close-up only if
            // its winning object comes last in that array.
            game.Tap(objects[objects.Length - 1]);
            // A win is recorded as a "<name>_win" key in Player.Data; only the key's presence is
            // checked, and the name doubles as the failure message.
            Assert.True(game.Player.Data.ContainsKey(name + "_win"), name);
            Assert.Contains(reward, game.Player.Items);
            // BackM plus a 600 run closes the close-up, and minimizing the item panel returns the
            // room to the same state for the next call.
            game.Key(InputKeys.BackM, 600);
            game.MinimizeItemPanel();
        }

        [Fact]
        public void EachCloseUpGivesItsItemWhenItsObjectIsTappedButNotWhileAnItemIsHeld()
        {
            Game game = new Game();
            // medallion_shown is seeded so the medallion sprite is already in the room; in the
            // Scarecrow test the same flag comes from the Scarecrow win.
            game.Player.Data["medallion_shown"] = true;
            game.EnterRoom();
            // The Caret win supplies item_radiolamp, which the next step holds over the Vase.
            OpenAndWinCloseUp<Caret>(game, 1768, 1004, "caret", "item_radiolamp");

            Vase vase = game.Open<Vase>(103, 640);
            WindowObject naildrawer = Game.Field<WindowObject[]>(vase, "m_objects")[0];
            // Dropping the held lamp on the Vase's first object must neither win the Vase nor give
            // its item, which is the "not while an item is held" half of this test.
            game.DropItem("item_radiolamp", () => Game.Center(naildrawer));
            Assert.False(game.Player.Data.ContainsKey("vase_win"));
            Assert.DoesNotContain("item_naildrawer", game.Player.Items);
            game.Key(InputKeys.BackM, 600);
            game.MinimizeItemPanel();

            // Reopened, the Vase is now tapped empty-handed and gives the nail drawer.
            OpenAndWinCloseUp<Vase>(game, 103, 640, "vase", "item_naildrawer");
            OpenAndWinCloseUp<GlobeBox>(game, 1665, 829, "globebox", "item_shoe_02");
            OpenAndWinCloseUp<Medal>(game, 297, 587, "medal", "item_magnet_03");
            // The medallion opens from its own sprite in the room, shown at (33, 65), 200 wide.
            OpenAndWinCloseUp<Medallion>(game, 133, 165, "medallion", "item_safetyfuse");
        }

        [Fact]
        public void TheMagnetDroppedOnTheScarecrowWinsItAndShowsTheMedallionButOnAnotherPuzzleIsKept()
        {
            Game game = new Game();
            game.Player.AddItem("item_magnet_03", 0, 0);
            // vase_win is seeded because the Board needs it before it takes the nail drawer, so
            // the refusal below comes from the wrong item, not from a missing Vase.
            game.Player.Data["vase_win"] = true;
            Scene scene = game.EnterRoom();

            Board board = game.Open<Board>(977, 1127);
            // The magnet is dropped on the middle of the whole Board window; it is refused, so
            // board_open stays unset and the item stays held.
            game.DropItem("item_magnet_03", () => Game.Center(board));
            Assert.False(game.Player.Data.ContainsKey("board_open"));
            Assert.Contains("item_magnet_03", game.Player.Items);
            game.Key(InputKeys.BackM, 600);
            game.MinimizeItemPanel();

            Scarecrow scarecrow = game.Open<Scarecrow>(1570, 452);
            game.DropItem("item_magnet_03", () => Game.Center(scarecrow));
            Assert.True(game.Player.Data.ContainsKey("scarecrow_win"));
            Assert.DoesNotContain("item_magnet_03", game.Player.Items);
            game.Key(InputKeys.BackM, 600);
            game.MinimizeItemPanel();

            // The Scarecrow win sets medallion_shown here, where the close-up test had to seed it
            // by hand.
            Assert.True(game.Player.Data.ContainsKey("medallion_shown"));
            WindowObject medallion = Game.Field<WindowObject>(scene, "m_medallion");
            // The medallion slides into place: frames run until its Y reaches 65 or the 3000 limit
            // passes, and the assert after it fails if the limit ran out.
            game.FramesUntil(() => medallion.Position.Y == 65, 3000);
            Assert.Equal(65, medallion.Position.Y);
            // Opening the Medallion at the tap zone used in the close-up test shows the moved
            // sprite can be tapped there.
            game.Open<Medallion>(133, 165);
        }

        [Fact]
        public void TheNailDrawerOpensTheBoardOnlyAfterTheVaseAndTheKnobIsThenTaken()
        {
            Game game = new Game();
            game.Player.AddItem("item_naildrawer", 0, 0);
            game.EnterRoom();
            Board board = game.Open<Board>(977, 1127);
            // This first drop comes before vase_win is set, so the Board must keep the nail drawer
            // and stay shut.
            game.DropItem("item_naildrawer", () => Game.Center(board));
            Assert.False(game.Player.Data.ContainsKey("board_open"));
            Assert.Contains("item_naildrawer", game.Player.Items);

            // vase_win is set by hand: the Vase itself is played in the close-up test.
            game.Player.Data["vase_win"] = true;
            game.DropItem("item_naildrawer", () => Game.Center(board));
            Assert.True(game.Player.Data.ContainsKey("board_open"));
            // Waiting until the Board has control again lets its opening finish before the item is
            // checked and the knob is tapped.
            game.FramesUntil(() => board.Controlling);
            Assert.DoesNotContain("item_naildrawer", game.Player.Items);
            game.MinimizeItemPanel();
            game.Tap(Game.Field<WindowObject>(board, "m_knob"));
            Assert.True(game.Player.Data.ContainsKey("board_win"));
            Assert.Contains("item_knob_tv", game.Player.Items);
        }

        /// <summary>
        /// Selects the pair of lines under a radio button, then turns a knob a number of times.
        /// </summary>
        private static void TuneRadio(Game game, Radio radio, int button, bool right, int turns)
        {
            // A button tap with a 300 wait selects its pair of lines, and each knob tap gets 150
            // so one turn settles before the next.
            game.Tap(Game.Field<WindowObject[]>(radio, "m_buttons")[button], 300);
            // right picks m_knobRight, otherwise m_knobLeft; the Radio decides which line of the
            // selected pair each knob moves.
            WindowObject knob = Game.Field<WindowObject>(radio, right ? "m_knobRight" : "m_knobLeft");
            for (int i = 0; i < turns; i++)
            {
                game.Tap(knob, 150);
            }
        }

        [Fact]
        public void TheRadioLampPowersTheRadioAndTuningTheLinesOpensItForTheTape()
        {
            Game game = new Game();
            game.Player.AddItem("item_radiolamp", 0, 0);
            game.EnterRoom();
            Radio radio = game.Open<Radio>(1441, 744);
            // The lamp has to land on the m_radioLamp socket itself rather than on the window
            // centre.
            game.DropItem("item_radiolamp", () => Game.Center(Game.Field<WindowObject>(radio, "m_radioLamp")));
            Assert.True(game.Player.Data.ContainsKey("radio_lamp_put"));
            Assert.DoesNotContain("item_radiolamp", game.Player.Items);
            // The skip offer shows once the lamp is in, with no other input.
            game.Frames(300);
            Assert.True(Game.Field<WindowObject>(radio, "m_helpButton").Visible);
            game.MinimizeItemPanel();

            // From any start: all lines to cell 0, where a line held at the edge lets its partner
            // move alone, then onto the cells 2, 7, 4, 1.
            TuneRadio(game, radio, 0, false, 8);
            TuneRadio(game, radio, 2, false, 8);
            TuneRadio(game, radio, 1, true, 7);
            TuneRadio(game, radio, 2, false, 4);
            TuneRadio(game, radio, 2, true, 1);
            // After the first five tunings the arrangement is not yet complete, so radio_open must
            // still be absent before the last two tunings.
            Assert.False(game.Player.Data.ContainsKey("radio_open"));
            TuneRadio(game, radio, 0, false, 2);
            TuneRadio(game, radio, 0, true, 2);
            // radio_open and the Radio's control are awaited together, so the tape is tapped only
            // after the opening has played.
            game.FramesUntil(() => game.Player.Data.ContainsKey("radio_open") && radio.Controlling);
            Assert.True(game.Player.Data.ContainsKey("radio_open"));

            game.Tap(Game.Field<WindowObject>(radio, "m_videoTape"));
            Assert.True(game.Player.Data.ContainsKey("radio_win"));
            Assert.Contains("item_videotape", game.Player.Items);
        }

        [Fact]
        public void TheLeverPullsOnlyOnceFusedAndThenTheRoomLowersThePainting()
        {
            Game game = new Game();
            game.Player.AddItem("item_safetyfuse", 0, 0);
            game.Player.Data["medallion_win"] = true;
            game.EnterRoom();
            Lever lever = game.Open<Lever>(1331, 635);
            WindowObject leverUp = Game.Field<WindowObject>(lever, "m_leverUp");
            // Pulling the lever before a fuse is in must not win it.
            game.Tap(leverUp);
            Assert.False(game.Player.Data.ContainsKey("lever_win"));

            // The fuse is dropped on the middle of the Lever window, which takes it and sets
            // lever_fused.
            game.DropItem("item_safetyfuse", () => Game.Center(lever));
            Assert.True(game.Player.Data.ContainsKey("lever_fused"));
            Assert.DoesNotContain("item_safetyfuse", game.Player.Items);
            game.MinimizeItemPanel();
            game.Tap(leverUp);
            Assert.True(game.Player.Data.ContainsKey("lever_win"));
            // painting_shown is checked after BackM closes the Lever and the room has had 600 to
            // react.
            game.Key(InputKeys.BackM, 600);
            Assert.True(game.Player.Data.ContainsKey("painting_shown"));
        }

        [Fact]
        public void AShoeBoxButtonTurnsItsFourPiecesAndTheSolvedBoxGivesTheShoe()
        {
            Game game = new Game();
            game.EnterRoom();
            ShoeBox box = game.Open<ShoeBox>(752, 985);
            WindowObject[] figures = Game.Field<WindowObject[]>(box, "m_figures");
            // cellOf reads each figure's current cell from its m_index, so the checks follow cells
            // rather than array positions.
            System.Func<int, int> cellOf = piece => Game.Field<int>(figures[piece], "m_index");
            int[] before = new int[figures.Length];
            for (int i = 0; i < figures.Length; i++)
            {
                // Every figure's cell is recorded before the turn, to compare against afterwards.
                before[i] = cellOf(i);
            }
            // The first button turns the diamond 0, 5, 9, 4: each piece on it moves one step round.
            game.Tap(Game.Field<ButtonObject[]>(box, "m_buttons")[0]);
            // The turn is animated, so frames run until the figure that started in cell 0 has left
            // it; this requires some figure to start in cell 0.
            game.FramesUntil(() => cellOf(System.Array.IndexOf(before, 0)) != 0);
            int[] path = { 0, 5, 9, 4 };
            for (int i = 0; i < figures.Length; i++)
            {
                int step = System.Array.IndexOf(path, before[i]);
                // A piece on the path must now sit one step further round. For example, a piece at
                // 9 (step 2) moves to path[3] = 4, and one at 4 wraps to path[0] = 0. Pieces off
                // the path must stay put.
                Assert.Equal(step < 0 ? before[i] : path[(step + 1) % 4], cellOf(i));
            }
            // A tap at local (1700, 900) on the unsolved box must not give the shoe.
            game.Tap(Game.Local(box, 1700, 900));
            Assert.DoesNotContain("item_shoe_01", game.Player.Items);

            // The start is shuffled at random: the box is solved through its paid help.
            game.Controller.Store.AnswerPaid(true);
            game.Tap(Game.Field<ButtonObject>(box, "m_helpButton"));
            game.FramesUntil(() => game.Top<GameDialog>() != null);
            // The help button opens a GameDialog, and its second child is tapped to accept; with
            // the store answering paid, the box then solves itself.
            game.Tap(game.Top<GameDialog>().Children[1]);
            game.FramesUntil(() => game.Player.Data.ContainsKey("shoe_box_open") && box.Controlling);
            Assert.True(game.Player.Data.ContainsKey("shoe_box_open"));
            // A tap at the same local point as the unsolved tap above now takes the shoe.
            game.Tap(Game.Local(box, 970, 545));
            Assert.True(game.Player.Data.ContainsKey("shoe_box_win"));
            Assert.Contains("item_shoe_01", game.Player.Items);
        }
    }
}
