using System.Runtime.InteropServices;

namespace ElmeTro.OpenGL
{
    /// <summary>
    /// A texture of Width x Height units. Its pixels may be fewer than its units: texture
    /// coordinates are fractions, so the image is stretched over the units. The pixels go to GL at
    /// the first Bind, when a GL context is sure to be current.
    /// </summary>
    public class Texture
    {
        private readonly int m_width;
        private readonly int m_height;
        private readonly bool m_transparent;
        private readonly int m_pixelWidth;
        private readonly int m_pixelHeight;
        private byte[] m_pixels;
        private int m_id;

        /// <param name="pixels">RGBA bytes, pixelWidth x pixelHeight, rows from the top.</param>
        public Texture(int width, int height, bool transparent, byte[] pixels, int pixelWidth, int pixelHeight)
        {
            m_width = width;
            m_height = height;
            m_transparent = transparent;
            m_pixels = pixels;
            m_pixelWidth = pixelWidth;
            m_pixelHeight = pixelHeight;
        }

        public int Width
        {
            get { return m_width; }
        }

        public int Height
        {
            get { return m_height; }
        }

        public bool Transparent
        {
            get { return m_transparent; }
        }

        public void Bind(GL gl)
        {
            if (m_pixels != null)
            {
                int[] ids = new int[1];
                gl.glGenTextures(1, ids, 0);
                m_id = ids[0];
                gl.glBindTexture(GL.GL_TEXTURE_2D, m_id);
                gl.glTexParameteri(GL.GL_TEXTURE_2D, GL.GL_TEXTURE_MIN_FILTER, GL.GL_NEAREST);
                gl.glTexParameteri(GL.GL_TEXTURE_2D, GL.GL_TEXTURE_MAG_FILTER, GL.GL_NEAREST);
                gl.glTexParameteri(GL.GL_TEXTURE_2D, GL.GL_TEXTURE_WRAP_S, GL.GL_CLAMP_TO_EDGE);
                gl.glTexParameteri(GL.GL_TEXTURE_2D, GL.GL_TEXTURE_WRAP_T, GL.GL_CLAMP_TO_EDGE);
                GCHandle pinned = GCHandle.Alloc(m_pixels, GCHandleType.Pinned);
                gl.glTexImage2D(GL.GL_TEXTURE_2D, 0, GL.GL_RGBA, m_pixelWidth, m_pixelHeight, 0, GL.GL_RGBA, GL.GL_UNSIGNED_BYTE, pinned.AddrOfPinnedObject());
                pinned.Free();
                m_pixels = null;
                return;
            }
            gl.glBindTexture(GL.GL_TEXTURE_2D, m_id);
        }
    }
}
