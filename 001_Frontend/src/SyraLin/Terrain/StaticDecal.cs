/*
 * Represents a rectangular decal as a scene node that draws nothing itself: each Draw registers it
 * with its DecalSystem and records the world matrix. Geometry is kept as CPU arrays that changes
 * to size, texture range, colour or matrix discard, and EnsureGeometry rebuilds them through
 * DecalSystem.GenerateDecal. Internal accessors expose counts, texture, colour and order, and
 * CopyGeometry writes the arrays into caller buffers. Static hooks drop and recreate the shared
 * setter factory.
 */
using System;
using SyraLin.Control;
using SyraLin.Display;
using SyraLin.Draw;
using SyraLin.Math;
using SyraLin.Scene;

namespace SyraLin.Terrain
{
	public class StaticDecal : SyraLin.Draw.Node, IDrawable
	{
		/// <summary>
		/// Reset drops the setter factory and Restart recreates it; Init also bumps the reset
		/// counter first.
		/// </summary>
		[SyraLin.Base.MergerCustomReset]
		internal static void VersionChangeReset()
		{
			ClearStaticData();
		}

		internal static void VersionChangeRestart()
		{
			InitStaticData();
		}

		internal static void VersionChangeInit()
		{
			IncrementResetCounter();
			InitStaticData();
		}

		static ControlSetterFactory s_StaticDecalSetterFactory = new ControlSetterFactory(typeof(StaticDecal));

		DecalSystem m_DecalSystem;
		/// <summary>
		/// Local XZ rectangle: X,Y is one corner and Z,W the opposite one.
		/// </summary>
		Vector4 m_Size = new Vector4(-1, -1, 1, 1);
		Vector4 m_TextureRange = new Vector4(0, 0, 1, 1);
		/// <summary>
		/// Cached geometry; null means it must be rebuilt, and every setter that affects shape or
		/// colour clears both arrays.
		/// </summary>
		byte[] m_VertexData;
		ushort[] m_Indices;
		uint[] m_InstanceData;
		string m_TexturePath;
		ITexture m_Texture;
		uint m_Color = 0xffffffff;
		Matrix m_Position;
		int m_Order;

		public StaticDecal(SyraLin.Draw.Scene scene, DecalSystem decalSystem, INodeLink link = null, bool finalConstructor = true)
			: base(scene, link, false)
		{
			m_DecalSystem = decalSystem;
			if (finalConstructor)
				UpdatePositionAndVolume();
		}

		public string Texture
		{
			set
			{
				if (m_TexturePath == value)
					return;
				m_TexturePath = value;
				m_Texture = null;
				if (m_TexturePath == null)
					return;
					
				string path = m_TexturePath;
				((SyraLin.Draw.Scene)m_Scene).ResourceManager.LoadTexture(m_TexturePath, (t, c) => { if (m_TexturePath == path) TextureLoaded(t, c); });
			}
		}

		void TextureLoaded(ITexture texture, object context)
		{
			m_Texture = texture;
		}

		public Vector4 Size
		{
			set
			{
				if (m_Size == value)
					return;
				m_Size = value;
				m_VertexData = null;
				m_Indices = null;
				UpdatePositionAndVolume();
			}
		}
		public Vector4 TextureRange { set { if (m_TextureRange == value) return; m_TextureRange = value; m_VertexData = null; m_Indices = null; } }
		public uint[] DecalInstanceData { set { m_InstanceData = value; } }

		protected override BoundingBox CalculateNodeVolume()
		{
			return BoundingBox.Transform(m_WorldCoordinates.Matrix);
		}

		protected override void CollectNodeDrawables(NodeList list, int contextId)
		{
			// An all-zero size queues nothing.
			if (m_Size.LengthSquared() <= 0)
				return;
			list.AddDrawable(this, this, contextId, m_SortOrder);
		}

		/// <summary>
		/// Registers with the decal system on every draw; a changed world matrix discards the
		/// cached geometry.
		/// </summary>
		public void Draw(uint renderPassKey, IDeviceContext deviceContext, IInstanceData[] instanceData, CoordinateSystem position)
		{
			if (m_DecalSystem == null)
				return;

			m_DecalSystem.AddStaticDecal(this);

			if (m_Position != position.Matrix)
			{
				m_Position = position.Matrix;
				m_VertexData = null;
				m_Indices = null;
			}
		}

		public BoundingBox BoundingBox { get { return new BoundingBox(new Vector3(m_Size.X, 0, m_Size.Y), new Vector3(m_Size.Z, 0, m_Size.W)); } }
		internal int VertexCount { get { return m_VertexData != null ? m_VertexData.Length / m_DecalSystem.VertexStride : 0; } }
		internal int IndexCount { get { return m_Indices != null ? m_Indices.Length : 0; } }
		internal void EnsureGeometry() { if (m_VertexData == null) GenerateDecal(); }

		/// <summary>
		/// Needs EnsureGeometry first. vertexOffset is added to each index so it points at this
		/// decal's vertices inside a shared buffer; the sum is cast to 16 bits and must stay below
		/// 65536.
		/// </summary>
		internal unsafe void CopyGeometry(IntPtr vertexBuffer, ushort* indexBuffer, ushort vertexOffset)
		{
			for (int i = 0; i < m_Indices.Length; ++i)
				indexBuffer[i] = (ushort)(m_Indices[i] + vertexOffset);
			System.Runtime.InteropServices.Marshal.Copy(m_VertexData, 0, vertexBuffer, m_VertexData.Length);
		}

		protected void GenerateDecal()
		{
			// Corners p1 (X,Y), p2 (Z,Y) and p3 (X,W) define the texture mapping; p4 only adds to
			// the bounds.
			var p1 = Vector3.Transform(new Vector3(m_Size.X, 0, m_Size.Y), m_Position);
			var p2 = Vector3.Transform(new Vector3(m_Size.Z, 0, m_Size.Y), m_Position);
			var p3 = Vector3.Transform(new Vector3(m_Size.X, 0, m_Size.W), m_Position);
			var p4 = Vector3.Transform(new Vector3(m_Size.Z, 0, m_Size.W), m_Position);
			
			m_DecalSystem.GenerateDecal(p1.XZ, p2.XZ, p3.XZ, p4.XZ, m_TextureRange, m_Color, m_InstanceData, out m_VertexData, out m_Indices);
		}

		public int DecalOrder { internal get { return m_Order; } set { m_Order = value; } }
		/// <summary>
		/// Base-class setters take precedence; the factory handles decal-specific tags.
		/// </summary>
		public override object GetSetDelegate(uint tag)
		{
			var r = base.GetSetDelegate(tag);
			if (r != null)
				return r;
				
			return s_StaticDecalSetterFactory.GetSetter(tag, this);
		}

		public Vector4 Color { set { uint c = SyraLin.Display.Main.ConvertColor(value); if (m_Color == c) return; m_Color = c; m_VertexData = null; m_Indices = null; } }

		internal ITexture DecalTexture { get { return m_Texture; } }
		internal uint DecalColor { get { return m_Color; } }
		internal DecalSystem DecalSystem { get { return m_DecalSystem; } set { m_DecalSystem = value; } }

		public static void ClearStaticData()
		{
			s_StaticDecalSetterFactory = null;
		}

		public static void InitStaticData()
		{
			s_StaticDecalSetterFactory = new ControlSetterFactory(typeof(StaticDecal));
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
		public static void IncrementResetCounter()
		{
			Frontend.VersionManager.ResetCounter++;
		}
	}
}
