/*
 * Abstract base for pipeline factories on the OpenGL ES 2 device. It keeps the device handed to
 * Init and gives subclasses uniform upload helpers and blend enum conversions. The *Shadow helpers
 * compare against a caller-owned copy of the last uploaded value; they skip the GL call when
 * nothing changed and otherwise update that copy. Every GL.Uniform helper writes to whichever
 * program is in use, so subclasses call them only once their program is bound.
 */
using System;
using OpenTK.Graphics.ES20;
using SyraLin.Display;
using SyraLin.Display.Pipeline;
using SyraLin.Math;

namespace SyraLin.Display.OpenGLES2.PipelineConfig
{
	/// <summary>
	/// fundamental base class for all pipeline config factories.
	/// can create configuration instances on demand and holds
	/// all the compiled shaders and programs as member fields
	/// </summary>
	public abstract partial class Factory : IPipelineFactory
	{
        /// <summary>
        /// Null until Init runs. Subclasses use it for shader compilation and device state, so Init
        /// must come before any Update.
        /// </summary>
        protected Device    m_Device;

        public abstract IPipelineConfiguration CreateInstance();

        public abstract int GetTextureSlot(string name);
        public abstract int GetParameterSlot(string name);

        public abstract string Name { get; }

        internal virtual void Init(Device device)
		{
            m_Device = device;
		}

        internal Device Device 
        {
            get { return m_Device; }
        }

        /// <summary>
        /// Does nothing by default. Subclasses override it to drop cached shaders and programs.
        /// </summary>
        public virtual void Reset()
        {
        }

        /// <summary>
        /// Negating the second column flips the y of every transformed point, because the engine
        /// multiplies a row vector by the matrix: clip y = x*M12 + y*M22 + z*M32 + w*M42. The flip
        /// happens before the shadow compare, so the shadow holds the flipped matrix.
        /// </summary>
        protected void SetMat4ClipShadow(int location, SyraLin.Math.Matrix matrix, ref SyraLin.Math.Matrix shadow)
        {
            // Flip matrix if render target is flipped, keep Shader semantics intact
            if (m_Device.FlipClipSpace == true)
            {
                matrix.M12 *= -1.0f;
                matrix.M22 *= -1.0f;
                matrix.M32 *= -1.0f;
                matrix.M42 *= -1.0f;
            }

            SetMat4Shadow(location, matrix, ref shadow);
        }

        /// <summary>
        /// Scratch buffer reused and fully overwritten by every SetMat4 call, so no array is
        /// allocated per upload.
        /// </summary>
        private float[] m_MatrixData = new float[16];

        /// <summary>
        /// Uploads the row-major matrix as it is; GLSL reads it as the transpose, so shaders write
        /// matrix * vector for the engine's vector * matrix.
        /// </summary>
        protected void SetMat4(int location, SyraLin.Math.Matrix matrix)
        {
            float[] m = m_MatrixData;
            m[0] = matrix.M11; m[1] = matrix.M12; m[2] = matrix.M13; m[3] = matrix.M14;
            m[4] = matrix.M21; m[5] = matrix.M22; m[6] = matrix.M23; m[7] = matrix.M24;
            m[8] = matrix.M31; m[9] = matrix.M32; m[10] = matrix.M33; m[11] = matrix.M34;
            m[12] = matrix.M41; m[13] = matrix.M42; m[14] = matrix.M43; m[15] = matrix.M44;
            GL.UniformMatrix4(location, 1, false, m);
        }

        protected void SetMat4Shadow(int location, SyraLin.Math.Matrix matrix, ref SyraLin.Math.Matrix shadow)
        {
            // Uses the Matrix equality operator; an equal matrix skips both the copy and the
            // upload.
            if (shadow == matrix) return;
            shadow = matrix;
            SetMat4(location, matrix);
        }

        /// <summary>
        /// Used for sampler uniforms, where the value is a texture unit index, e.g. 1 for tFog.
        /// </summary>
        protected void SetInt(int location, int value)
        {
            GL.Uniform1(location, value);
        }

        protected void SetVec2(int location, SyraLin.Math.Vector2 value)
        {
            GL.Uniform2(location, value.X, value.Y);
        }

        protected void SetVec2Shadow(int location, SyraLin.Math.Vector2 value, ref SyraLin.Math.Vector2 shadow)
        {
            // Compares component by component. NaN never equals itself, so a vector with a NaN
            // component is uploaded on every call.
            if (shadow.X == value.X && shadow.Y == value.Y) return;
          	shadow.X = value.X;
          	shadow.Y = value.Y;
            GL.Uniform2(location, value.X, value.Y);
        }
        
        protected void SetVec3(int location, SyraLin.Math.Vector3 value)
        {
            GL.Uniform3(location, value.X, value.Y, value.Z);
        }

        protected void SetVec3Shadow(int location, SyraLin.Math.Vector3 value, ref SyraLin.Math.Vector3 shadow)
        {
            if (shadow.X == value.X && shadow.Y == value.Y && shadow.Z == value.Z) return;
            shadow.X = value.X;
            shadow.Y = value.Y;
            shadow.Z = value.Z;
            GL.Uniform3(location, value.X, value.Y, value.Z);
        }

        protected void SetVec4(int location, SyraLin.Math.Vector4 value)
        {
            GL.Uniform4(location, value.X, value.Y, value.Z, value.W);
        }
        
        /// <summary>
        /// BaseBackgroundFactory uses this for scaleAndOffset and keeps the shadow in its
        /// per-program record.
        /// </summary>
        protected void SetVec4Shadow(int location, SyraLin.Math.Vector4 value, ref SyraLin.Math.Vector4 shadow)
        {
            if (shadow.X == value.X && shadow.Y == value.Y && shadow.Z == value.Z && shadow.W == value.W) return;
            shadow.X = value.X;
            shadow.Y = value.Y;
            shadow.Z = value.Z;
            shadow.W = value.W;
            GL.Uniform4(location, value.X, value.Y, value.Z, value.W);
        }
        
        protected void SetFloatArray(int location, float[] value)
        {
            // Counts whole vec4s: 48 floats upload 12 vectors. With 10 floats only the first 8 are
            // sent, because the division truncates.
            GL.Uniform4(location, value.Length / 4, value);
        }

        protected void SetFloat(int location, float value)
        {
            GL.Uniform1(location, value);
        }

        protected void SetFloatShadow(int location, float value, ref float shadow)
        {
            if (value == shadow) return;
            shadow = value;
            GL.Uniform1(location, value);
        }

        /// <summary>
        /// Maps the engine's blend equation to GL. Any value outside the three listed falls back to
        /// All.Zero.
        /// </summary>
        protected static OpenTK.Graphics.ES20.All ConvertFunction(BlendFunction func)
        {
            switch (func)
            {
                case BlendFunction.Add          : return OpenTK.Graphics.ES20.All.FuncAdd;
                case BlendFunction.Subtract     : return OpenTK.Graphics.ES20.All.FuncSubtract;
                case BlendFunction.ReverseSubtract: return OpenTK.Graphics.ES20.All.FuncReverseSubtract;
            }
            return OpenTK.Graphics.ES20.All.Zero;
        }

        /// <summary>
        /// Maps each blend factor to its GL constant one to one. An unlisted value also returns
        /// All.Zero.
        /// </summary>
        protected static OpenTK.Graphics.ES20.All ConvertBlendSource(BlendSource source)
        {
            switch (source)
            {
                case BlendSource.Zero                   : return OpenTK.Graphics.ES20.All.Zero;
                case BlendSource.One                    : return OpenTK.Graphics.ES20.All.One;
                case BlendSource.SourceColor            : return OpenTK.Graphics.ES20.All.SrcColor;
                case BlendSource.OneMinusSourceColor    : return OpenTK.Graphics.ES20.All.OneMinusSrcColor;
                case BlendSource.SourceAlpha            : return OpenTK.Graphics.ES20.All.SrcAlpha;
                case BlendSource.OneMinusSourceAlpha    : return OpenTK.Graphics.ES20.All.OneMinusSrcAlpha;
                case BlendSource.DestinationAlpha       : return OpenTK.Graphics.ES20.All.DstAlpha;
                case BlendSource.OneMinusDestinationAlpha: return OpenTK.Graphics.ES20.All.OneMinusDstAlpha;
                case BlendSource.DestinationColor       : return OpenTK.Graphics.ES20.All.DstColor;
                case BlendSource.OneMinusDestinationColor: return OpenTK.Graphics.ES20.All.OneMinusDstColor;
                case BlendSource.SourceAlphaSaturate    : return OpenTK.Graphics.ES20.All.SrcAlphaSaturate;
            }
            return OpenTK.Graphics.ES20.All.Zero;
        }

    }
}
