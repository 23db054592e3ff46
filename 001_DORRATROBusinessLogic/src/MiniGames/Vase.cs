/*
 * Sets up the vase close-up through BaseCloseUp, using the key vase, the item item_naildrawer and
 * one sprite at (177, 106). Board accepts that drawer only after vase_win is set.
 */
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic.MiniGames
{
    public class Vase : BaseCloseUp
    {
        public Vase(GameController controller, PlayerBase player, Vector2 startPosition) : 
            base(
                controller,
                controller.CreateSprite(
                    "vase_back", 
                    startPosition),
                player,
                "vase",
                "item_naildrawer",
                new Pair<string, Vector2>(
                    "vase_naildrawer",
                    new Vector2(
                        177,
                        106)))
        {
        }
    }
}
