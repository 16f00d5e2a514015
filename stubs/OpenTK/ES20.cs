// Stand-in for Xamarin's OpenTK-1.0 OpenTK.Graphics.ES20 (only the members the game calls), handing on to Mesa's libGLESv2.so.2.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace OpenTK.Graphics.ES20
{
	public enum All
	{
		Zero = 0, Points = 0x0000, Lines = 0x0001, LineStrip = 0x0003, Triangles = 0x0004, TriangleStrip = 0x0005, One = 1,
		Lequal = 0x0203, Always = 0x0207,
		SrcColor = 0x0300, OneMinusSrcColor = 0x0301, SrcAlpha = 0x0302, OneMinusSrcAlpha = 0x0303, DstAlpha = 0x0304,
		OneMinusDstAlpha = 0x0305, DstColor = 0x0306, OneMinusDstColor = 0x0307, SrcAlphaSaturate = 0x0308,
		Front = 0x0404, Back = 0x0405, Cw = 0x0900, Ccw = 0x0901, CullFace = 0x0B44, DepthTest = 0x0B71, Dither = 0x0BD0,
		Blend = 0x0BE2, ScissorTest = 0x0C11, Texture2D = 0x0DE1,
		UnsignedByte = 0x1401, UnsignedShort = 0x1403, UnsignedInt = 0x1405, Float = 0x1406, Rgb = 0x1907, Rgba = 0x1908,
		Keep = 0x1E00, Vendor = 0x1F00, Renderer = 0x1F01, Version = 0x1F02, Extensions = 0x1F03, Repeat = 0x2901,
		FuncAdd = 0x8006, FuncSubtract = 0x800A, FuncReverseSubtract = 0x800B, PolygonOffsetFill = 0x8037,
		ClampToEdge = 0x812F, MirroredRepeat = 0x8370, Texture0 = 0x84C0,
		ArrayBuffer = 0x8892, ElementArrayBuffer = 0x8893, WriteOnlyOes = 0x88B9, StreamDraw = 0x88E0, StaticDraw = 0x88E4,
		DynamicDraw = 0x88E8, FragmentShader = 0x8B30, VertexShader = 0x8B31, CompileStatus = 0x8B81, LinkStatus = 0x8B82,
		InfoLogLength = 0x8B84, ActiveAttributes = 0x8B89, ShadingLanguageVersion = 0x8B8C, ColorAttachment0 = 0x8CE0,
		DepthAttachment = 0x8D00, StencilAttachment = 0x8D20, Framebuffer = 0x8D40, Renderbuffer = 0x8D41, Etc1Rgb8Oes = 0x8D64,
	}

	public enum BufferTarget { ArrayBuffer = 0x8892, ElementArrayBuffer = 0x8893 }
	public enum BufferUsage { StreamDraw = 0x88E0, StaticDraw = 0x88E4, DynamicDraw = 0x88E8 }
	[Flags]
	public enum ClearBufferMask { DepthBufferBit = 0x0100, StencilBufferBit = 0x0400, ColorBufferBit = 0x4000 }
	public enum ErrorCode { NoError = 0, InvalidEnum = 0x0500, InvalidValue = 0x0501, InvalidOperation = 0x0502, OutOfMemory = 0x0505, InvalidFramebufferOperation = 0x0506 }
	public enum GetPName { MaxTextureSize = 0x0D33, MaxTextureImageUnits = 0x8872 }
	public enum PixelFormat { Rgb = 0x1907, Rgba = 0x1908 }
	public enum PixelInternalFormat { Rgb = 0x1907, Rgba = 0x1908 }
	public enum PixelStoreParameter { UnpackAlignment = 0x0CF5 }
	public enum PixelType { UnsignedByte = 0x1401 }
	public enum TextureMagFilter { Nearest = 0x2600, Linear = 0x2601 }
	public enum TextureMinFilter { Nearest = 0x2600, Linear = 0x2601, NearestMipmapNearest = 0x2700, LinearMipmapNearest = 0x2701, NearestMipmapLinear = 0x2702, LinearMipmapLinear = 0x2703 }
	public enum TextureParameterName { TextureMagFilter = 0x2800, TextureMinFilter = 0x2801, TextureWrapS = 0x2802, TextureWrapT = 0x2803 }
	public enum TextureTarget { Texture2D = 0x0DE1 }
	public enum TextureUnit { Texture0 = 0x84C0 }
	public enum TextureWrapMode { Repeat = 0x2901, ClampToEdge = 0x812F, MirroredRepeat = 0x8370 }
	/// <summary>What glGetUniformLocation/glGetAttribLocation answer for a name the program does not have.</summary>
	public enum ProgramParameterLocation { Unknown = -1 }

	public static unsafe class GL
	{
		internal const string Lib = "libGLESv2.so.2";

		public static void ActiveTexture(All texture) { glActiveTexture((int)texture); }
		public static void ActiveTexture(TextureUnit texture) { glActiveTexture((int)texture); }
		public static void AttachShader(int program, int shader) { glAttachShader(program, shader); }
		public static void BindBuffer(All target, int buffer) { glBindBuffer((int)target, buffer); }
		public static void BindBuffer(BufferTarget target, int buffer) { glBindBuffer((int)target, buffer); }
		public static void BindFramebuffer(All target, int framebuffer) { glBindFramebuffer((int)target, framebuffer); }
		public static void BindTexture(All target, int texture) { glBindTexture((int)target, texture); }
		public static void BindTexture(TextureTarget target, int texture) { glBindTexture((int)target, texture); }
		public static void BlendColor(float red, float green, float blue, float alpha) { glBlendColor(red, green, blue, alpha); }
		public static void BlendEquationSeparate(All modeRGB, All modeAlpha) { glBlendEquationSeparate((int)modeRGB, (int)modeAlpha); }
		public static void BlendFuncSeparate(All srcRGB, All dstRGB, All srcAlpha, All dstAlpha) { glBlendFuncSeparate((int)srcRGB, (int)dstRGB, (int)srcAlpha, (int)dstAlpha); }
		public static void BufferData(All target, IntPtr size, IntPtr data, All usage) { glBufferData((int)target, size, data, (int)usage); }
		public static void BufferData(BufferTarget target, IntPtr size, IntPtr data, BufferUsage usage) { glBufferData((int)target, size, data, (int)usage); }
		public static void BufferSubData(All target, IntPtr offset, IntPtr size, IntPtr data) { glBufferSubData((int)target, offset, size, data); }
		public static All CheckFramebufferStatus(All target) { return (All)glCheckFramebufferStatus((int)target); }
		public static void Clear(ClearBufferMask mask) { glClear((int)mask); }
		public static void ClearColor(float red, float green, float blue, float alpha) { glClearColor(red, green, blue, alpha); }
		public static void ClearDepth(float depth) { glClearDepthf(depth); }
		public static void ClearStencil(int s) { glClearStencil(s); }
		public static void ColorMask(bool red, bool green, bool blue, bool alpha) { glColorMask(B(red), B(green), B(blue), B(alpha)); }
		public static void CompileShader(int shader) { glCompileShader(shader); }
		public static void CompressedTexImage2D(All target, int level, All internalformat, int width, int height, int border, int imageSize, IntPtr data) { glCompressedTexImage2D((int)target, level, (int)internalformat, width, height, border, imageSize, data); }
		public static void CompressedTexImage2D(TextureTarget target, int level, All internalformat, int width, int height, int border, int imageSize, IntPtr data) { glCompressedTexImage2D((int)target, level, (int)internalformat, width, height, border, imageSize, data); }
		public static int CreateProgram() { return glCreateProgram(); }
		public static int CreateShader(All type) { return glCreateShader((int)type); }
		public static void CullFace(All mode) { glCullFace((int)mode); }
		public static void DeleteBuffers(int n, ref int buffers) { fixed (int* p = &buffers) glDeleteBuffers(n, p); }
		public static void DeleteProgram(int program) { glDeleteProgram(program); }
		public static void DeleteTexture(int texture) { glDeleteTextures(1, &texture); }
		public static void DepthFunc(All func) { glDepthFunc((int)func); }
		public static void DepthMask(bool flag) { glDepthMask(B(flag)); }
		public static void Disable(All cap) { glDisable((int)cap); }
		public static void DisableVertexAttribArray(int index) { glDisableVertexAttribArray(index); }
		public static void DrawArrays(All mode, int first, int count) { glDrawArrays((int)mode, first, count); }
		public static void DrawElements(All mode, int count, All type, IntPtr indices) { glDrawElements((int)mode, count, (int)type, indices); }
		public static void Enable(All cap) { glEnable((int)cap); }
		public static void EnableVertexAttribArray(int index) { glEnableVertexAttribArray(index); }
		public static void Finish() { glFinish(); }
		public static void FramebufferRenderbuffer(All target, All attachment, All renderbuffertarget, int renderbuffer) { glFramebufferRenderbuffer((int)target, (int)attachment, (int)renderbuffertarget, renderbuffer); }
		public static void FramebufferTexture2D(All target, All attachment, All textarget, int texture, int level) { glFramebufferTexture2D((int)target, (int)attachment, (int)textarget, texture, level); }
		public static void FrontFace(All mode) { glFrontFace((int)mode); }
		public static void GenBuffers(int n, out int buffers) { fixed (int* p = &buffers) glGenBuffers(n, p); }
		public static void GenFramebuffers(int n, out int framebuffers) { fixed (int* p = &framebuffers) glGenFramebuffers(n, p); }
		public static int GenTexture() { int id; glGenTextures(1, &id); return id; }
		public static void GetActiveAttrib(int program, int index, int bufSize, out int length, out int size, out All type, StringBuilder name)
		{
			byte[] buf = new byte[Math.Max(bufSize, 1)];
			int t;
			fixed (int* l = &length) fixed (int* s = &size) fixed (byte* n = buf) { glGetActiveAttrib(program, index, bufSize, l, s, &t, n); }
			type = (All)t;
			name.Clear().Append(Encoding.ASCII.GetString(buf, 0, Math.Max(0, Math.Min(length, buf.Length))));
		}
		public static int GetAttribLocation(int program, StringBuilder name) { return glGetAttribLocation(program, name.ToString()); }
		public static ErrorCode GetErrorCode() { return (ErrorCode)glGetError(); }
		public static void GetInteger(GetPName pname, out int @params) { fixed (int* p = &@params) glGetIntegerv((int)pname, p); }
		public static void GetProgram(int program, All pname, out int @params) { fixed (int* p = &@params) glGetProgramiv(program, (int)pname, p); }
		public static void GetProgramInfoLog(int program, int bufSize, out int length, StringBuilder infoLog) { length = InfoLog(program, bufSize, infoLog, &glGetProgramInfoLog); }
		public static void GetShader(int shader, All pname, out int @params) { fixed (int* p = &@params) glGetShaderiv(shader, (int)pname, p); }
		public static void GetShaderInfoLog(int shader, int bufSize, out int length, StringBuilder infoLog) { length = InfoLog(shader, bufSize, infoLog, &glGetShaderInfoLog); }
		public static string GetString(All name) { return Marshal.PtrToStringAnsi(glGetString((int)name)); }
		public static int GetUniformLocation(int program, StringBuilder name) { return glGetUniformLocation(program, name.ToString()); }
		public static void LineWidth(float width) { glLineWidth(width); }
		public static void LinkProgram(int program) { glLinkProgram(program); }
		public static void PixelStore(PixelStoreParameter pname, int param) { glPixelStorei((int)pname, param); }
		public static void PolygonOffset(float factor, float units) { glPolygonOffset(factor, units); }
		public static void Scissor(int x, int y, int width, int height) { glScissor(x, y, width, height); }
		public static void ShaderSource(int shader, int count, string[] @string, int[] length)
		{
			IntPtr[] ptrs = new IntPtr[count];
			int[] lens = new int[count];
			try
			{
				for (int i = 0; i < count; ++i)
				{
					byte[] bytes = Encoding.UTF8.GetBytes(@string[i]);
					ptrs[i] = Marshal.AllocHGlobal(bytes.Length + 1);
					Marshal.Copy(bytes, 0, ptrs[i], bytes.Length);
					Marshal.WriteByte(ptrs[i], bytes.Length, 0);
					lens[i] = bytes.Length;
				}
				// The entries of the caller's length array are never read. When that array is
				// non-null, the UTF-8 byte count of each string is passed instead. When it is
				// null, GL reads each string up to the zero byte written above. OpenTK passes the
				// caller's lengths through as given.
				fixed (IntPtr* s = ptrs) fixed (int* l = lens) glShaderSource(shader, count, s, length != null ? l : null);
			}
			finally
			{
				foreach (IntPtr p in ptrs) Marshal.FreeHGlobal(p);
			}
		}
		public static void StencilFuncSeparate(All face, All func, int @ref, uint mask) { glStencilFuncSeparate((int)face, (int)func, @ref, mask); }
		public static void StencilMaskSeparate(All face, uint mask) { glStencilMaskSeparate((int)face, mask); }
		public static void StencilOpSeparate(All face, All fail, All zfail, All zpass) { glStencilOpSeparate((int)face, (int)fail, (int)zfail, (int)zpass); }
		public static void TexImage2D(All target, int level, int internalformat, int width, int height, int border, All format, All type, IntPtr pixels) { glTexImage2D((int)target, level, internalformat, width, height, border, (int)format, (int)type, pixels); }
		public static void TexImage2D(TextureTarget target, int level, PixelInternalFormat internalformat, int width, int height, int border, PixelFormat format, PixelType type, IntPtr pixels) { glTexImage2D((int)target, level, (int)internalformat, width, height, border, (int)format, (int)type, pixels); }
		public static void TexParameter(TextureTarget target, TextureParameterName pname, int param) { glTexParameteri((int)target, (int)pname, param); }
		public static void TexSubImage2D(TextureTarget target, int level, int xoffset, int yoffset, int width, int height, PixelFormat format, PixelType type, IntPtr pixels) { glTexSubImage2D((int)target, level, xoffset, yoffset, width, height, (int)format, (int)type, pixels); }
		public static void Uniform1(int location, float x) { glUniform1f(location, x); }
		public static void Uniform1(int location, int x) { glUniform1i(location, x); }
		public static void Uniform2(int location, float x, float y) { glUniform2f(location, x, y); }
		public static void Uniform3(int location, float x, float y, float z) { glUniform3f(location, x, y, z); }
		public static void Uniform4(int location, float x, float y, float z, float w) { glUniform4f(location, x, y, z, w); }
		public static void Uniform4(int location, int count, float[] value) { fixed (float* v = value) glUniform4fv(location, count, v); }
		public static void UniformMatrix4(int location, int count, bool transpose, float[] value) { fixed (float* v = value) glUniformMatrix4fv(location, count, B(transpose), v); }
		public static void UseProgram(int program) { glUseProgram(program); }
		public static void VertexAttribPointer(int index, int size, All type, bool normalized, int stride, IntPtr ptr) { glVertexAttribPointer(index, size, (int)type, B(normalized), stride, ptr); }
		public static void Viewport(int x, int y, int width, int height) { glViewport(x, y, width, height); }

		/// <summary>GL_OES_mapbuffer: not exported by libGLESv2, so fetched through eglGetProcAddress.</summary>
		public static class Oes
		{
			static delegate* unmanaged<int, int, IntPtr> s_MapBuffer;
			static delegate* unmanaged<int, byte> s_UnmapBuffer;

			public static IntPtr MapBuffer(All target, All access)
			{
				if (s_MapBuffer == null) s_MapBuffer = (delegate* unmanaged<int, int, IntPtr>)eglGetProcAddress("glMapBufferOES");
				return s_MapBuffer == null ? IntPtr.Zero : s_MapBuffer((int)target, (int)access);
			}
			public static bool UnmapBuffer(All target)
			{
				if (s_UnmapBuffer == null) s_UnmapBuffer = (delegate* unmanaged<int, byte>)eglGetProcAddress("glUnmapBufferOES");
				return s_UnmapBuffer != null && s_UnmapBuffer((int)target) != 0;
			}
			[DllImport("libEGL.so.1")] static extern IntPtr eglGetProcAddress(string procname);
		}

		static byte B(bool b) { return b ? (byte)1 : (byte)0; }

		static int InfoLog(int obj, int bufSize, StringBuilder infoLog, delegate*<int, int, int*, byte*, void> get)
		{
			byte[] buf = new byte[Math.Max(bufSize, 1)];
			int length = 0;
			fixed (byte* b = buf) get(obj, bufSize, &length, b);
			infoLog.Clear().Append(Encoding.UTF8.GetString(buf, 0, Math.Max(0, Math.Min(length, buf.Length))));
			return length;
		}

		[DllImport(Lib)] static extern void glActiveTexture(int texture);
		[DllImport(Lib)] static extern void glAttachShader(int program, int shader);
		[DllImport(Lib)] static extern void glBindBuffer(int target, int buffer);
		[DllImport(Lib)] static extern void glBindFramebuffer(int target, int framebuffer);
		[DllImport(Lib)] static extern void glBindTexture(int target, int texture);
		[DllImport(Lib)] static extern void glBlendColor(float red, float green, float blue, float alpha);
		[DllImport(Lib)] static extern void glBlendEquationSeparate(int modeRGB, int modeAlpha);
		[DllImport(Lib)] static extern void glBlendFuncSeparate(int srcRGB, int dstRGB, int srcAlpha, int dstAlpha);
		[DllImport(Lib)] static extern void glBufferData(int target, IntPtr size, IntPtr data, int usage);
		[DllImport(Lib)] static extern void glBufferSubData(int target, IntPtr offset, IntPtr size, IntPtr data);
		[DllImport(Lib)] static extern int glCheckFramebufferStatus(int target);
		[DllImport(Lib)] static extern void glClear(int mask);
		[DllImport(Lib)] static extern void glClearColor(float red, float green, float blue, float alpha);
		[DllImport(Lib)] static extern void glClearDepthf(float d);
		[DllImport(Lib)] static extern void glClearStencil(int s);
		[DllImport(Lib)] static extern void glColorMask(byte red, byte green, byte blue, byte alpha);
		[DllImport(Lib)] static extern void glCompileShader(int shader);
		[DllImport(Lib)] static extern void glCompressedTexImage2D(int target, int level, int internalformat, int width, int height, int border, int imageSize, IntPtr data);
		[DllImport(Lib)] static extern int glCreateProgram();
		[DllImport(Lib)] static extern int glCreateShader(int type);
		[DllImport(Lib)] static extern void glCullFace(int mode);
		[DllImport(Lib)] static extern void glDeleteBuffers(int n, int* buffers);
		[DllImport(Lib)] static extern void glDeleteProgram(int program);
		[DllImport(Lib)] static extern void glDeleteTextures(int n, int* textures);
		[DllImport(Lib)] static extern void glDepthFunc(int func);
		[DllImport(Lib)] static extern void glDepthMask(byte flag);
		[DllImport(Lib)] static extern void glDisable(int cap);
		[DllImport(Lib)] static extern void glDisableVertexAttribArray(int index);
		[DllImport(Lib)] static extern void glDrawArrays(int mode, int first, int count);
		[DllImport(Lib)] static extern void glDrawElements(int mode, int count, int type, IntPtr indices);
		[DllImport(Lib)] static extern void glEnable(int cap);
		[DllImport(Lib)] static extern void glEnableVertexAttribArray(int index);
		[DllImport(Lib)] static extern void glFinish();
		[DllImport(Lib)] static extern void glFramebufferRenderbuffer(int target, int attachment, int renderbuffertarget, int renderbuffer);
		[DllImport(Lib)] static extern void glFramebufferTexture2D(int target, int attachment, int textarget, int texture, int level);
		[DllImport(Lib)] static extern void glFrontFace(int mode);
		[DllImport(Lib)] static extern void glGenBuffers(int n, int* buffers);
		[DllImport(Lib)] static extern void glGenFramebuffers(int n, int* framebuffers);
		[DllImport(Lib)] static extern void glGenTextures(int n, int* textures);
		[DllImport(Lib)] static extern void glGetActiveAttrib(int program, int index, int bufSize, int* length, int* size, int* type, byte* name);
		[DllImport(Lib)] static extern int glGetAttribLocation(int program, string name);
		[DllImport(Lib)] static extern int glGetError();
		[DllImport(Lib)] static extern void glGetIntegerv(int pname, int* data);
		[DllImport(Lib)] static extern void glGetProgramiv(int program, int pname, int* @params);
		[DllImport(Lib)] static extern void glGetProgramInfoLog(int program, int bufSize, int* length, byte* infoLog);
		[DllImport(Lib)] static extern void glGetShaderiv(int shader, int pname, int* @params);
		[DllImport(Lib)] static extern void glGetShaderInfoLog(int shader, int bufSize, int* length, byte* infoLog);
		[DllImport(Lib)] static extern IntPtr glGetString(int name);
		[DllImport(Lib)] static extern int glGetUniformLocation(int program, string name);
		[DllImport(Lib)] static extern void glLineWidth(float width);
		[DllImport(Lib)] static extern void glLinkProgram(int program);
		[DllImport(Lib)] static extern void glPixelStorei(int pname, int param);
		[DllImport(Lib)] static extern void glPolygonOffset(float factor, float units);
		[DllImport(Lib)] static extern void glScissor(int x, int y, int width, int height);
		[DllImport(Lib)] static extern void glShaderSource(int shader, int count, IntPtr* @string, int* length);
		[DllImport(Lib)] static extern void glStencilFuncSeparate(int face, int func, int @ref, uint mask);
		[DllImport(Lib)] static extern void glStencilMaskSeparate(int face, uint mask);
		[DllImport(Lib)] static extern void glStencilOpSeparate(int face, int sfail, int dpfail, int dppass);
		[DllImport(Lib)] static extern void glTexImage2D(int target, int level, int internalformat, int width, int height, int border, int format, int type, IntPtr pixels);
		[DllImport(Lib)] static extern void glTexParameteri(int target, int pname, int param);
		[DllImport(Lib)] static extern void glTexSubImage2D(int target, int level, int xoffset, int yoffset, int width, int height, int format, int type, IntPtr pixels);
		[DllImport(Lib)] static extern void glUniform1f(int location, float v0);
		[DllImport(Lib)] static extern void glUniform1i(int location, int v0);
		[DllImport(Lib)] static extern void glUniform2f(int location, float v0, float v1);
		[DllImport(Lib)] static extern void glUniform3f(int location, float v0, float v1, float v2);
		[DllImport(Lib)] static extern void glUniform4f(int location, float v0, float v1, float v2, float v3);
		[DllImport(Lib)] static extern void glUniform4fv(int location, int count, float* value);
		[DllImport(Lib)] static extern void glUniformMatrix4fv(int location, int count, byte transpose, float* value);
		[DllImport(Lib)] static extern void glUseProgram(int program);
		[DllImport(Lib)] static extern void glVertexAttribPointer(int index, int size, int type, byte normalized, int stride, IntPtr pointer);
		[DllImport(Lib)] static extern void glViewport(int x, int y, int width, int height);
	}
}
