/*
 * Shows a close-up with one or more tappable sprites; releasing a touch on any of them gives the
 * player a reward item once and records the win in Player.Data under the name plus "_win". The
 * constructor skips building the sprites when that flag already exists. Touch checks the flag
 * before walking m_objects, which is null in that case and after CompleteGame.
 */
using DORRATRO.BusinessLogic;
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic.MiniGames
{
    public class BaseCloseUp : BaseMiniGame
    {
        private WindowObject[] m_objects;
        private readonly string m_name;
        private readonly string m_reward;
        public BaseCloseUp(GameController controller, SpriteBase backSprite, PlayerBase player, string name, string reward, params Pair<string, Vector2>[] objects)
            : base(controller, backSprite, player)
        {
            m_name = name;
            m_reward = reward;
            // Already won: m_objects stays null, and Touch never reaches it because it checks the
            // same flag first.
            if (Player.Data.ContainsKey(m_name + "_win"))
                return;
            m_objects = new WindowObject[objects.Length];
            for (int i = 0; i < objects.Length; ++i)
            {
                m_objects[i] = new WindowObject(this, controller.CreateSprite(objects[i].First, objects[i].Second));
                AddChild(m_objects[i]);
            }
        }
        public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
        {
            if (base.Touch(x, y, press, unpress, pointer))
                return true;
            if (Player.Data.ContainsKey(m_name + "_win"))
                return false;
            // A held item takes precedence, so only bare touches count, and only on release, not
            // on press.
            if (Player.CurrentItem != null)
                return false;
            if (unpress)
            {
                for (int i = 0; i < m_objects.Length; ++i)
                    if (m_objects[i].Sprite.HitTest(x, y))
                    {
                        CompleteGame(x, y);
                        return true;
                    }
            }
            return false;
        }
        /// <summary>
        /// The flag is set before the sprites are removed, so this and any later close-up with the
        /// same name treats the game as won; the reward appears at the touch point.
        /// </summary>
        void CompleteGame(float x, float y)
        {
            Player.Data[m_name + "_win"] = true;
            for (int i = 0; i < m_objects.Length; ++i)
            {
                m_objects[i].Visible = false;
                m_objects[i].Remove();
            }
            m_objects = null;
            Player.AddItem(m_reward, x, y);
        }
    }
}
