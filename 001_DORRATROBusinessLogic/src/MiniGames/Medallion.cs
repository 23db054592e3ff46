/*
 * Sets up the medallion close-up entirely through BaseCloseUp, using the key medallion, the item
 * item_safetyfuse and two fuse sprites at (332, 364) and (479, 364). Lever accepts that fuse only
 * once medallion_win is set.
 */
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic.MiniGames
{
    public class Medallion : BaseCloseUp
    {
        public Medallion(GameController controller, PlayerBase player, Vector2 startPosition) : 
            base(
                controller,
                controller.CreateSprite(
                    "medallion_back", 
                    startPosition),
                player,
                "medallion",
                "item_safetyfuse",
                new Pair<string, Vector2>(
                    "medallion_fuse_p1", 
                    new Vector2(
                        332, 
                        364)),
                new Pair<string, Vector2>(
                    "medallion_fuse_p2",
                    new Vector2(
                        479,
                        364)))
        {
        }
    }
}
