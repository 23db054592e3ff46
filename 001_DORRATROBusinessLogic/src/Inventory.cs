/*
 * Shows the player's items in a bottom panel. It listens to ItemAdded and ItemRemoved, keeps one
 * ItemObject per item in a centered row, and lets the player drag an item out, which sets the
 * player's CurrentItem for the windows underneath. The panel is either open or minimized to a
 * strip holding the hider button. Each change of state moves the panel, rotates the hider and
 * writes the matching GameController.BottomPadding. Dragging, minimizing and auto-minimizing only
 * work while the bottom window is a Scene.
 */
using ElmeTro.UI;
using ElmeTro.Utility;
using System.Collections.Generic;

namespace DORRATRO.BusinessLogic
{
    public class Inventory : Window
    {
        /// <summary>
        /// Heights in panel units, scaled by ScreenScale: HiddenSize is the strip left on screen
        /// when minimized, and VisibleSize is the padding reserved when open.
        /// </summary>
        private const float HiddenSize = 90f;
        private const float VisibleSize = 320f;
        private const float ItemIconSize = 200f;
        private const float ItemIconPadding = 20f;

        private readonly List<ItemObject> m_items;
        /// <summary>
        /// Taken from the constructor's hidden flag. In this mode the panel starts minimized and
        /// closes itself again after other touches and after removals.
        /// </summary>
        private readonly bool m_autoMinimize;
        private readonly bool m_allowMinimize;

        private bool m_minimized;
        /// <summary>
        /// Stays true for 500 after an item arrives, so auto-minimize doesn't close the panel while
        /// the new item flies in.
        /// </summary>
        private bool m_itemAdding;

        private PlayerBase m_player;
        private ItemObject m_drag;

        private WindowObject m_hider;

        public Inventory(GameController controller, PlayerBase player, bool hidden, bool allowHide) : base(
            controller,
            controller.CreateSprite(
                "bottom_panel",
                new Vector2(0f, 0f)),
            WindowFlags.Unclosable)
        {
            // Starts just below the screen until Show moves it into place.
            Position = new Vector2(0, controller.ScreenHeight);

            m_player = player;
            m_minimized = hidden;
            m_autoMinimize = hidden;
            m_allowMinimize = allowHide;

            m_hider = new WindowObject(
                this,
                controller.CreateSprite(
                    "items_button",
                    new Vector2(Sprite.Size.X/2, 45f)));
            // A centered pivot lets the 180-degree turn used for the minimized state flip the
            // button in place.
            m_hider.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
            AddChild(m_hider);

            m_hider.Visible = m_allowMinimize;

            m_player.ItemAdded += OnItemAdded;
            m_player.ItemRemoved += OnItemRemoved;

            m_items = new List<ItemObject>();

            AlignItems(0);
        }

        public bool sceneVisible
        {
            // True when the bottom window, index 0 in the controller's list, is a Scene.
            get { return (Controller.Windows.Count > 0 && Controller.Windows[0] is Scene); }
        }

        private void HandleHider()
        {
            if (!m_allowMinimize) return;

            if (!sceneVisible) return;

            // The sound is chosen from the state before the toggle, so minimized here means the
            // panel is about to open.
            if (m_minimized)
            {
                GameSound.PlaySound("item_panel_open");
            }
            else
            {
                GameSound.PlaySound("item_panel_close");
            }
            SwitchHidden(true);
        }



        /// <summary>
        /// Moves the panel off-screen but leaves BottomPadding and m_minimized unchanged, so a
        /// later Show restores the earlier state.
        /// </summary>
        public void Hide(int time)
        {
            Move(new Vector2(0f, Controller.ScreenHeight), time, null);
            m_hider.Visible = false;
        }

        public void Show(int time)
        {

            // Without a scene the panel is always shown minimized; in a scene, a panel that can't
            // be minimized is always shown open.
            if (!sceneVisible)
            {
                m_minimized = true;
            }
            else if (!m_allowMinimize)
            {
                m_minimized = false;
            }

            m_hider.Visible = sceneVisible && m_allowMinimize;

            if (!m_minimized)
            {
                // The open position puts the full sprite height on screen with one pixel of
                // overlap, while the minimized position shows only HiddenSize. With ScreenScale
                // 0.5, BottomPadding is 160 when open and 45 when minimized.
                Move(
                    new Vector2(0f, Controller.ScreenHeight - Sprite.Size.Y*Controller.ScreenScale + 1),
                    time, 
                    null);
                Controller.BottomPadding = (int)(VisibleSize * Controller.ScreenScale);
                m_hider.Rotate(0, time, null);
            }
            else
            {
                Move(
                    new Vector2(0f, Controller.ScreenHeight - HiddenSize*Controller.ScreenScale),
                    time,
                    null);
                Controller.BottomPadding = (int) (HiddenSize*Controller.ScreenScale);
                m_hider.Rotate(180, time, null);
            }
        }

        public void SwitchMinimized()
        {
            if (!sceneVisible) return;

            if (!m_allowMinimize) return;

            // Drops any drag and held item before toggling.
            m_drag = null;
            m_player.CurrentItem = null;

            SwitchHidden(true);
        }

        private void SwitchHidden(bool align)
        {
            m_minimized = !m_minimized;
            if (!m_minimized)
            {
                Move(
                    new Vector2(0f, Controller.ScreenHeight - Sprite.Size.Y*Controller.ScreenScale + 1),
                    300,
                    null);
                Controller.BottomPadding = (int) (VisibleSize*Controller.ScreenScale);
                m_hider.Rotate(0, 300, null);
            }
            else
            {
                Move(
                    new Vector2(0f, Controller.ScreenHeight - HiddenSize*Controller.ScreenScale),
                    300,
                    null);
                Controller.BottomPadding = (int) (HiddenSize*Controller.ScreenScale);
                m_hider.Rotate(180, 300, null);
            }
            // Mini-games are realigned only after BottomPadding has been updated; the item add and
            // remove handlers pass false to skip this.
            if (align)
            {
                foreach (var window in Controller.Windows.List)
                {
                    if (window is MiniGames.BaseMiniGame)
                    {
                        ((MiniGames.BaseMiniGame) window).Realign();
                    }
                }
            }
        }

        public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
        {
            if (base.Touch(x, y, press, unpress, pointer))
            {
                return true;
            }
            if (!sceneVisible)
            {
                return false;
            }
            // While dragging, the item follows the finger in panel-local coordinates, (x -
            // Position.X) / Scale. The touch is reported as unhandled so the windows below see
            // both the drag and the drop.
            if (m_drag != null)
            {
                if (unpress)
                {
                    // On release, CurrentItem is cleared through a zero-delay action, that is in
                    // the next Update. This way, windows receiving this same unpress still see
                    // which item was dropped on them, as Board and Lever check.
                    m_drag = null;
                    AlignItems(300);
                    ((GameController)Controller).AddAction(new SimpleAction(() =>
                    {
                        m_player.CurrentItem = null;
                    }, 0));
                    return false;
                }
                float nx = (x - Position.X) / Scale;
                float ny = (y - Position.Y) / Scale;

                m_drag.Position = new Vector2(nx, ny);
                return false;
            }
            if (press)
            {
                // A press on an item starts a drag: the item is added as a child again and its ID
                // becomes the player's CurrentItem.
                foreach (var item in m_items)
                {
                    if (item.Sprite.HitTest(x, y))
                    {
                        m_drag = item;
                        AddChild(m_drag);
                        m_player.CurrentItem = m_drag.ID;
                        return true;
                    }
                }
            }
            // The hider acts on release and only when no item is held, but presses and moves over
            // it are still consumed.
            if (m_player.CurrentItem == null && m_hider.Sprite.HitTest(x, y))
            {
                if (unpress)
                {
                    HandleHider();
                }
                return true;
            }
            // In auto-minimize mode, any other touch reaching this point closes an open panel,
            // except during the 500 after an item was added.
            if (m_autoMinimize && !m_minimized && !m_itemAdding)
            {
                SwitchHidden(true);
            }
            if (Sprite.HitTest(x, y))
            {
                // Touches inside the panel below the hider strip are consumed; those on the strip
                // row fall through.
                if ((y - Position.Y) / Scale > HiddenSize)
                {
                    return true;
                }
            }
            return false;
        }

        private void OnItemAdded(string item, float x, float y)
        {
            if (sceneVisible)
            {
                GameSound.PlaySound("item");
            }
            // The sprite starts at the screen point where the item was gained, converted to panel
            // coordinates, and then animates into the row.
            var itemObj = new ItemObject(this,
                ((GameController)Controller).CreateSprite(item,
                    new Vector2(
                        (x - Position.X)/Scale,
                        (y - Position.Y)/Scale)), item);
            itemObj.Sprite.PivotShift = new Vector2(0.5f, 0.5f);

            // New items go to the middle of the row: with 3 items, the new one takes index 1.
            int index = m_items.Count/2;
            m_items.Insert(index, itemObj);

            AddChild(itemObj);

            if (sceneVisible)
            {
                m_itemAdding = true;
                ((GameController)Controller).AddAction(new SimpleAction(
                    () =>
                        {
                            m_itemAdding = false;
                        }, 500));
            }
            AlignItems(sceneVisible ? 300 : 0);

            // A minimized panel opens to show the new item, without realigning mini-games.
            if (m_minimized)
            {
                SwitchHidden(false);
            }
        }

        private void OnItemRemoved(string item)
        {
            // Only the first item with a matching ID is removed.
            for (int i = 0; i < m_items.Count; i++)
            {
                if (m_items[i].ID == item)
                {
                    m_items[i].Remove();
                    m_items.RemoveAt(i);
                    break;
                }
            }
            AlignItems(sceneVisible ? 300 : 0);

            // After a removal auto-minimize mode minimizes an open panel 300 ms later.
            if (m_autoMinimize && sceneVisible)
            {
                ((GameController)Controller).AddAction(new SimpleAction(
                    () =>
                        {
                            if (!m_minimized)
                                SwitchHidden(false);
                        }, 300));
            }
        }

        private void AlignItems(int time)
        {
            // The row is centered on the panel width with 220-wide slots. On a 1920-wide panel
            // with 3 items, the start is (1920 - 660) / 2 = 630, giving centers at 730, 950 and
            // 1170, all at y 190. A time of 0 places the items at once; otherwise they move over
            // that time.
            float position = (Sprite.Size.X - (m_items.Count*(ItemIconSize + ItemIconPadding)))/2f;
            for (int i = 0; i < m_items.Count; i++)
            {
                var newPos = new Vector2(position + ItemIconSize/2, 190f);
                if (time == 0)
                {
                    m_items[i].Position = newPos;
                }
                else
                {
                    m_items[i].Move(newPos, time, null);
                }
                position += ItemIconSize + ItemIconPadding;
            }
        }

        /// <summary>
        /// A panel child that remembers which item ID it shows; OnItemRemoved matches this ID, and
        /// a drag copies it to CurrentItem.
        /// </summary>
        private class ItemObject : WindowObject
        {
            private readonly string m_id;

            public ItemObject(WindowObject parent, SpriteBase sprite, string id) : base(
                parent, 
                sprite)
            {
                m_id = id;
            }

            public string ID
            {
                get
                {
                    return m_id;
                }
            }
        }
    }
}
