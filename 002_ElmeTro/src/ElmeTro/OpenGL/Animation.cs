/*
 * Holds a sprite animation's timing, size and pivot, and draws a frame by adding the caller's
 * pivot to the animation's own, after which each AnimationFrame subtracts its shift and hands off
 * to its GLSprite. Frames must be assigned after construction and before DrawFrame or FrameCount
 * run.
 */
using ElmeTro.UI;
using ElmeTro.Utility;

namespace ElmeTro.OpenGL
{
	public class Animation
	{
		private AnimationFrame[] m_frames;
		private readonly float m_speed;
        private readonly int m_id;
        private readonly int m_time;
        private readonly int m_frameTime;
        private readonly int m_width;
        private readonly int m_height;
        private readonly int m_pivotX;
        private readonly int m_pivotY;
        private readonly SpriteAtlas m_atlas;

        public Animation(int id, SpriteAtlas atlas, float speed, int width, int height, float pivotX, float pivotY)
		{
            m_id = id;
            m_atlas = atlas;
			m_speed = speed;
            m_width = width;
            m_height = height;
            // The pivot arrives as a fraction of the size and is truncated to whole pixels, e.g.
            // 0.5 of a width of 33 gives 16.
            m_pivotX = (int) (pivotX * m_width);
            m_pivotY = (int) (pivotY * m_height);
			// Truncated per-frame time: speed 12 gives 83. Speed must be above zero, since zero
			// yields infinity, whose int conversion is unspecified.
			m_frameTime = (int) (1000.0f / m_speed);
			// Counts the atlas's sprites, not the Frames array, e.g. 10 sprites at 83 give 830.
			m_time = atlas.Sprites.Length * m_frameTime;
        }

	    public AnimationFrame[] Frames
	    {
	        get { return m_frames; }
            set { m_frames = value; }
        }

        public void DrawFrame(int frame, float x, float y, float pivotX, float pivotY, int color, bool additive, float rotation, float scale)
        {
            // The modulo wraps frame 7 of 5 to index 2. A negative frame gives a negative index
            // and throws, and an empty array throws DivideByZeroException.
            m_frames[frame % m_frames.Length].Draw(x, y, m_pivotX + pivotX, m_pivotY + pivotY, color, additive, rotation, scale);
        }

        public int Width
        {
            get { return m_width; }
        }

        public int Height
        {
            get { return m_height; }
        }

        public int PivotX
        {
            get { return m_pivotX; }
        }

        public int PivotY
        {
            get { return m_pivotY; }
        }

        public int ID
        {
            get { return m_id; }
        }

        public int Time
        {
            get { return m_time; }
        }

        public int FrameTime
        {
            get { return m_frameTime; }
        }

        public int FrameCount
        {
            get { return m_frames.Length; }
        }
    
        public SpriteAtlas Atlas
        {
            get { return m_atlas; }
        }
    }

    public struct AnimationFrame
    {
        private readonly int m_shiftX;
        private readonly int m_shiftY;
        private GLSprite m_glSprite;

        public AnimationFrame(Texture texture, int shiftX, int shiftY, Rectangle clipRect)
        {
            m_shiftX = shiftX;
            m_shiftY = shiftY;
            m_glSprite = new GLSprite(texture, clipRect);
        }

        public GLSprite Sprite
        {
            get { return m_glSprite; }
        }

        public void Draw(float x, float y, float pivotX, float pivotY, int color, bool additive, float rotation, float scale)
        {
            // Subtracting the shift from the combined pivot moves this frame's image relative to
            // the shared anchor point.
            m_glSprite.Draw(x, y, pivotX - m_shiftX, pivotY - m_shiftY, color, additive, rotation, scale); 
        }
    }
}
