/*
 * Draws a clipped region of a texture as a textured quad through the shared GL.Instance, so
 * GL.Init must have run first. The constructor turns the clip rectangle into a draw frame whose
 * height is stored negatively, and each Draw derives texture coordinates from it. The scaled Draw
 * overload scales size and pivot, then calls the unscaled one. InitTexture binds the texture and
 * sets the tint and blending before each quad.
 */
using ElmeTro.Utility;

namespace ElmeTro.OpenGL
{
    public class GLSprite
    {
        private int[] m_drawFrame;
        private bool m_transparent;
        private int m_width;
        private int m_height;
        private Texture m_texture;

        public GLSprite(Texture texture, Rectangle clipRect)
        {
            m_drawFrame = new int[4];

            m_width = clipRect.Width;
            m_height = clipRect.Height;
            m_transparent = texture.Transparent;
            m_texture = texture;

            m_drawFrame[0] = clipRect.X;
            m_drawFrame[2] = clipRect.Width;

            // Negative heights are kept as given. A positive clip (0,0,32,32) is stored as
            // {0,32,32,-32}, starting at the bottom edge with the height pointing back up.
            if (clipRect.Height < 0)
            {
                m_drawFrame[1] = clipRect.Y;
                m_drawFrame[3] = clipRect.Height;
            }
            else
            {
                m_drawFrame[1] = clipRect.Height + clipRect.Y;
                m_drawFrame[3] = -clipRect.Height;
            }
        }

        public Texture Texture
        {
            get { return m_texture; }
            set { m_texture = value; }
        }

        public bool Transparent
        {
            get { return m_transparent; }
        }

        public int[] DrawFrame
        {
            get { return m_drawFrame; }
        }

        public void Draw(float x, float y, float shiftX, float shiftY, int color, bool additive, float angle, float scale)
        {
            // Scaling the shift along with the size keeps the pivot on the same point of the
            // image, so the sprite grows around it.
            float sx = shiftX * scale;
            float sy = shiftY * scale;
            float w = m_width * scale;
            float h = m_height * scale;

            Draw(x, y, sx, sy, w, h, color, additive, angle);
        }

        private void OldDraw(float x, float y, float width, float height, int color, bool additive)
        {
            InitTexture(color, additive);
            GL gl = GL.Instance;
            gl.glTexParameteriv(GL.GL_TEXTURE_2D, GL.GL_TEXTURE_CROP_RECT_OES, m_drawFrame, 0);
            gl.glDrawTexfOES(x, gl.Height - y - height, 0, width, height);
        }

        public void Draw(float x, float y, float sx, float sy, float w, float h, int color, bool additive, float angle)
        {
            InitTexture(color, additive);
            GL gl = GL.Instance;
            gl.glPushMatrix();
            gl.glLoadIdentity();
            // Translating before rotating makes the quad turn by angle degrees about the screen
            // point (x, y), which is where the pivot lands.
            gl.glTranslatef(x, y, 0);
            gl.glRotatef(angle, 0, 0, 1);

            float minX = -sx;
            float maxX = w - sx;
            float minY = -sy;
            float maxY = h - sy;
            float[] verticies = new float[]
                                   {
                                       minX, maxY,
                                       maxX, maxY,
                                       minX, minY,
                                       maxX, minY
                                   };

            int[] drawFrame = m_drawFrame;
            int texWidth = Texture.Width;
            int texHeight = Texture.Height;
            float[] textureCoords = new float[8];
            // For clip (0,0,32,32) in a 64 by 64 texture: x1=0.5, y1=0.5, x2=0, y2=0. The vertex
            // at (minX, maxY) samples (x2, y1).
            float x1 = (drawFrame[0] + drawFrame[2]) / ((float) texWidth);
            float y1 = (drawFrame[1]) / ((float) texHeight);
            float x2 = (drawFrame[0]) / ((float) texWidth);
            float y2 = (drawFrame[1] + drawFrame[3]) / ((float) texHeight);
            textureCoords[0] = x2;
            textureCoords[2] = x1;
            textureCoords[4] = x2;
            textureCoords[6] = x1;
            textureCoords[1] = y1;
            textureCoords[3] = y1;
            textureCoords[5] = y2;
            textureCoords[7] = y2;

            // Four vertices as a triangle strip make two triangles covering the quad, and the
            // matrix push and pop leave the caller's modelview unchanged.
            gl.glEnableClientState(GL.GL_VERTEX_ARRAY);
            gl.glVertexPointer(2, GL.GL_FLOAT, 0, verticies);
            gl.glEnableClientState(GL.GL_TEXTURE_COORD_ARRAY);
            gl.glTexCoordPointer(2, GL.GL_FLOAT, 0, textureCoords);
            gl.glDrawArrays(GL.GL_TRIANGLE_STRIP, 0, 4);
            gl.glPopMatrix();
        }

        private void InitTexture(int color, bool additive)
        {
            GL gl = GL.Instance;
            m_texture.Bind(gl);
            gl.SetColor(color);
            gl.glEnable(GL.GL_BLEND);
            if (additive)
            {
                // Additive mode adds the source colour without weighting it by its own alpha,
                // while still dimming the destination by that alpha. Normal mode weights the
                // source by alpha.
                gl.glBlendFunc(GL.GL_ONE, GL.GL_ONE_MINUS_SRC_ALPHA);
            }
            else
            {
                gl.glBlendFunc(GL.GL_SRC_ALPHA, GL.GL_ONE_MINUS_SRC_ALPHA);
            }
        }
    }
}
