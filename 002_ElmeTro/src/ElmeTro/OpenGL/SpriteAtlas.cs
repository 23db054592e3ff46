using ElmeTro.Utility;

namespace ElmeTro.OpenGL
{
    /// <summary>
    /// The frames of one animation: their clips of a texture, in order.
    /// </summary>
    public class SpriteAtlas
    {
        private readonly Texture m_texture;
        private readonly Rectangle[] m_sprites;

        public SpriteAtlas(Texture texture, Rectangle[] sprites)
        {
            m_texture = texture;
            m_sprites = sprites;
        }

        public Texture Texture
        {
            get { return m_texture; }
        }

        public Rectangle[] Sprites
        {
            get { return m_sprites; }
        }
    }
}
