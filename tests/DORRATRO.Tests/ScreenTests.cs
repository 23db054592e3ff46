/*
 * Opens each screen listed below once, along with the reset dialog, the final screen and the
 * ending comic, while capturing everything written to standard error. The test then fails if that
 * log mentions a sprite error, a sound that failed to init or an exception. All items and several
 * flags are set beforehand, so screens that depend on them are built with their full content.
 */
using System;
using System.IO;
using DORRATRO.BusinessLogic;
using DORRATRO.BusinessLogic.MiniGames;
using ElmeTro.UI;
using Xunit;

namespace DORRATRO.Tests
{
    /// <summary>
    /// Every screen of the game opens with every sprite it creates declared in the sprite data and
    /// every sound it plays present.
    /// </summary>
    [Collection("Game")]
    public class ScreenTests
    {
        /// <summary>
        /// Every one of these items is added before the room is entered, so screens that show held
        /// items have them to create.
        /// </summary>
        private static readonly string[] s_items =
        {
            "item_arrow", "item_gear", "item_hanoi_figure", "item_insulating_tape", "item_key", "item_king",
            "item_knob_tv", "item_lamp", "item_lighter", "item_magnet", "item_magnet_03", "item_naildrawer",
            "item_radiolamp", "item_razor", "item_safetyfuse", "item_scissor", "item_scissor_bottom",
            "item_scissor_top", "item_shoe_01", "item_shoe_02", "item_spray_bulb", "item_videotape"
        };

        /// <summary>
        /// Checking that the screen is gone after Back makes sure the next Open taps the room
        /// rather than a leftover screen.
        /// </summary>
        private static void OpenAndClose<T>(Game game, float x, float y) where T : WindowObject
        {
            game.Open<T>(x, y);
            game.Key(InputKeys.BackM, 500);
            Assert.Null(game.Top<T>());
        }

        [Fact]
        public void EveryScreenFindsItsSpritesAndSounds()
        {
            TextWriter errors = Console.Error;
            StringWriter log = new StringWriter();
            // The synchronized wrapper sends writes from any thread into one buffer; the original
            // writer is restored in finally even when an assertion fails.
            Console.SetError(TextWriter.Synchronized(log));
            try
            {
                Game game = new Game();
                // The reset dialog is opened only to build its sprites and is dismissed with Back,
                // so nothing is cleared.
                game.Tap(Game.Field<ButtonObject>(game.Top<MainMenu>(), "m_resetbutton"), 600);
                Assert.NotNull(game.Top<GameDialog>());
                game.Key(InputKeys.BackM);
                foreach (string item in s_items)
                {
                    game.Player.AddItem(item, 0, 0);
                }
                // These flags go in before the room is entered, so the room and its screens start
                // with them already set.
                game.Player.Data["painting_shown"] = true;
                game.Player.Data["medallion_shown"] = true;
                game.Player.Data["tv_win"] = true;
                game.EnterRoom();

                OpenAndClose<Chess>(game, 132, 1029);
                OpenAndClose<Board>(game, 977, 1127);
                OpenAndClose<Radio>(game, 1441, 744);
                OpenAndClose<Lever>(game, 1331, 635);
                OpenAndClose<ShoeBox>(game, 752, 985);
                OpenAndClose<Tv>(game, 679, 760);
                OpenAndClose<HanoiTower>(game, 484, 904);
                OpenAndClose<ShoeShelf>(game, 241, 836);
                OpenAndClose<Watchmaker>(game, 420, 433);
                OpenAndClose<Aquarium>(game, 1341, 1116);
                OpenAndClose<Lamp>(game, 1219, 641);
                OpenAndClose<Clock>(game, 537, 537);
                OpenAndClose<Safe>(game, 777, 610);
                OpenAndClose<Fridge>(game, 1864, 744);
                OpenAndClose<Cage>(game, 1031, 317);
                OpenAndClose<Vase>(game, 103, 640);
                OpenAndClose<GlobeBox>(game, 1665, 829);
                OpenAndClose<Caret>(game, 1768, 1004);
                OpenAndClose<Medal>(game, 297, 587);
                OpenAndClose<Scarecrow>(game, 1569, 452);
                OpenAndClose<Painting>(game, 1020, 600);
                OpenAndClose<Medallion>(game, 130, 160);
                OpenAndClose<Suitcase>(game, 1024, 844);
                // Final opens at the same point as the Suitcase once suitcase_win is set and
                // frames have run.
                game.Player.Data["suitcase_win"] = true;
                game.Frames(300);
                OpenAndClose<Final>(game, 1024, 844);

                // Setting game_over and running frames brings up the ending comic, and a center
                // tap closes it back to the main menu.
                game.Player.Data["game_over"] = true;
                game.Frames(1500);
                Assert.NotNull(game.Top<BaseComics>());
                game.Tap(640, 360, 1600);
                Assert.NotNull(game.Top<MainMenu>());
            }
            finally
            {
                Console.SetError(errors);
            }
            // The log is searched after the writer is restored, so the whole run's output, ending
            // included, is checked.
            Assert.DoesNotContain("SPRITE ERROR", log.ToString());
            Assert.DoesNotContain("Failed to init sound", log.ToString());
            Assert.DoesNotContain("Exception", log.ToString());
        }
    }
}
