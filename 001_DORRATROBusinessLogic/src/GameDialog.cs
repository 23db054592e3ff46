using System;
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic
{
    /// <summary>
    /// Modal dialog centred on screen: a text sprite and one button. The button raises OnClick and
    /// then closes the dialog; a touch outside closes it without OnClick (GameController does that).
    /// </summary>
    public class GameDialog : Window
    {
        public event EventHandler OnClick;

        public GameDialog(GameController controller, PlayerBase player, string textSprite, string buttonSprite)
            : base(controller, controller.CreateSprite("dialog_back", new Vector2(0, 0)))
        {
            Position = new Vector2((controller.ScreenWidth - Sprite.Size.X * Scale) / 2, (controller.ScreenHeight - Sprite.Size.Y * Scale) / 2);

            WindowObject text = new WindowObject(this, controller.CreateSprite(textSprite, new Vector2(Sprite.Size.X / 2, 230)));
            text.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
            AddChild(text);

            ButtonObject button = new ButtonObject(this, controller.CreateSprite(buttonSprite, new Vector2(Sprite.Size.X / 2, 500)));
            button.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
            button.OnPress += HandleButtonPress;
            AddChild(button);
        }

        private void HandleButtonPress(ButtonObject button)
        {
            if (OnClick != null)
            {
                OnClick(this, EventArgs.Empty);
            }
            Remove();
        }
    }
}
