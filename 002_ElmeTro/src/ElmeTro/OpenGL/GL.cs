/*
 * Exposes fixed-function OpenGL through OpenTK as gl* methods that take plain int codes and cast
 * them to OpenTK's enum types, with int fields holding those codes. Construction sets up a
 * pixel-sized 2D orthographic view and logs what the driver reports. Init stores the result in the
 * static Instance that drawing code uses, so Init must run once a GL context is current and before
 * any draw. Array wrappers accept only offset 0. Texture crop rectangles are emulated in static
 * state: glTexParameteriv records one, and glDrawTexfOES and glGetTexLevelParameteriv read it, so
 * a crop applies to the draws that follow it, whichever texture is bound.
 */
using System;
using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;

namespace ElmeTro.OpenGL
{
    public class GL
    {
        /// <summary>
        /// The wrappers cast these ints straight to OpenTK enum types, so any value passed to them
        /// must equal the numeric code OpenGL uses for it. GL_TEXTURE_CROP_RECT_OES is the
        /// exception, because glTexParameteriv and glGetTexLevelParameteriv catch it before any
        /// cast.
        /// </summary>
        public static readonly int GL_FLOAT = 5126;
        public static readonly int GL_TEXTURE_COORD_ARRAY = 32888;
        public static readonly int GL_ELEMENT_ARRAY_BUFFER = 34963;
        public static readonly int GL_STATIC_DRAW = 35044;
        public static readonly int GL_COLOR_BUFFER_BIT = 16384;
        public static readonly int GL_DEPTH_BUFFER_BIT = 256;
        public static readonly int GL_NO_ERROR = 0;
        public static readonly int GL_LINEAR = 9729;
        public static readonly int GL_LINEAR_MIPMAP_LINEAR = 9987;
        public static readonly int GL_LINEAR_MIPMAP_NEAREST = 9985;
        public static readonly int GL_NEAREST_MIPMAP_NEAREST = 9984;
        public static readonly int GL_NEAREST_MIPMAP_LINEAR = 9986;
        public static readonly int GL_ONE_MINUS_SRC_ALPHA = 771;
        public static readonly int GL_ONE = 1;
        public static readonly int GL_SRC_ALPHA = 770;
        public static readonly int GL_VERTEX_ARRAY = 32884;
        public static readonly int GL_TRIANGLE_STRIP = 5;
        public static readonly int GL_TEXTURE_2D = 3553;
        public static readonly int GL_TEXTURE_MIN_FILTER = 10241;
        public static readonly int GL_TEXTURE_MAG_FILTER = 10240;
        public static readonly int GL_PROJECTION = 5889;
        public static readonly int GL_SMOOTH = 7425; 
        public static readonly int GL_FLAT = 7424;
        public static readonly int GL_DITHER = 3024;
        public static readonly int GL_MULTISAMPLE = 32925;
        public static readonly int GL_BLEND = 3042;
        public static readonly int GL_PERSPECTIVE_CORRECTION_HINT = 3152;
        public static readonly int GL_NICEST = 4354;
        public static readonly int GL_FASTEST = 4353;
        public static readonly int GL_LINE_SMOOTH_HINT = 3154;
        public static readonly int GL_MODELVIEW = 5888;
        public static readonly int GL_NEAREST = 9728;
        public static readonly int GL_LINES = 1;
        public static readonly int GL_TEXTURE_WRAP_S = 10242;
        public static readonly int GL_TEXTURE_WRAP_T = 10243;
        public static readonly int GL_CLAMP_TO_EDGE = 33071;
        public static readonly int GL_REPEAT = 10497;
        public static readonly int GL_TEXTURE_ENV = 8960;
        public static readonly int GL_MODULATE = 8448;
        public static readonly int GL_TEXTURE_ENV_MODE = 8704;
        public static readonly int GL_RGB = 6407;
        public static readonly int GL_RGBA = 6408;
        public static readonly int GL_BGRA = 32993;
        public static readonly int GL_TEXTURE_WIDTH = 4096;
        public static readonly int GL_TEXTURE_HEIGHT = 4097;
        public static readonly int GL_TEXTURE_CROP_RECT_OES = 4098;
        public static readonly int GL_UNSIGNED_BYTE = 5121;
        public static readonly int GL_UNSIGNED_SHORT = 5123;
        public static readonly int GL_UNSIGNED_SHORT_4_4_4_4 = 32819;
        public static readonly int GL_UNSIGNED_SHORT_5_5_5_1 = 32820;
        public static readonly int GL_UNSIGNED_SHORT_5_6_5 = 33635;
        public static readonly int GL_ALPHA = 6406;
        public static readonly int GL_MAX_TEXTURE_SIZE = 3379;
        public static readonly int GL_ARRAY_BUFFER = 34962;
        public static readonly int GL_TRIANGLES = 4;

        public static readonly int GL_TEXTURE_MAX_ANISOTROPY_EXT = 34046;
        
        /// <summary>
        /// Set only by Init; GLSprite reads it for every draw.
        /// </summary>
        public static GL Instance;

        /// <summary>
        /// Emulated crop rectangle {x, y, width, height} shared by all textures. glTexParameteriv
        /// with GL_TEXTURE_CROP_RECT_OES writes it, and glDrawTexfOES and glGetTexLevelParameteriv
        /// read it.
        /// </summary>
        private static int[] s_textureCropOesTiv = new int[4];
        /// <summary>
        /// Per-texture-name multiplier applied to the queried texture size in glDrawTexfOES; a
        /// texture with no entry uses 1.
        /// </summary>
        private static Dictionary<int, int> s_textureScale = new Dictionary<int, int>();
        /// <summary>
        /// Triangles 0-1-2 and 1-2-3 together cover the four corners of s_vertexValues.
        /// </summary>
        private static readonly short[] s_indexValues = new short[] {0, 1, 2, 1, 2, 3};
        /// <summary>
        /// A unit square centred on the origin, listed as (-0.5,0.5), (0.5,0.5), (-0.5,-0.5),
        /// (0.5,-0.5).
        /// </summary>
        private static readonly float[] s_vertexValues = new float[] {-0.5f, 0.5f, 0.5f, 0.5f, -0.5f, -0.5f, 0.5f, -0.5f};

        private int m_width;
        private int m_height;
        private bool m_globalAdd;
        private int[] m_globalTint;
        /// <summary>
        /// Stays false unless the version string parses in the constructor.
        /// </summary>
        private bool m_supportPackedTextures;

        public GL(int width, int height)
        {
            m_globalTint = new int[] {255, 255, 255, 255};
            m_width = width;
            m_height = height;
            OpenTK.Graphics.OpenGL.GL.Viewport(0, 0, m_width, m_height);
            OpenTK.Graphics.OpenGL.GL.MatrixMode(MatrixMode.Projection);
            OpenTK.Graphics.OpenGL.GL.LoadIdentity();
            // Bottom is height and top is 0, so y grows downward and one unit is one pixel of the
            // viewport. Quads drawn at z 0 stay inside the 0 to 1 depth range.
            OpenTK.Graphics.OpenGL.GL.Ortho(0, width, height, 0, 0, 1);
            OpenTK.Graphics.OpenGL.GL.Enable(EnableCap.Dither);
            OpenTK.Graphics.OpenGL.GL.Disable(EnableCap.Lighting);
            // With depth testing off, later quads simply draw over earlier ones, and blending
            // follows whatever function each sprite sets.
            OpenTK.Graphics.OpenGL.GL.Disable(EnableCap.DepthTest);
            OpenTK.Graphics.OpenGL.GL.Disable(EnableCap.AlphaTest);
            OpenTK.Graphics.OpenGL.GL.Enable(EnableCap.Texture2D);
            OpenTK.Graphics.OpenGL.GL.Enable(EnableCap.Blend);
            // Leaves the modelview matrix current, which the push, load-identity and translate
            // sequences of the draw methods rely on.
            OpenTK.Graphics.OpenGL.GL.MatrixMode(MatrixMode.Modelview);
            OpenTK.Graphics.OpenGL.GL.LoadIdentity();

            // Only reported; a setup error does not stop construction.
            OpenTK.Graphics.OpenGL.ErrorCode error = OpenTK.Graphics.OpenGL.GL.GetError();
            if(error != ErrorCode.NoError)
            {
                Console.Error.WriteLine("OpenGL initialization error: " + error);
            }

            int[] maxTextureSize = new int[1];
            OpenTK.Graphics.OpenGL.GL.GetInteger(GetPName.MaxTextureSize, maxTextureSize);
            Console.WriteLine("Maximum texture size: " + maxTextureSize[0]);

            String versionInfo = OpenTK.Graphics.OpenGL.GL.GetString(OpenTK.Graphics.OpenGL.StringName.Version);
            try
            {
                // Version strings begin with major.minor, e.g. "2.1 Mesa" gives major 2 and minor
                // 1. The catch covers a null string or a field that is missing or not a number,
                // and leaves packed-texture support false.
                String[] versions = versionInfo.Split(new char[] { '.', ' ', ',', '\t', '\n' });
                int[] minor = new int[]{int.Parse(versions[1])};
                int[] major = new int[]{int.Parse(versions[0])};
                Console.WriteLine("Working with OpenGL {0}.{1} ({2})", major[0], minor[0], versionInfo);
                // True from 1.2 onward: 1.2 and 2.0 pass, 1.1 fails.
                m_supportPackedTextures = (major[0] >= 2) || (major[0] == 1 && minor[0] >= 2);
            }
            catch
            {
                Console.WriteLine("Failed to get OpenGL version! Returned string: "+versionInfo);
            }


            int[] formatCount = new int[1];
            OpenTK.Graphics.OpenGL.GL.GetInteger(GetPName.NumCompressedTextureFormats, formatCount);

            // Sized from the count query so the second GetInteger has room for every format code.
            int[] formats = new int[formatCount[0]];
            OpenTK.Graphics.OpenGL.GL.GetInteger(GetPName.CompressedTextureFormats, formats);

            for (int i = 0; i < formats.Length; i++)
            {
                Console.WriteLine("Supported format: 0x{0:X}: {1}", formats[i], (All) formats[i]);
            }
		}

        public static void Init(int width, int height)
        {
            Instance = new GL(width, height);
        }

        public int Width
        {
            get
            {
                return m_width; 
            }
        }

        public int Height
        {
            get
            {
                return m_height;
            }
        }

        public bool SupportPackedTextures
        {
            get
            {
                return m_supportPackedTextures;
            }
        }

        public void SetColor(int color)
        {
            // Unpacks 0xAARRGGBB by moving each byte to bits 8 to 15 and dividing by 65535, so
            // 0xFF maps to 65280/65535 (about 0.996) and 0 to 0. The long mask keeps alpha
            // positive after the int is widened, since an int with alpha 0x80 or above is negative
            // and sign-extends.
            OpenTK.Graphics.OpenGL.GL.Color4((float)((color & 0xff0000) >> 8) / 65535f, (float)(color & 0x00ff00) / 65535f, (float)((color & 0x0000ff) << 8) / 65535f, (float)((color & 0xff000000L) >> 16) / 65535f);
        }

        public void SetGlobalTint(int r, int g, int b, int a, bool add)
        {
        }
        
        public void glDeleteTextures(int n, int[] textures, int offset)
        {
            // Only offset 0 is supported, here and in the other array wrappers; any other offset
            // throws NotImplementedException instead of reading from inside the array.
            if (offset == 0)
            {
                OpenTK.Graphics.OpenGL.GL.DeleteTextures(n, textures);
            }
            else
                throw new NotImplementedException("Offset for glDeleteTextures is not implemented!");
        } 

        public void glGenTextures(int n, int[] textures, int offset)
        {
            if (offset == 0)
            {
                OpenTK.Graphics.OpenGL.GL.GenTextures(n, textures);
            }
            else
                throw new NotImplementedException("Offset for glGenTextures is not implemented!");
        }

        public void glGetIntegerv(int pname, int[] data, int offset)
        {
            if (offset == 0)
            {
                // pname is cast directly, so GL_TEXTURE_CROP_RECT_OES is not intercepted here.
                OpenTK.Graphics.OpenGL.GL.GetInteger((OpenTK.Graphics.OpenGL.GetPName) pname, data);
            }
            else
                throw new NotImplementedException("Offset for glGetIntegerv is not implemented!");
        }

        public int glGetError()
        {
            return (int)OpenTK.Graphics.OpenGL.GL.GetError();
        }

        public void glColor4f(float red, float green, float blue, float alpha)
        {
            OpenTK.Graphics.OpenGL.GL.Color4(red, green, blue, alpha);
        }

        public void glBlendFunc(int sfactor, int dfactor)
        {
            OpenTK.Graphics.OpenGL.GL.BlendFunc((OpenTK.Graphics.OpenGL.BlendingFactorSrc) sfactor, (OpenTK.Graphics.OpenGL.BlendingFactorDest) dfactor);
        } 

        public void glVertexPointer(int size, int type, int stride, float[] buffer)
        {
            OpenTK.Graphics.OpenGL.GL.VertexPointer(size, (OpenTK.Graphics.OpenGL.VertexPointerType) type, stride, buffer);
        }

        /// <summary>
        /// The zero argument is ignored. A null pointer means offset 0 into the buffer bound to
        /// GL_ARRAY_BUFFER, so glBindBuffer must come first.
        /// </summary>
        public void glVertexPointer(int size, int type, int stride, int zero)
        {
            OpenTK.Graphics.OpenGL.GL.VertexPointer(size, (OpenTK.Graphics.OpenGL.VertexPointerType) type, stride, IntPtr.Zero);
        }

        public void glTexCoordPointer(int size, int type, int stride, float[] buffer)
        {
            OpenTK.Graphics.OpenGL.GL.TexCoordPointer(size, (OpenTK.Graphics.OpenGL.TexCoordPointerType) type, stride, buffer);
        }

        /// <summary>
        /// As with glVertexPointer, this reads from the bound array buffer at offset 0.
        /// </summary>
        public void glTexCoordPointer(int size, int type, int stride, int zero)
        {
            OpenTK.Graphics.OpenGL.GL.TexCoordPointer(size, (OpenTK.Graphics.OpenGL.TexCoordPointerType) type, stride, IntPtr.Zero);
        }

        public void glEnableClientState(int state)
        {
            OpenTK.Graphics.OpenGL.GL.EnableClientState((OpenTK.Graphics.OpenGL.ArrayCap) state);
        }

        public void glDisableClientState(int state)
        {
            OpenTK.Graphics.OpenGL.GL.DisableClientState((OpenTK.Graphics.OpenGL.ArrayCap) state);
        }

        public void glDrawArrays(int mode, int first, int count)
        {
            OpenTK.Graphics.OpenGL.GL.DrawArrays((OpenTK.Graphics.OpenGL.BeginMode) mode, first, count);
        }

        public void glDisable(int cap)
        {
            OpenTK.Graphics.OpenGL.GL.Disable((OpenTK.Graphics.OpenGL.EnableCap) cap);
        }

        public void glEnable(int cap)
        {
            OpenTK.Graphics.OpenGL.GL.Enable((OpenTK.Graphics.OpenGL.EnableCap) cap);
        }

        public void glBindTexture(int target, int texture)
        {
            OpenTK.Graphics.OpenGL.GL.BindTexture((OpenTK.Graphics.OpenGL.TextureTarget) target, texture);
        }

        public void glTexParameterf(int target, int pname, float pparam)
        {
            OpenTK.Graphics.OpenGL.GL.TexParameter((OpenTK.Graphics.OpenGL.TextureTarget) target, (OpenTK.Graphics.OpenGL.TextureParameterName) pname, pparam);
        }

        public void glTexParameteri(int target, int pname, int pparam)
        {
            OpenTK.Graphics.OpenGL.GL.TexParameter((OpenTK.Graphics.OpenGL.TextureTarget) target, (OpenTK.Graphics.OpenGL.TextureParameterName) pname, pparam);
        }

        public void glViewport(int x, int y, int width, int height)
        {
            OpenTK.Graphics.OpenGL.GL.Viewport(x, y, width, height);
        }

        public void glMatrixMode(int mode)
        {
            OpenTK.Graphics.OpenGL.GL.MatrixMode((OpenTK.Graphics.OpenGL.MatrixMode) mode);
        }

        public void glLoadIdentity()
        {
            OpenTK.Graphics.OpenGL.GL.LoadIdentity();
        }

        public void glPushMatrix()
        {
            OpenTK.Graphics.OpenGL.GL.PushMatrix();
        }

        public void glPopMatrix()
        {
            OpenTK.Graphics.OpenGL.GL.PopMatrix();
        }

        public void glOrthof(float left, float right, float bottom, float top, float zNear, float zFar)
        {
            OpenTK.Graphics.OpenGL.GL.Ortho(left, right, bottom, top, zNear, zFar);
        }

        public void glShadeModel(int model)
        {
            OpenTK.Graphics.OpenGL.GL.ShadeModel((OpenTK.Graphics.OpenGL.ShadingModel) model);
        }

        public void glHint(int target, int mode)
        {
            OpenTK.Graphics.OpenGL.GL.Hint((OpenTK.Graphics.OpenGL.HintTarget) target, (OpenTK.Graphics.OpenGL.HintMode)mode);
        }

        public void glClearColor(float red, float green, float blue, float alpha)
        {
            OpenTK.Graphics.OpenGL.GL.ClearColor(red, green, blue, alpha);
        }

        public void glClear(int mask)
        {
            OpenTK.Graphics.OpenGL.GL.Clear((OpenTK.Graphics.OpenGL.ClearBufferMask) mask);
        }

        public void glTexEnvf(int target, int pname, int pparam)
        {
            OpenTK.Graphics.OpenGL.GL.TexEnv((OpenTK.Graphics.OpenGL.TextureEnvTarget) target, (OpenTK.Graphics.OpenGL.TextureEnvParameter) pname, pparam);
        }

        public void glTexImage2D(int target, int level, int internalFormat, int width, int height, int border, int format, int type, IntPtr data)
        {
            OpenTK.Graphics.OpenGL.GL.TexImage2D(
                (OpenTK.Graphics.OpenGL.TextureTarget) target, 
                level, 
                (OpenTK.Graphics.OpenGL.PixelInternalFormat) internalFormat, 
                width, height, border, 
                (OpenTK.Graphics.OpenGL.PixelFormat) format,
                (OpenTK.Graphics.OpenGL.PixelType) type,
                data);
        }

        /// <summary>
        /// Packs the two values into a two-element array for the vector form of TexParameter.
        /// </summary>
        public void glTexParameteriv(int target, int pname, int param1, int param2)
        {
            OpenTK.Graphics.OpenGL.GL.TexParameter(
                (OpenTK.Graphics.OpenGL.TextureTarget) target, 
                (OpenTK.Graphics.OpenGL.TextureParameterName)pname, 
                new int[]{param1, param2});
        }

        public void glTexParameteriv(int target, int pname, int[] pparam, int offset)
        {
            // The crop rectangle never reaches the driver and is copied into the shared four-int
            // array instead. More than four values after offset make Array.Copy throw, and fewer
            // leave the remaining old entries in place.
            if (pname == GL_TEXTURE_CROP_RECT_OES)
            {
                Array.Copy(pparam, offset, s_textureCropOesTiv, 0, pparam.Length - offset);
            }
            else
            {
                if (offset == 0)
                {
                    OpenTK.Graphics.OpenGL.GL.TexParameter(
                        (OpenTK.Graphics.OpenGL.TextureTarget)target,
                        (OpenTK.Graphics.OpenGL.TextureParameterName)pname,
                        pparam);
                }
                else
                    throw new NotImplementedException("Offset for glTexParameteriv is not implemented!");
            }
        }

        public void glGenBuffers(int n, int[] buffers, int offset)
        {
            if (offset == 0)
            {
                OpenTK.Graphics.OpenGL.GL.GenBuffers(n, buffers);
            }
            else
                throw new NotImplementedException("Offset for glGenBuffers is not implemented!");
        }

        public void glBindBuffer(int target, int buffer)
        {
            OpenTK.Graphics.OpenGL.GL.BindBuffer((OpenTK.Graphics.OpenGL.BufferTarget) target, buffer);
        }

        public void glDrawElements(int mode, int count, int type, int[] indices)
        {
            OpenTK.Graphics.OpenGL.GL.DrawElements((OpenTK.Graphics.OpenGL.BeginMode) mode, count, (OpenTK.Graphics.OpenGL.DrawElementsType) type, indices);
        }

        public void glDrawElements(int mode, int count, int type, short[] indices)
        {
            OpenTK.Graphics.OpenGL.GL.DrawElements((OpenTK.Graphics.OpenGL.BeginMode) mode, count, (OpenTK.Graphics.OpenGL.DrawElementsType) type, indices);
        }

        /// <summary>
        /// Draws from the buffer bound to GL_ELEMENT_ARRAY_BUFFER, starting at its first index; the
        /// zero argument is ignored.
        /// </summary>
        public void glDrawElements(int mode, int count, int type, int zero)
        {
            OpenTK.Graphics.OpenGL.GL.DrawElements((OpenTK.Graphics.OpenGL.BeginMode)mode, count, (OpenTK.Graphics.OpenGL.DrawElementsType)type, IntPtr.Zero);
        }

        public void glDeleteBuffers(int n, int[] buffers, int offset)
        {
            if (offset == 0)
            {
                OpenTK.Graphics.OpenGL.GL.DeleteBuffers(n, buffers);
            }
            else
                throw new NotImplementedException("Offset for glDeleteBuffers is not implemented!");
        }

        /// <summary>
        /// Draws the bound texture, cropped to the rectangle last given through glTexParameteriv,
        /// as a w by h rectangle at (x, y); z is ignored. The unit quad is scaled by w and -h about
        /// its centre, which flips it vertically.
        /// </summary>
        public void glDrawTexfOES(float x, float y, float z, float w, float h)
        {
            glPushMatrix();
            glLoadIdentity();
            glTranslatef(w / 2.0f + x, h / 2.0f + y, 0.0f);
            glScalef(w, -h, 1.0f);

            int[] activeTexture = new int[1];
            // Asks the driver which texture name is bound, so its scale entry can be looked up.
            OpenTK.Graphics.OpenGL.GL.GetInteger(OpenTK.Graphics.OpenGL.GetPName.TextureBinding2D, activeTexture);
            
	
            int[] cropRect = s_textureCropOesTiv;
            int scale = !s_textureScale.ContainsKey(activeTexture[0]) ? 1 : s_textureScale[activeTexture[0]];
            int[] realTexWidth = new int[1];
            // The size is read from level 0 of the bound texture and multiplied by the stored
            // scale before serving as the divisor.
            glGetTexLevelParameteriv(GL.GL_TEXTURE_2D, 0, GL.GL_TEXTURE_WIDTH, realTexWidth);
            realTexWidth[0] *= scale;
            int[] realTexHeight = new int[1];
            glGetTexLevelParameteriv(GL.GL_TEXTURE_2D, 0, GL.GL_TEXTURE_HEIGHT, realTexHeight);
            realTexHeight[0] *= scale;
            float[] texCoords = new float[8];
            // Both axes run as one minus the crop fraction: crop {0,0,32,32} in a 64 by 64 texture
            // gives x1=1, x2=0.5, y1=0.5, y2=1.
            float x2 = 1.0f - (((float)(cropRect[0] + cropRect[2])) / ((float) realTexWidth[0]));
            float y2 = 1.0f - ((float)(cropRect[1])) / ((float) realTexHeight[0]);
            float x1 = 1.0f - ((float) cropRect[0]) / ((float) realTexWidth[0]);
            float y1 = 1.0f - ((float)(cropRect[1] + cropRect[3])) / ((float) realTexHeight[0]);
            // Vertices 0 and 1 (the y=0.5 row of s_vertexValues) get v=y2 and vertices 2 and 3 get
            // y1. x1 goes to the corners at x=-0.5 and x2 to those at x=0.5.
            texCoords[0] = x1; 
			  texCoords[2] = x2; 
			  texCoords[4] = x1; 
			  texCoords[6] = x2;
            texCoords[1] = y2; 
			  texCoords[3] = y2; 
			  texCoords[5] = y1; 
			  texCoords[7] = y1;
	
            glEnableClientState(GL.GL_VERTEX_ARRAY);
            glEnableClientState(GL.GL_TEXTURE_COORD_ARRAY);
            glVertexPointer(2, GL.GL_FLOAT, 0, s_vertexValues);
            glTexCoordPointer(2, GL.GL_FLOAT, 0, texCoords);
            // The six indices come from client memory, so no element buffer may be bound at this
            // point. Both client states stay enabled afterwards.
            glDrawElements(GL.GL_TRIANGLES, 6, GL.GL_UNSIGNED_SHORT, s_indexValues);
            glPopMatrix();
        }

        public void glBufferData(int target, int size, short[] data, int usage)
        {
            // size is the byte count, e.g. 6 shorts need 12; it is not derived from the array
            // length.
            OpenTK.Graphics.OpenGL.GL.BufferData((OpenTK.Graphics.OpenGL.BufferTarget) target, new IntPtr(size), data, (OpenTK.Graphics.OpenGL.BufferUsageHint) usage);
        }

        public void glGetTexLevelParameteriv(int target, int level, int pname, int[] data)
        {
            // Returns the emulated crop rectangle instead of querying the driver; data must have
            // room for four ints or Array.Copy throws.
            if (pname == GL_TEXTURE_CROP_RECT_OES)
            {
                Array.Copy(s_textureCropOesTiv, 0, data, 0, s_textureCropOesTiv.Length);
            }
            else
            {
                OpenTK.Graphics.OpenGL.GL.GetTexLevelParameter((OpenTK.Graphics.OpenGL.TextureTarget)target, level, (OpenTK.Graphics.OpenGL.GetTextureParameter)pname, data);
            }
        }

        public void glBufferData(int target, int size, float[] data, int usage)
        {
            // As in the short overload, size is in bytes, so 8 floats need 32.
            OpenTK.Graphics.OpenGL.GL.BufferData((OpenTK.Graphics.OpenGL.BufferTarget) target, new IntPtr(size), data,(OpenTK.Graphics.OpenGL.BufferUsageHint) usage);
        }

        public void glTranslatef(float x, float y, float z)
        {
            OpenTK.Graphics.OpenGL.GL.Translate(x, y, z);
        }

        public void glRotatef(float angle, float x, float y, float z)
        {
            // angle is in degrees, about the axis (x, y, z).
            OpenTK.Graphics.OpenGL.GL.Rotate(angle, x, y, z);
        }

        public void glScalef(float x, float y, float z)
        {
            OpenTK.Graphics.OpenGL.GL.Scale(x, y, z);
        }
    }
}
