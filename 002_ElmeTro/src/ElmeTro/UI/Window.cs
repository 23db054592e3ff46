namespace ElmeTro.UI
{
    /// <summary>
    /// A top-level screen object that belongs to a controller. While Controlling is false it takes
    /// every touch and does nothing with it.
    /// </summary>
    public class Window : WindowObject
    {
        private readonly IWindowController m_controller;
        private readonly WindowFlags m_flags;
        private bool m_controlling;

        public Window(IWindowController controller, SpriteBase sprite, WindowFlags flags = WindowFlags.None)
            : base(null, sprite)
        {
            m_controller = controller;
            m_flags = flags;
            m_controlling = true;
            StartScale(controller.ScreenScale);
        }

        public IWindowController Controller
        {
            get { return m_controller; }
        }

        public WindowFlags Flags
        {
            get { return m_flags; }
        }

        public bool Controlling
        {
            get { return m_controlling; }
            set { m_controlling = value; }
        }

        /// <summary>
        /// A modal window blocks the ones beneath it; background windows do not.
        /// </summary>
        public bool Modal
        {
            get { return (m_flags & (WindowFlags.Background | WindowFlags.NoLockBackground)) == 0; }
        }

        public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
        {
            if (!m_controlling)
            {
                return true;
            }
            return base.Touch(x, y, press, unpress, pointer);
        }

        /// <summary>
        /// A window with no parent leaves the controller's window list.
        /// </summary>
        public override void Remove()
        {
            if (Parent == null)
            {
                m_controller.Windows.Remove(this);
            }
            else
            {
                base.Remove();
            }
        }
    }
}
