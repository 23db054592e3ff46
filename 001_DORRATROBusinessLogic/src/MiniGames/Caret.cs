/*
 * Close-up whose single "caret_lamp" sprite at (175, 414) yields "item_radiolamp" once, tracked
 * under the "caret_win" flag.
 */
using DORRATRO.BusinessLogic;
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic.MiniGames
{
    public class Caret : BaseCloseUp
    {
        public Caret(GameController controller, PlayerBase player, Vector2 startPosition)
            : base(controller, controller.CreateSprite("caret_back", startPosition), player, "caret", "item_radiolamp",
            new Pair<string, Vector2>("caret_lamp", new Vector2(175, 414)))
        {
        }
    }
}
