/*
 * Close-up whose single "medal_magnet" sprite at (348, 421) gives "item_magnet_03" once, recorded
 * under the "medal_win" flag.
 */
using DORRATRO.BusinessLogic;
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic.MiniGames
{
    public class Medal : BaseCloseUp
    {
        public Medal(GameController controller, PlayerBase player, Vector2 startPosition)
            : base(controller, controller.CreateSprite("medal_back", startPosition), player, "medal", "item_magnet_03",
            new Pair<string, Vector2>("medal_magnet", new Vector2(348, 421)))
        {
        }
    }
}
