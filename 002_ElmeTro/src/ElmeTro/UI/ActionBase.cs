using System;
using ElmeTro.Utility;

namespace ElmeTro.UI
{
    /// <summary>
    /// Work the controller runs once, in its update, when IsExpired turns true.
    /// </summary>
    public abstract class ActionBase
    {
        public abstract bool IsExpired();
        public abstract void Run(IWindowController controller);
    }

    /// <summary>
    /// Runs an Action once, delay ms of game time after it was made.
    /// </summary>
    public class SimpleAction : ActionBase
    {
        private readonly Action m_action;
        private readonly long m_time;

        public SimpleAction(Action action, int delay)
        {
            m_action = action;
            m_time = GameTime.Now + delay;
        }

        public override bool IsExpired()
        {
            return GameTime.Now >= m_time;
        }

        public override void Run(IWindowController controller)
        {
            m_action();
        }
    }
}
