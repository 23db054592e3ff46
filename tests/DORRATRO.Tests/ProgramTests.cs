/*
 * Drives the real game controller through its program-level jobs: play, back navigation, the item
 * panel, saving across a new game, reset, sound and exit. Each test builds its own Game and taps
 * buttons looked up by private field name or by screen point. It then checks which screen is on
 * top with Top and reads private state with Field. The "Game" collection stops xUnit from running
 * these tests in parallel with others in that collection, since sound flags and saved progress
 * outlive one test.
 */
using DORRATRO.BusinessLogic;
using DORRATRO.BusinessLogic.MiniGames;
using ElmeTro.UI;
using ElmeTro.Utility;
using Xunit;

namespace DORRATRO.Tests
{
    /// <summary>
    /// The program's own jobs, played through the real controller in a real window.
    /// </summary>
    [Collection("Game")]
    public class ProgramTests
    {
        /// <summary>
        /// Only works while a MainMenu is on the screen stack, because the field is read from the
        /// top MainMenu.
        /// </summary>
        private static ButtonObject MenuButton(Game game, string field)
        {
            return Game.Field<ButtonObject>(game.Top<MainMenu>(), field);
        }

        [Fact]
        public void PlayEntersTheRoomThroughTheIntroComicAndClosingItBringsTheUiBack()
        {
            Game game = new Game();
            Assert.NotNull(game.Top<MainMenu>());
            // Tapping Play swaps the menu for the room, opens the intro comic over it and writes
            // an "initial" entry into player data.
            game.Tap(MenuButton(game, "m_playButton"), 1200);
            Assert.Null(game.Top<MainMenu>());
            Assert.NotNull(game.Top<Scene>());
            Assert.NotNull(game.Top<BaseComics>());
            Assert.True(game.Player.Data.ContainsKey("initial"));
            TopPanel panel = Game.Field<TopPanel>(game.Controller, "m_topPanel");
            // While the comic shows, the top panel sits above the window edge at a negative Y.
            Assert.True(panel.Position.Y < 0);

            game.Frames(1200);
            // After frames run, a tap at the window center closes the comic and the panel comes
            // back to Y 0.
            game.Tap(640, 360, 1600);
            Assert.Null(game.Top<BaseComics>());
            Assert.Equal(0, panel.Position.Y);
        }

        [Fact]
        public void BackClosesAPuzzleFirstThenTheRoomAndTheTopPanelButtonLeavesTheRoom()
        {
            Game game = new Game();
            game.EnterRoom();
            game.Open<Vase>(100, 640);
            // Back unwinds one layer per press: the open Vase goes first, and the room closes only
            // on the second press.
            game.Key(InputKeys.BackM);
            Assert.Null(game.Top<Vase>());
            Assert.NotNull(game.Top<Scene>());
            game.Key(InputKeys.BackM);
            Assert.Null(game.Top<Scene>());
            Assert.NotNull(game.Top<MainMenu>());

            // Leaving through the top panel's menu button must also land on the main menu.
            game.EnterRoom();
            TopPanel panel = Game.Field<TopPanel>(game.Controller, "m_topPanel");
            game.Tap(Game.Field<ButtonObject>(panel, "m_menuButton"), 600);
            Assert.Null(game.Top<Scene>());
            Assert.NotNull(game.Top<MainMenu>());
        }

        [Fact]
        public void SpaceSwitchesTheItemPanelInTheRoomOnly()
        {
            Game game = new Game();
            Inventory inventory = Game.Field<Inventory>(game.Controller, "m_inventory");
            // On the main menu Space leaves the inventory minimized; it moves the panel only
            // inside the room.
            game.Key(InputKeys.ZoomM);
            Assert.True(Game.Field<bool>(inventory, "m_minimized"));
            game.EnterRoom();
            float low = inventory.Position.Y;
            // A smaller Y means the panel has risen, and a second press must restore the exact
            // starting value.
            game.Key(InputKeys.ZoomM);
            Assert.True(inventory.Position.Y < low);
            game.Key(InputKeys.ZoomM);
            Assert.Equal(low, inventory.Position.Y);
        }

        [Fact]
        public void ProgressAndItemsSurviveARestart()
        {
            Game game = new Game();
            game.EnterRoom();
            Vase vase = game.Open<Vase>(100, 640);
            WindowObject[] objects = Game.Field<WindowObject[]>(vase, "m_objects");
            // Tapping the vase's first object wins it and yields the nail drawer item.
            game.Tap(objects[0]);
            Assert.Contains("item_naildrawer", game.Player.Items);

            // A second Game built with true sees the first one's flags and item, and its inventory
            // panel holds exactly one entry, so saved items are also put back on screen.
            Game again = new Game(true);
            Assert.True(again.Player.Data.ContainsKey("vase_win"));
            Assert.True(again.Player.Data.ContainsKey("initial"));
            Assert.Equal(new[] { "item_naildrawer" }, again.Player.Items.ToArray());
            Inventory inventory = Game.Field<Inventory>(again.Controller, "m_inventory");
            Assert.Single(Game.Field<System.Collections.IList>(inventory, "m_items"));
        }

        [Fact]
        public void ResetClearsProgressThroughItsDialogButNotOnATouchOutside()
        {
            Game game = new Game();
            game.Player.Data["vase_win"] = true;
            game.Player.AddItem("item_naildrawer", 0, 0);
            game.Tap(MenuButton(game, "m_resetbutton"), 600);
            Assert.NotNull(game.Top<GameDialog>());
            // A tap in the corner, outside the dialog, dismisses it without clearing progress.
            game.Tap(5, 5, 600);
            Assert.Null(game.Top<GameDialog>());
            Assert.True(game.Player.Data.ContainsKey("vase_win"));

            game.Tap(MenuButton(game, "m_resetbutton"), 600);
            GameDialog dialog = game.Top<GameDialog>();
            // The dialog's second child confirms the reset: puzzle flags and items go, but the
            // system language entry stays.
            game.Tap(dialog.Children[1], 600);
            Assert.Null(game.Top<GameDialog>());
            Assert.False(game.Player.Data.ContainsKey("vase_win"));
            Assert.Empty(game.Player.Items);
            Assert.True(game.Player.Data.ContainsKey("system_lang"));
        }

        [Fact]
        public void TheSoundButtonSwitchesSoundAndMusic()
        {
            Game game = new Game();
            Assert.True(GameSound.SoundEnabled);
            // One button turns both sound and music off and hides itself; its disabled twin turns
            // both back on.
            game.Tap(MenuButton(game, "m_soundEnabledButton"), 600);
            Assert.False(GameSound.SoundEnabled);
            Assert.False(GameSound.MusicEnabled);
            Assert.False(MenuButton(game, "m_soundEnabledButton").Visible);
            game.Tap(MenuButton(game, "m_soundDisabledButton"), 600);
            Assert.True(GameSound.SoundEnabled);
            Assert.True(GameSound.MusicEnabled);
        }

        [Fact]
        public void TheExitButtonClosesTheWindow()
        {
            Game game = new Game();
            // The exit button is the right-hand button that is not a sound button.
            ButtonObject exit = null;
            // If several children match, the loop keeps the last one in child order.
            foreach (WindowObject child in game.Top<MainMenu>().Children)
            {
                if (child is ButtonObject && Game.Center(child).X > 700
                    && child != MenuButton(game, "m_soundEnabledButton") && child != MenuButton(game, "m_soundDisabledButton"))
                {
                    exit = (ButtonObject)child;
                }
            }
            game.Tap(exit, 600);
            Assert.False(game.WindowExists);
        }
    }
}
