/*
 * Drives the later room puzzles through the shared Game harness. Each test starts a fresh game
 * with the items and flags that earlier puzzles would give, opens a puzzle from its tap zone in
 * background units, and plays it with touches, swipes and item drops. Private fields are read only
 * to locate pieces and check state. Progress is judged by the player's data flags and items. Swipe
 * and the aquarium helpers send touches straight to the controller, so a finger can stay down
 * across many frames.
 */
using System;
using System.Collections.Generic;
using DORRATRO.BusinessLogic;
using DORRATRO.BusinessLogic.MiniGames;
using ElmeTro.UI;
using ElmeTro.Utility;
using Xunit;

namespace DORRATRO.Tests
{
    /// <summary>
    /// The later puzzles of the room, each opened from its tap zone and won with touches and item
    /// drops.
    /// </summary>
    [Collection("Game")]
    public class LatePuzzleTests
    {
        /// <summary>
        /// One finger pressed at the first point, moved through the others and lifted at the last.
        /// </summary>
        private static void Swipe(Game game, IList<Vector2> points, int wait = 400)
        {
            // Every event uses touch slot 0; the frames between events give the puzzle real time
            // to react, as Game.Drag does.
            game.Controller.OnTouch(points[0].X, points[0].Y, true, false, 0);
            game.Frames(30);
            for (int i = 1; i < points.Count; i++)
            {
                game.Controller.OnTouch(points[i].X, points[i].Y, false, false, 0);
                game.Frames(20);
            }
            // With a single point, the finger is pressed and lifted at the same place, which makes
            // a tap.
            Vector2 last = points[points.Count - 1];
            game.Controller.OnTouch(last.X, last.Y, false, true, 0);
            game.Frames(wait);
        }

        /// <summary>
        /// The magnet x, from 200 to 1680, that keeps the hooked gear farthest from every front fish
        /// now and over the next 600 ms, measured as the puzzle measures it.
        /// </summary>
        private static float SafeMagnetX(Aquarium aquarium)
        {
            // Only layers 1 and 2 are searched for fish; layer 0 is skipped.
            Window[] layers = Game.Field<Window[]>(aquarium, "m_layers");
            WindowObject gear = Game.Field<WindowObject>(aquarium, "m_gear");
            // shift is the magnet's x offset from the gear, so a magnet at x puts the gear at x -
            // shift.
            float shift = Game.Field<WindowObject>(aquarium, "m_magnet").Position.X - gear.Position.X;
            // Starting bestDistance at -1 lets the first candidate win even when there are no
            // fish: nearest then stays float.MaxValue, and 200 is returned.
            float best = 200;
            float bestDistance = -1;
            // 38 candidates, 200, 240, … 1680, in the puzzle's own units.
            for (float x = 200; x <= 1680; x += 40)
            {
                float nearest = float.MaxValue;
                for (int layer = 1; layer < 3; layer++)
                {
                    foreach (WindowObject fish in layers[layer].Children)
                    {
                        // A fish's centre is its position plus half its sprite size, scaled by its
                        // layer so that it is in the gear's units.
                        Vector2 centre = new Vector2(fish.Position.X + fish.Sprite.Size.X / 2, fish.Position.Y + fish.Sprite.Size.Y / 2) * layers[layer].Scale;
                        // Five samples, at 0, 150, 300, 450 and 600 ms, push the centre along x by
                        // m_impulse per ms; only sideways motion is predicted.
                        for (int ms = 0; ms <= 600; ms += 150)
                        {
                            Vector2 ahead = centre + new Vector2(Game.Field<float>(fish, "m_impulse") * ms, 0);
                            nearest = Math.Min(nearest, ahead.Distance(new Vector2(x - shift, gear.Position.Y)));
                        }
                    }
                }
                // Strict greater-than keeps the leftmost x when distances tie.
                if (nearest > bestDistance)
                {
                    bestDistance = nearest;
                    best = x;
                }
            }
            return best;
        }

        /// <summary>
        /// Drags the magnet over the gear and lets it drop; while it lifts the hooked gear, the
        /// finger steers it clear of the fish. Returns whether the gear came up.
        /// </summary>
        private static bool FishTheGear(Game game, Aquarium aquarium)
        {
            WindowObject magnet = Game.Field<WindowObject>(aquarium, "m_magnet");
            WindowObject gear = Game.Field<WindowObject>(aquarium, "m_gear");
            // A two-point swipe carries the magnet from its sprite centre to the gear's x at
            // height 500 and releases it there.
            Swipe(game, new[] { Game.Center(magnet), Game.Local(aquarium, gear.Position.X, 500) }, 100);
            // The release must have set the magnet moving; otherwise the drop missed and the test
            // fails at once.
            Assert.True(Game.Field<bool>(aquarium, "m_magnetMove"));
            // If nothing is hooked within 4 s, the attempt counts as lost and the caller may
            // retry.
            if (!game.FramesUntil(() => Game.Field<bool>(aquarium, "m_gearHooked"), 4000))
            {
                return false;
            }

            // The finger is pressed at the magnet's current x and stays down for the whole lift.
            Vector2 finger = Game.Local(aquarium, magnet.Position.X, 500);
            game.Controller.OnTouch(finger.X, finger.Y, true, false, 0);
            // On each 20 ms frame, the safest x is computed afresh because the fish keep moving.
            // The loop ends when the gear is knocked off or won.
            while (Game.Field<bool>(aquarium, "m_gearHooked") && !Game.Field<bool>(aquarium, "m_gearWin"))
            {
                finger = Game.Local(aquarium, SafeMagnetX(aquarium), 500);
                game.Controller.OnTouch(finger.X, finger.Y, false, false, 0);
                game.Frames(20);
            }
            game.Controller.OnTouch(finger.X, finger.Y, false, true, 0);
            // The result is read after the finger is lifted.
            return Game.Field<bool>(aquarium, "m_gearWin");
        }

        [Fact]
        public void AquariumTheFittedMagnetFishesUpTheGear()
        {
            Game game = Game.InRoom(new[] { "item_magnet" });
            Aquarium aquarium = game.Open<Aquarium>(1341, 1116);
            WindowObject magnet = Game.Field<WindowObject>(aquarium, "m_magnet");
            // The magnet stays hidden until the item is dropped on it.
            Assert.False(magnet.Visible);
            game.DropItem("item_magnet", () => Game.Center(magnet));
            game.MinimizeItemPanel();
            Assert.True(magnet.Visible);
            // Fitting the magnet uses up the item.
            Assert.DoesNotContain("item_magnet", game.Player.Items);

            bool won = false;
            // At most four tries are made, and the loop stops at the first success.
            for (int attempt = 0; attempt < 4 && !won; attempt++)
            {
                won = FishTheGear(game, aquarium);
                // A gear knocked loose falls back to the floor before the next try.
                if (!won)
                {
                    game.FramesUntil(() => !Game.Field<bool>(aquarium, "m_magnetMove") && Game.Field<WindowObject>(aquarium, "m_gear").Position.Y == 985, 8000);
                }
            }
            Assert.True(won);
            // Tapping the raised gear collects it as item_gear.
            game.Tap(Game.Field<WindowObject>(aquarium, "m_gear"));
            Assert.True(game.Player.Data.ContainsKey("aquarium_win"));
            Assert.Contains("item_gear", game.Player.Items);
        }

        [Fact]
        public void LampTheRazorIsTakenOnlyOnceTheLampIsFitted()
        {
            Game game = Game.InRoom(new[] { "item_lamp" });
            Lamp lamp = game.Open<Lamp>(1219.5f, 641.5f);
            // In the dark the razor cannot be taken.
            game.Tap(Game.Field<WindowObject>(lamp, "m_razor"));
            Assert.False(game.Player.Data.ContainsKey("lamp_win"));

            // The lamp goes on local point 650, 500, with 1200 ms of frames before the razor is
            // tapped again.
            game.DropItem("item_lamp", () => Game.Local(lamp, 650, 500), 1200);
            game.MinimizeItemPanel();
            // The lamp is used up when fitted.
            Assert.DoesNotContain("item_lamp", game.Player.Items);
            game.Tap(Game.Field<WindowObject>(lamp, "m_razor"));
            Assert.True(game.Player.Data.ContainsKey("lamp_win"));
            Assert.Contains("item_razor", game.Player.Items);
        }

        [Fact]
        public void ClockTheTimeSetBeforeTheGearOpensTheBoxOnceTheGearIsFitted()
        {
            Game game = Game.InRoom(new[] { "item_gear", "item_arrow" });
            Clock clock = game.Open<Clock>(537, 537);
            game.DropItem("item_arrow", () => Game.Local(clock, 300, 300));
            game.MinimizeItemPanel();
            Assert.DoesNotContain("item_arrow", game.Player.Items);

            // The minute hand turned clockwise from 12 to 40 past; the hour hand stays at 3.
            Vector2 pivot = Game.Field<WindowObject>(clock, "m_arrow1").ActualPosition;
            // The swipe follows a circle of radius 150 clock units round the minute hand's pivot,
            // scaled to the screen.
            float radius = 150 * clock.Scale;
            List<Vector2> arc = new List<Vector2>();
            // Angles 0, 7, … 238 give 35 points; at 6 degrees a minute, 40 minutes would be 240
            // degrees.
            for (int degrees = 0; degrees <= 238; degrees += 7)
            {
                double angle = degrees * Math.PI / 180;
                // Using x = sin and y = -cos puts 0 degrees straight up, with angles turning
                // clockwise, because screen y grows downward; at 90 degrees, the point lies one
                // radius to the right.
                arc.Add(pivot + new Vector2((float)Math.Sin(angle), -(float)Math.Cos(angle)) * radius);
            }
            Swipe(game, arc);
            // These are the values the puzzle stored from the swipe; the box stays shut until the
            // gear is fitted.
            Assert.Equal(0, game.Player.Data["clock_hours"]);
            Assert.Equal(40, game.Player.Data["clock_minutes"]);
            Assert.False(game.Player.Data.ContainsKey("clock_open"));

            // The gear is dropped on m_gear1's centre, and then the set time opens the box.
            game.DropItem("item_gear", () => Game.Center(Game.Field<WindowObject>(clock, "m_gear1")), 1200);
            game.MinimizeItemPanel();
            Assert.True(game.Player.Data.ContainsKey("clock_open"));
            game.Tap(Game.Field<WindowObject>(clock, "m_lighter"));
            Assert.True(game.Player.Data.ContainsKey("clock_win"));
            Assert.Contains("item_lighter", game.Player.Items);
        }

        [Fact]
        public void SafeOpensOnFourTwoEightOnly()
        {
            // The win flags of three earlier puzzles are given up front.
            Game game = Game.InRoom(new string[0], "tv_win", "lamp_win", "chess_win");
            Safe safe = game.Open<Safe>(777, 610);
            WindowObject[] knobs = Game.Field<WindowObject[]>(safe, "m_knobs");
            // Seven taps on the last knob come first, to show that 4-2-7 leaves the safe shut.
            int[] turns = { 4, 2, 7 };
            for (int knob = 0; knob < 3; knob++)
            {
                for (int i = 0; i < turns[knob]; i++)
                {
                    game.Tap(knobs[knob], 450);
                }
            }
            Assert.Equal(7, game.Player.Data["safe_number_2"]);
            Assert.False(game.Player.Data.ContainsKey("safe_open"));

            // The eighth tap makes 4-2-8; the 2 s of frames pass before safe_open is checked.
            game.Tap(knobs[2], 2000);
            Assert.True(game.Player.Data.ContainsKey("safe_open"));
            game.Tap(Game.Field<WindowObject>(safe, "m_key"));
            Assert.True(game.Player.Data.ContainsKey("safe_win"));
            Assert.Contains("item_key", game.Player.Items);
        }

        [Fact]
        public void FridgeTheLighterOnTheBurnerOpensTheDoorToTheKing()
        {
            Game game = Game.InRoom(new[] { "item_lighter" });
            Fridge fridge = game.Open<Fridge>(1864, 744.5f);
            // The lighter is dropped on the burner's centre, and 1600 ms pass before fridge_lit is
            // checked.
            game.DropItem("item_lighter", () => Game.Center(Game.Field<WindowObject>(fridge, "m_burner")), 1600);
            game.MinimizeItemPanel();
            Assert.True(game.Player.Data.ContainsKey("fridge_lit"));
            Assert.DoesNotContain("item_lighter", game.Player.Items);
            game.Tap(Game.Field<WindowObject>(fridge, "m_king"));
            Assert.True(game.Player.Data.ContainsKey("fridge_win"));
            Assert.Contains("item_king", game.Player.Items);
        }

        [Fact]
        public void CageOpensOnlyOnceTheTvIsWonAndGivesTheMagnet()
        {
            Game game = Game.InRoom(new string[0]);
            Scene scene = game.Top<Scene>();
            // Before tv_win, the cage zone opens no Cage window.
            game.Tap(Game.Local(scene, 1031.5f, 317.5f), 600);
            Assert.Null(game.Top<Cage>());

            // Setting the flag directly and then running 100 ms of frames is enough for the room
            // to set cage_open and show its magnet.
            game.Player.Data["tv_win"] = true;
            game.Frames(100);
            Assert.True(game.Player.Data.ContainsKey("cage_open"));
            WindowObject roomMagnet = Game.Field<WindowObject>(scene, "m_cageMagnet");
            Assert.True(roomMagnet.Visible);
            Cage cage = game.Open<Cage>(1031.5f, 317.5f);
            game.Tap(Game.Field<WindowObject>(cage, "m_magnet"));
            Assert.True(game.Player.Data.ContainsKey("cage_win"));
            Assert.Contains("item_magnet", game.Player.Items);
            // Taking the magnet in the cage also hides its copy in the room.
            Assert.False(roomMagnet.Visible);
        }

        [Fact]
        public void SuitcaseTheKeyOpensItAndItsSpotThenOpensTheFinal()
        {
            Game game = Game.InRoom(new[] { "item_key" });
            Suitcase suitcase = game.Open<Suitcase>(1024.5f, 844.5f);
            // Dropping the key at local 650, 525 sets suitcase_win and uses the key up.
            game.DropItem("item_key", () => Game.Local(suitcase, 650, 525), 2000);
            game.MinimizeItemPanel();
            Assert.True(game.Player.Data.ContainsKey("suitcase_win"));
            Assert.DoesNotContain("item_key", game.Player.Items);

            // Leaving the puzzle with Back sets suitcase_open, and after that the same tap zone
            // opens Final, which Open asserts.
            game.Key(InputKeys.BackM);
            Assert.True(game.Player.Data.ContainsKey("suitcase_open"));
            game.Open<Final>(1024.5f, 844.5f);
        }

        [Fact]
        public void PaintingOpensFromTheShownPaintingAndItsColumnsSlideByWholeCells()
        {
            Game game = Game.InRoom(new string[0], "painting_shown");
            // An answer of paid is set before the help button is used.
            game.Controller.Store.AnswerPaid(true);
            Painting painting = game.Open<Painting>(1024, 600);
            object[] cells = Game.Field<object[]>(painting, "m_cells");
            WindowObject piece = (WindowObject)cells[0];
            int column = Game.Field<int>(piece, "m_x");
            // Columns below 6 slide right and the others slide left; cellWidth points the same
            // way.
            int step = column < 6 ? 1 : -1;
            Vector2 from = Game.Center(piece);
            // One cell is 172 painting units, scaled to the screen.
            Vector2 cellWidth = new Vector2(172 * painting.Scale * step, 0);

            // Less than half a cell sideways snaps the column back.
            Swipe(game, new[] { from, from + cellWidth * 0.2f, from + cellWidth * 0.4f });
            Assert.Equal(column, Game.Field<int>(piece, "m_x"));

            // A whole cell moves the column over and its neighbour into the gap.
            WindowObject neighbour = null;
            // The neighbour is the cell one column over in the same row as the piece.
            foreach (WindowObject cell in cells)
            {
                if (Game.Field<int>(cell, "m_x") == column + step && Game.Field<int>(cell, "m_y") == Game.Field<int>(piece, "m_y"))
                {
                    neighbour = cell;
                }
            }
            // This swipe ends exactly one cell over.
            Swipe(game, new[] { from, from + cellWidth * 0.3f, from + cellWidth * 0.7f, from + cellWidth });
            Assert.Equal(column + step, Game.Field<int>(piece, "m_x"));
            Assert.Equal(column, Game.Field<int>(neighbour, "m_x"));

            // Tapping the help button and then the dialog's second child sets painting_open.
            game.Tap(Game.Field<ButtonObject>(painting, "m_helpButton"), 600);
            game.Tap(game.Top<GameDialog>().Children[1], 600);
            Assert.True(game.Player.Data.ContainsKey("painting_open"));
            game.Tap(Game.Field<WindowObject>(painting, "m_figureGlow"));
            Assert.True(game.Player.Data.ContainsKey("painting_win"));
            Assert.Contains("item_hanoi_figure", game.Player.Items);
        }
    }
}
