using System.Collections.Generic;

namespace ElmeTro.UI
{
    /// <summary>
    /// The controller's windows, bottom first. Update and Draw walk a copy, so windows may be added
    /// or removed meanwhile.
    /// </summary>
    public class WindowObjectArray
    {
        private readonly List<WindowObject> m_list;

        public WindowObjectArray(int capacity)
        {
            m_list = new List<WindowObject>(capacity);
        }

        public int Count
        {
            get { return m_list.Count; }
        }

        public WindowObject this[int index]
        {
            get { return m_list[index]; }
        }

        /// <summary>
        /// A copy of the windows, bottom first.
        /// </summary>
        public WindowObject[] List
        {
            get { return m_list.ToArray(); }
        }

        /// <summary>
        /// Puts the window on top; a window already in the list moves there.
        /// </summary>
        public void Add(WindowObject window)
        {
            m_list.Remove(window);
            m_list.Add(window);
        }

        public void Remove(WindowObject window)
        {
            m_list.Remove(window);
        }

        /// <summary>
        /// Updates every window; true when any update has run.
        /// </summary>
        public bool Update()
        {
            bool ran = false;
            foreach (WindowObject window in List)
            {
                ran |= window.Update();
            }
            return ran;
        }

        public void Draw(object canvas)
        {
            foreach (WindowObject window in List)
            {
                window.Draw(canvas);
            }
        }
    }
}
