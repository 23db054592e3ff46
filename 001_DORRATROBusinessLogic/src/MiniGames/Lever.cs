/*
 * Runs a close-up puzzle of a lever that needs a fuse. Dropping item_safetyfuse on it after
 * medallion_win swaps the red light for green and shows the fuse; pressing the raised lever then
 * pulls it down. Player.Data holds lever_fused and lever_win, and the constructor rebuilds the
 * matching layers from those flags.
 */
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic.MiniGames
{
    public partial class Lever : BaseMiniGame
    {
        private WindowObject m_redLight;
        private WindowObject m_greenLight;

        private WindowObject m_leverUp;
        private WindowObject m_leverDown;

        private WindowObject m_fuse;

        public Lever(GameController controller, PlayerBase player, Vector2 startPosition) : 
            base(
                controller,
                controller.CreateSprite(
                    "lever_back", 
                    startPosition),
                player)
        {
            m_leverUp = new WindowObject(this,
                controller.CreateSprite(
                    "lever_up",
                    new Vector2(683f, 84f)));
            m_leverUp.Visible = true;
            AddChild(m_leverUp);

            m_leverDown = new WindowObject(this,
                controller.CreateSprite(
                    "lever_down",
                    new Vector2(683f, 449f)));
            m_leverDown.Visible = false;
            AddChild(m_leverDown);

            // When fused, the green light and fuse are added as plain children without fields
            // because nothing changes them later, so m_redLight, m_greenLight and m_fuse stay
            // null.
            if (Player.Data.ContainsKey("lever_fused"))
            {
                AddChild(new WindowObject(this,
                    controller.CreateSprite(
                        "lever_light_green", 
                        new Vector2(531, 656))));
                AddChild(new WindowObject(this,
                    controller.CreateSprite(
                        "lever_fuse", 
                        new Vector2(607, 360))));

                if (Player.Data.ContainsKey("lever_win"))
                {
                    m_leverUp.Visible = false;
                    m_leverDown.Visible = true;
                }
            }
            else
            {

                m_redLight = new WindowObject(this,
                    controller.CreateSprite(
                        "lever_light_red",
                        new Vector2(433, 657)));
                AddChild(m_redLight);

                m_greenLight = new WindowObject(this,
                    controller.CreateSprite(
                        "lever_light_green",
                        new Vector2(531, 656)));
                m_greenLight.Visible = false;
                AddChild(m_greenLight);

                m_fuse = new WindowObject(this,
                    controller.CreateSprite(
                        "lever_fuse", 
                        new Vector2(607, 360)));
                m_fuse.Visible = false;
                AddChild(m_fuse);
            }
        }

        

        public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
        {
            if (base.Touch(x, y, press, unpress, pointer))
            {
                return true;
            }
            // Flags are checked from the last stage back, so PutFuse runs only while lever_fused
            // is unset, which is the only case where its fields exist.
            if (Player.Data.ContainsKey("lever_win"))
            {
                return false;
            }
            if (Player.Data.ContainsKey("lever_fused"))
            {
                if (Player.CurrentItem != null)
                {
                    return false;
                }
                // Fires on press rather than release, and only with no item held.
                if (press && m_leverUp.Sprite.HitTest(x, y))
                {
                    CompleteGame();
                    return true;
                }
                return false;
            }
            // A fuse counts only when it is released over the lever while carried, and only after
            // medallion_win.
            if (unpress && Sprite.HitTest(x, y))
            {
                if (Player.Data.ContainsKey("medallion_win") && Player.CurrentItem == "item_safetyfuse")
                {
                    PutFuse();
                    return true;
                }
            }
            return false;
        }

        private void PutFuse()
        {
            // Sets the flag first, then swaps the visuals and takes item_safetyfuse from the
            // player.
            Player.Data["lever_fused"] = true;
            m_fuse.Visible = true;
            m_redLight.Visible = false;
            m_greenLight.Visible = true;
            Player.RemoveItem("item_safetyfuse");
            GameSound.PlaySound("set");
        }

        /// <summary>
        /// The fused lever is pulled down; "lever_win" lets the scene lower the painting.
        /// </summary>
        private void CompleteGame()
        {
            Player.Data["lever_win"] = true;
            m_leverUp.Visible = false;
            m_leverDown.Visible = true;
            GameSound.PlaySound("lever");
        }
    }
}
