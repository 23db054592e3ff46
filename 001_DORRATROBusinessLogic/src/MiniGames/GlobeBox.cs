/*
 * Close-up whose single "globebox_shoe" sprite at (277, 148) gives the player "item_shoe_02" once,
 * recorded under the "globebox_win" flag.
 */
using DORRATRO.BusinessLogic;
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic.MiniGames
{
    public class GlobeBox : BaseCloseUp
    {
        public GlobeBox(GameController controller, PlayerBase player, Vector2 startPosition)
            : base(controller, controller.CreateSprite("globebox_back", startPosition), player, "globebox", "item_shoe_02",
            new Pair<string, Vector2>("globebox_shoe", new Vector2(277, 148)))
        {
        }
    }
}
