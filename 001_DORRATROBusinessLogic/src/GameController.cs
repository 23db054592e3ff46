/*
 * Provides an abstract game shell: a platform subclass supplies screen metrics, sprite
 * registration and effects, while this class owns the player, the window list, the bottom
 * Inventory and the TopPanel. OnDraw drives each frame by running Update and then drawing windows,
 * inventory and top panel in that order, so the panels appear on top. OnTouch walks the same
 * layers in reverse, panels first and then windows from the last added down. Deferred work is
 * queued with AddAction and runs inside Update once each action has expired.
 */
using ElmeTro.UI;
using ElmeTro.Utility;
using System;
using System.Collections.Generic;

namespace DORRATRO.BusinessLogic
{
    public abstract class GameController : IGameUI, IWindowController
    {
        private bool m_paused;

        /// <summary>
        /// AddAction fills this queue and Update drains it; an action stays queued until IsExpired
        /// returns true.
        /// </summary>
        private readonly List<ActionBase> m_delayedActions = new List<ActionBase>();
        private readonly PlayerBase m_player;
        private readonly WindowObjectArray m_windows = new WindowObjectArray(10);

        private TopPanel m_topPanel;
        private Inventory m_inventory;

        private int m_topPadding;
        private int m_bottomPadding;

        public abstract int ScreenWidth { get; }
        public abstract int ScreenHeight { get; }
        public abstract float ScreenScale { get; }
        public abstract bool IsSmallScreen { get; }

        public abstract float ButtonScale { get; }


        public abstract void DrawBlackout(float alpha);
        public abstract void MakePurchase(string id, Action<bool> callback);
        
        public abstract void UpdateUI();
        public abstract SpriteBase CreateSprite(string id, Vector2 position);
        public abstract void RegisterSpriteSubdivision(string id, int sourceAnimationId, int sourceFrame, int animationId,
            int columns, int rows);

        public abstract void RegisterSpriteTemplate(string id, float scale = 1, float collisionX = 0, float collisionY = 0, int detail = 0);

        public abstract void RegisterSpriteAnimation(string id, int animationId, string resourceId, string binResourceId,
            int frames, float speed = 0, float pivotX = 0, float pivotY = 0);
        public abstract void RegisterSpriteAtlas(string resourceId, int flags = 0);
        public abstract void LoadSpriteData(string id);
        public abstract void ReleaseSpriteData(string id);

        public abstract void Splash(long color, int time);
        public abstract void Shake(float xvalue, float yvalue, int time);

        /// <summary>
        /// This constructor reads ScreenWidth and ScreenHeight, and the panels read further
        /// overrides, before any derived constructor body has run. Those overrides therefore must
        /// not rely on the subclass's own constructor.
        /// </summary>
        public GameController(PlayerBase player)
        {
            m_player = player;
            m_paused = false;

            RegisterSpriteAtlas("ui", 0);

            // The aspect ratio picks the inventory mode: above 1.4 it starts minimized and
            // auto-minimizes, and above 1.333 it may be minimized. 1920x1080 (1.78) gets both,
            // 1024x768 (1.3333) only allows minimizing, and 1280x1024 (1.25) gets neither.
            m_inventory = new Inventory(this,
                m_player, 
                ScreenWidth/(float)ScreenHeight > 1.4f,
                ScreenWidth / (float)ScreenHeight > 1.333f);
            m_topPanel = new TopPanel(this);
        }

        public bool IsFinishedAnimating
        {
            get
            {
                return true;
            }
        }

        public WindowObjectArray Windows
        {
            get
            {
                return m_windows;
            }
        }

        public PlayerBase Player
        {
            get
            {
                return m_player;
            }
        }

        public int TopPadding
        {
            get
            {
                return m_topPadding;
            }
            set
            {
                m_topPadding = value;
            }
        }

        public int BottomPadding
        {
            get
            {
                return m_bottomPadding;
            }
            set
            {
                m_bottomPadding = value;
            }
        }

        public void HideUI(int time)
        {

            m_inventory.Hide(time);
            m_topPanel.Hide(time);
        }

        public void ShowUI(int time)
        {

            m_inventory.Show(time);
            m_topPanel.Show(time);
        }

        public void AddAction(ActionBase action)
        {
            m_delayedActions.Add(action);
        }

        private bool Update()
        {
           

            // While paused, nothing runs: no clock update, no actions, no window updates.
            if (m_paused)
            {
                return false;
            }

            GameTime.UpdateNow();
            // An empty window list is refilled with a MainMenu, so closing the last scene brings
            // the menu back on the next frame.
            if (m_windows.Count == 0)
            {
                m_windows.Add(new MainMenu(this, m_player));
            }
            List<int> removeList = null;

            // Count is read on each pass, so actions that a Run adds during this loop are checked
            // in the same pass.
            for (int i = 0; i < m_delayedActions.Count; i++)
            {
                var delayedAction = m_delayedActions[i];
                {
                    if (delayedAction.IsExpired())
                    {
                        delayedAction.Run(this);
                        if (removeList == null)
                        {
                            removeList = new List<int>();
                        }
                        // Each index is reduced by the number of earlier removals so the removals
                        // below can run in order. Expired actions at 1 and 3 record 1 and 2,
                        // because removing index 1 shifts the old 3 down to 2.
                        removeList.Add(i - removeList.Count);
                    }
                }
            }
            if (removeList != null)
            {
                foreach (var index in removeList)
                {
                    m_delayedActions.RemoveAt(index);
                }
            }

            bool result = m_windows.Update();
            result |= m_inventory.Update();
            result |= m_topPanel.Update();

            if (result)
            {
                return true;
            }
            return false;
        }

        public virtual bool OnDraw(object canvas)
        {
            Update();
            m_windows.Draw(canvas);
            m_inventory.Draw(canvas);
            m_topPanel.Draw(canvas);

            return true;
        }

        public bool OnTouch(float x, float y, bool press, bool unpress, int pointer)
        {
            if (m_inventory.Touch(x, y, press, unpress, pointer))
            {
                return true;
            }

            if (m_topPanel.Touch(x, y, press, unpress, pointer))
            {
                return true;
            }
            // Windows are tried from the topmost down. A window that contains the point but
            // doesn't handle the touch swallows it. A touch outside a modal window stops the walk
            // and closes that window unless an item is being carried.
            for (int i = m_windows.Count - 1; i >= 0; i--)
            {
                if (m_windows[i].Touch(x, y, press, unpress, pointer))
                {
                    return true;
                }
                if (m_windows[i].Sprite.HitTest(x, y))
                {
                    break;
                }
                if (((Window)m_windows[i]).Modal)
                {
                    if (m_player.CurrentItem == null)
                    {
                        m_windows[i].Remove();
                    }
                    break;
                }
            }
            return false;
        }

        public bool OnKey(int code, bool up)
        {
            // Back closes the topmost modal window. If there is none and a lone Scene is open, it
            // closes that scene, and Update adds a MainMenu once the list is empty.
            if (code == (int)InputKeys.BackM)
            {
                for (int i = m_windows.Count - 1; i >= 0; i--)
                {
                    if (((Window)m_windows[i]).Modal)
                    {
                        m_windows[i].Remove();
                        return true;
                    }
                }
                if (m_windows.Count == 1 && m_windows[0] is Scene)
                {
                    m_windows[0].Remove();
                    return true;
                }
            }
            // Zoom toggles the inventory and is always reported as handled, even when
            // SwitchMinimized ignores it because there is no scene or minimizing isn't allowed.
            if (code == (int) InputKeys.ZoomM)
            {
                m_inventory.SwitchMinimized();
                return true;
            }
            return false;
        }

        public void OnGameOver(bool win)
        {
            
        }

        public int OnEvent(string eventId)
        {
            return 0;
        }

        public void LogMessage(string message)
        {
            Console.Out.WriteLine(message);
        }

        public void LogError(string error)
        {
            Console.Error.WriteLine(error);
        }
    }
}
