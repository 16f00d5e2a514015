/*
 * Displays a 3D mesh or an effect inside the node's layout rectangle, with its own camera, model
 * transform and lighting. Settings arrive through SetData, Deserialize or the copy methods.
 * CheckPath creates the single GPU-side object lazily once a draw context exists: an effect when
 * the path ends in ".effect", otherwise a mesh. Changing any resource path or the animation calls
 * Reset, which disposes that object so the next CheckPath rebuilds it. Draw submits a MeshJob or
 * EffectJob each frame and sends the one-shot phase and node-path fields with a single effect job
 * only.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Magma.NUI.Events;
using Magma.NUI.Theme;
using Magma.Shared.Attributes;
using SyraLin.Math;

namespace Magma.NUI
{
	[Toolbox(@"pack://application:,,,/Magma.NUI;component/Images/Mesh.png", "Mesh", "NUI")]
	public class Mesh : Visual
	{
		/// <summary>
		/// Resource path, joined to NuiManager.Instance.MeshStorageManagerPrefix when loaded; an
		/// ".effect" suffix in any letter case selects the effect branch.
		/// </summary>
		string m_sPath;
		string m_sSkeletonPath;
		Vector3 m_MeshTranslation;
		Vector3 m_MeshScale;
		Quaternion m_MeshRotation;
		Vector3 m_CameraPosition;
		Vector3 m_CameraDirection;
		Vector3 m_CameraUp;
		float m_fCameraFov;
		/// <summary>
		/// At most one of m_Mesh and m_Effect is non-null: CheckPath creates one only while both
		/// are null, and Reset clears both.
		/// </summary>
		IMesh m_Mesh;
		IEffect m_Effect;
		bool m_bClipToBounds;
		ThemeReferenceColor m_FactionColor;
		ThemeReferenceColor m_AmbientLightColor;
		ThemeReferenceColor m_DiffuseLightColor;
		Vector3 m_DiffuseLightDirection;
		/// <summary>
		/// Sent with every effect job and never cleared after a draw, unlike the scheduled phase
		/// and node paths below.
		/// </summary>
		int m_iPhaseLoopCount = 1;
		/// <summary>
		/// One-shot value: sent with the next submitted EffectJob, then set back to null in Draw.
		/// </summary>
		string m_sScheduledPhase;
		string m_sSourceNodePath;
		string m_sTargetNodePath;
		string m_sAnimation;
		string m_sEffectSetPath;
		/// <summary>
		/// Effect parameters that arrived before m_Effect existed, as (node CRC, property CRC,
		/// value) tuples; CheckPath applies them once the effect is created and then drops the
		/// list.
		/// </summary>
		List<Tuple<UInt32, UInt32, object>> m_lCachedProperties;

		public Mesh()
		{
			Type = NodeType.Mesh;
			// The default camera sits at (0,8,8) and looks along (0,-1,-1), reaching the origin
			// after 8 steps, i.e. it looks down at the origin at 45 degrees.
			m_CameraPosition = new Vector3(0, 8, 8);
			m_CameraDirection = new Vector3(0, -1, -1);
			m_CameraUp = new Vector3(0, 1, 0);
			m_MeshRotation = Quaternion.Identity;
			m_MeshScale = Vector3.One;
			// Field of view in radians: PI/4 is 45 degrees.
			m_fCameraFov = (float)(System.Math.PI / 4.0);
			m_bClipToBounds = false;
			m_AmbientLightColor = new ThemeReferenceColor { Value = System.Drawing.Color.White, };
			m_DiffuseLightColor = new ThemeReferenceColor { Value = System.Drawing.Color.Black, };
			// Normalizing (1,1,1) gives about (0.577,0.577,0.577).
			m_DiffuseLightDirection = Vector3.One.Normalized;
		}
		/// <summary>
		/// Without an effect the tuples are appended to the cache, which builds up over repeated
		/// calls; AddRange copies the entries, so a later change to the caller's list does not
		/// alter the cache. With an effect, each tuple is applied at once.
		/// </summary>
		private void SetEffectProperties(List<Tuple<UInt32, UInt32, object>> _lParameters)
		{
			if(m_Effect == null)
			{
				if(m_lCachedProperties == null)
				{
					m_lCachedProperties = new List<Tuple<uint, uint, object>>();
				}
				m_lCachedProperties.AddRange(_lParameters);
				return;
			}
			foreach(var lProperty in _lParameters)
			{
				m_Effect.SetParameter(lProperty.Item1, lProperty.Item2, lProperty.Item3);
			}
		}

		/// <summary>
		/// The copy gets its own settings but no mesh or effect handle; it loads its own through
		/// CheckPath.
		/// </summary>
		public override Node ShallowCopy()
		{
			var result = new Mesh();
			CopyFields(result);
			return result;
		}

		/// <summary>
		/// The handles are nulled so that source and copy never share or double-dispose a GPU
		/// object. The path strings go through the property setters, which call Reset. The theme
		/// colors, phase fields and cached effect parameters are not assigned here.
		/// </summary>
		protected void CopyFields(Mesh target)
		{
			base.CopyFields(target);
			target.m_Effect = null;
			target.m_Mesh = null;
			target.Path = m_sPath;
			target.SkeletonPath = m_sSkeletonPath;
			target.Animation = m_sAnimation;
			target.EffectSetPath = m_sEffectSetPath;
			target.m_MeshTranslation = m_MeshTranslation;
			target.m_MeshScale = m_MeshScale;
			target.m_MeshRotation = m_MeshRotation;
			target.m_CameraPosition = m_CameraPosition;
			target.m_CameraDirection = m_CameraDirection;
			target.m_CameraUp = m_CameraUp;
			target.m_fCameraFov = m_fCameraFov;
			target.m_bClipToBounds = m_bClipToBounds;
			target.m_DiffuseLightDirection = m_DiffuseLightDirection;
		}

		/// <summary>
		/// Converts the node from binary data.
		/// </summary>
		/// <param name="reader">The reader to fill up with the object data.</param>
		protected override void Deserialize(BinaryReader reader)
		{
			// Reads must follow the writer's field order exactly: version, optional path,
			// translation, scale, rotation (four floats), camera position, direction and up, field
			// of view, clip flag, optional faction color, ambient and diffuse colors, light
			// direction, then the version-gated fields.
			base.Deserialize(reader);
			int iVersion = reader.ReadInt32();
			// Each optional string is preceded by a presence flag; when the flag is false the
			// current value is kept.
			if(reader.ReadBoolean())
				Path = reader.ReadString();

			m_MeshTranslation = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			m_MeshScale = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			m_MeshRotation = new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			m_CameraPosition = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			m_CameraDirection = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			m_CameraUp = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			m_fCameraFov = reader.ReadSingle();
			m_bClipToBounds = reader.ReadBoolean();

			if(reader.ReadBoolean())
			{
				FactionColor = new ThemeReferenceColor();
				FactionColor.Deserialize(reader);
			}
			// Ambient and diffuse colors are read into the instances that already exist rather
			// than replaced; the faction color is created only when its flag is set.
			AmbientLightColor.Deserialize(reader);
			DiffuseLightColor.Deserialize(reader);

			DiffuseLightDirection = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

			// Version 15 added animation and effect-set paths, and version 16 added the skeleton
			// path; older streams leave these untouched.
			if(iVersion >= 15)
			{
				if (reader.ReadBoolean())
					Animation = reader.ReadString();
				if (reader.ReadBoolean())
					EffectSetPath = reader.ReadString();
			}

			if(iVersion >= 16)
			{
				if(reader.ReadBoolean())
					SkeletonPath = reader.ReadString();
			}
		}

		/// <summary>
		/// Do any Theme updates on the node.
		/// </summary>
		public override void ThemeUpdate()
		{
			base.ThemeUpdate();

			// The faction color is optional; ambient and diffuse always exist after construction.
			if(FactionColor != null)
				FactionColor.Update();
			AmbientLightColor.Update();
			DiffuseLightColor.Update();
		}

		/// <summary>
		/// Creates a deep copy(copy all children) instance of type Node.
		/// </summary>
		/// <returns>The copy.</returns>
		public override Node DeepCopy()
		{
			var result = (Mesh)base.DeepCopy();

			// The colors are cloned so the copy does not share ThemeReferenceColor instances with
			// this node.
			if(FactionColor != null)
				result.FactionColor = FactionColor.DeepCopy();
			result.AmbientLightColor = AmbientLightColor.DeepCopy();
			result.DiffuseLightColor = DiffuseLightColor.DeepCopy();
			return result;
		}

		/// <summary>
		/// Clean up any dispose elements correctly when asking by the system .
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();

			Reset();
		}

		/// <summary>
		/// Releases the effect or mesh; the next CheckPath builds a new one from the current
		/// settings. The handler is detached first so Effect_OnDestroyed does not call back into
		/// Reset while this effect is being disposed.
		/// </summary>
		public void Reset()
		{
			if(m_Effect != null)
			{
				m_Effect.OnDestroyed -= Effect_OnDestroyed;
				m_Effect.Dispose();
				m_Effect = null;
			}
			if(m_Mesh != null)
			{
				m_Mesh.Dispose();
				m_Mesh = null;
			}
		}
		/// <summary>
		/// When the effect reports itself destroyed, the references are dropped so the next Draw or
		/// IsReady recreates it.
		/// </summary>
		private void Effect_OnDestroyed(object sender, EventArgs e)
		{
			Reset();
		}

		/// <summary>
		/// Clones start without mesh or effect handles of their own.
		/// </summary>
		public override void CloneConstructor()
		{
			base.CloneConstructor();
			Reset();
		}

		/// <summary>
		/// Draw the node onto the screen.
		/// </summary>
		/// <returns>True if we actually can draw the node else false.</returns>
		public override bool Draw(
			ref Matrix3x2 _nodeToScreenMatrixParent,
			ref Vector4 _color,
			ref Vector4 _colorAdditive,
			ref Matrix3x2 _nodeToClipMatrixParent,
			ref Matrix3x2 _clipMatrix, 
			ref BoundingRect _clipRect,
			IDrawContext _context)
		{
			// Runs before the visibility test, so loading starts even while the node is hidden.
			CheckPath();

			if(!Visible)
				return false;

			if(LayoutedRect.Width == 0 || LayoutedRect.Height == 0)
				return false;

			// Both stay null while the path is empty or no draw context exists yet.
			if(m_Mesh == null && m_Effect == null)
				return false;

			Vector4 vOutColor;
			Vector4 vOutColorAdditive;
			if(!ComputeColor(
				_color,
				_colorAdditive,
				out vOutColor,
				out vOutColorAdditive))
			{
				return false;
			}

			// The node's animated transform is combined with the parent clip matrix to cull, then
			// with the parent screen matrix to position the job.
			var nodeToScreenMatrix = GetTransformMatrix(ScaleAnimated, RotationAnimated, TranslationAnimated);

			var nodeToClipMatrixNode = nodeToScreenMatrix * _nodeToClipMatrixParent;

			//Check whether the screenRect is clipped by the clipping rect
			if(IsRectClipped(nodeToClipMatrixNode, LayoutedRect, _clipRect))
				return false;

			var nodeToScreenMatrixNode = nodeToScreenMatrix * _nodeToScreenMatrixParent;
			// The mesh's own model matrix, built from the scale, rotation and translation
			// settings.
			var vMeshMatrix = Matrix.FromScaleQuaternionTranslation(m_MeshScale, m_MeshRotation, m_MeshTranslation);
			// The mesh branch is checked first. If the object is still loading, nothing is
			// submitted, but Draw still returns true.
			if (m_Mesh != null && m_Mesh.IsReady)
			{
				var meshJob = new MeshJob
				{
					Mesh = m_Mesh,
					Position = nodeToScreenMatrixNode,
					LocalTransform = vMeshMatrix,
					CameraPosition = m_CameraPosition,
					CameraDirection = m_CameraDirection.Normalized,
					CameraUp = m_CameraUp,
					CameraFov = m_fCameraFov,
					ClipToBounds = m_bClipToBounds,
					X = LayoutedRect.TopLeft.X,
					Y = LayoutedRect.TopLeft.Y,
					Width = LayoutedRect.Width,
					Height = LayoutedRect.Height,
					Color = vOutColor,
					ColorAdditive = vOutColorAdditive,
					ColorFaction = GetNullableMagmaColor(m_FactionColor),
					AmbientLightColor = GetMagmaColor(m_AmbientLightColor),
					DiffuseLightColor = GetMagmaColor(m_DiffuseLightColor),
					DiffuseLightDirection = m_DiffuseLightDirection.Normalized,
				};

				_context.DrawMesh(meshJob);
			}
			else if(m_Effect != null && m_Effect.IsReady)
			{
				var effectJob = new EffectJob
				{
					Effect = m_Effect,
					Position = nodeToScreenMatrixNode,
					LocalTransform = vMeshMatrix,
					CameraPosition = m_CameraPosition,
					CameraDirection = m_CameraDirection.Normalized,
					CameraUp = m_CameraUp,
					CameraFov = m_fCameraFov,
					ClipToBounds = m_bClipToBounds,
					X = LayoutedRect.TopLeft.X,
					Y = LayoutedRect.TopLeft.Y,
					Width = LayoutedRect.Width,
					Height = LayoutedRect.Height,
					Color = vOutColor,
					ColorAdditive = vOutColorAdditive,
					ColorFaction = GetNullableMagmaColor(m_FactionColor),
					AmbientLightColor = GetMagmaColor(m_AmbientLightColor),
					DiffuseLightColor = GetMagmaColor(m_DiffuseLightColor),
					DiffuseLightDirection = m_DiffuseLightDirection.Normalized,

					ScheduledPhase = m_sScheduledPhase,
					PhaseLoopCount = m_iPhaseLoopCount,
					SourcePosition = GetNodePosition(m_sSourceNodePath),
					TargetPosition = GetNodePosition(m_sTargetNodePath),
					PhaseEndedAction = OnPhaseEnded,
				};

				_context.DrawEffect(effectJob);

				// The one-shot fields are cleared only when an effect job was actually submitted,
				// so they wait while the effect is still loading.
				m_sScheduledPhase = null;
				m_sSourceNodePath = null;
				m_sTargetNodePath = null;
			}
			return true;
		}

		/// <summary>
		/// True when the created object is ready. With no object, it is true only when no path is
		/// set. A set path with no draw context yet gives false.
		/// </summary>
		public bool IsReady
		{
			get
			{
				CheckPath();
				if (m_Mesh != null)
					return m_Mesh.IsReady;
				if (m_Effect != null)
					return m_Effect.IsReady;
				return string.IsNullOrEmpty(m_sPath);
			}
		}

		void CheckPath()
		{
			// The draw context must exist, and nothing is created while a mesh or effect is
			// already held.
			if(NuiManager.Instance.DrawContext != null && m_Mesh == null && m_Effect == null && !string.IsNullOrEmpty(m_sPath))
			{
				// For example "fx/Blast.EFFECT" becomes an effect, while "units/tank.mesh" becomes
				// a mesh.
				if(m_sPath.ToLower().EndsWith(".effect"))
				{
					m_Effect = NuiManager.Instance.DrawContext.CreateEffect(NuiManager.Instance.MeshStorageManagerPrefix + m_sPath);
					m_Effect.OnDestroyed += Effect_OnDestroyed;
					// Cached parameters are applied once, in their arrival order, then the cache
					// is released.
					if (m_lCachedProperties != null)
					{
						foreach (var lProperty in m_lCachedProperties)
							m_Effect.SetParameter(lProperty.Item1, lProperty.Item2, lProperty.Item3);
						m_lCachedProperties.Clear();
						m_lCachedProperties = null;
					}
				}
				else
				{
					// Each optional path is prefixed, or passed as null when empty; the animation
					// name is passed unchanged.
					m_Mesh = NuiManager.Instance.DrawContext.CreateMesh(string.IsNullOrEmpty(m_sPath) ? null : NuiManager.Instance.MeshStorageManagerPrefix + m_sPath, string.IsNullOrEmpty(m_sSkeletonPath) ? null : NuiManager.Instance.MeshStorageManagerPrefix + m_sSkeletonPath, m_sAnimation, string.IsNullOrEmpty(m_sEffectSetPath) ? null : NuiManager.Instance.MeshStorageManagerPrefix + m_sEffectSetPath);
				}
			}
		}

		/// <summary>
		/// Raises MeshEffectPhaseEnded with the phase name, bubbling up from this node.
		/// </summary>
		void OnPhaseEnded(string _sPhaseName)
		{
			NuiManager.Instance.FireEvent(this, EventType.MeshEffectPhaseEnded, EventPropagation.Bubble, new MeshEventData {PhaseName = _sPhaseName}, null);
		}

		/// <summary>
		/// Returns the screen-space center of the layout rect of the first Node among the matches.
		/// It returns null for an empty path or when no match is a Node.
		/// </summary>
		Vector2? GetNodePosition(string _sNodePath)
		{
			if(string.IsNullOrEmpty(_sNodePath))
				return null;

			foreach (var m in NuiManager.Instance.GetNodes(_sNodePath))
			{
				var result = m as Node;
				if(result != null)
				{
					return Matrix3x2.TransformPoint(result.GetNodeToScreenMatrix(), result.LayoutedRect.Center);
				}
			}
			return null;
		}

		/// <summary>
		/// Scales 0-255 channels into 0-1 and drops alpha; for example (255,128,0) gives about
		/// (1,0.502,0). A null color gives zero.
		/// </summary>
		Vector3 GetMagmaColor(ThemeReferenceColor _color)
		{
			if (_color == null)
				return Vector3.Zero;
			var color = _color.Value;
			return new Vector3(color.R/255f, _color.Value.G/255f, _color.Value.B/255f);
		}
		Vector3? GetNullableMagmaColor(ThemeReferenceColor _color)
		{
			if (_color == null)
				return null;
			return GetMagmaColor(_color);
		}

		public ThemeReferenceColor FactionColor
		{
			get { return m_FactionColor; }
			set
			{
				if(m_FactionColor == value)
					return;

				m_FactionColor = value;
			}
		}

		public ThemeReferenceColor AmbientLightColor
		{
			get
			{
				return m_AmbientLightColor;
			}
			set
			{
				if(m_AmbientLightColor == value)
					return;

				m_AmbientLightColor = value;
			}
		}

		public ThemeReferenceColor DiffuseLightColor
		{
			get
			{
				return m_DiffuseLightColor;
			}
			set
			{
				if(m_DiffuseLightColor == value)
					return;

				m_DiffuseLightColor = value;
			}
		}

		public Vector3 DiffuseLightDirection
		{
			set
			{
				if(m_DiffuseLightDirection == value)
					return;

				m_DiffuseLightDirection = value;
			}
		}

		/// <summary>
		/// Write-only setters. Every change to Path, SkeletonPath, Animation or EffectSetPath
		/// discards the loaded object so it is rebuilt with the new values.
		/// </summary>
		public string Path
		{
			set
			{
				if(m_sPath == value)
					return;

				m_sPath = value;
				Reset();
			}
		}
		public string SkeletonPath
		{
			set
			{
				if(m_sSkeletonPath == value)
					return;

				m_sSkeletonPath = value;
				Reset();
			}
		}
		public string Animation
		{
			set
			{
				if(m_sAnimation == value)
					return;

				m_sAnimation = value;
				Reset();
			}
		}
		public string EffectSetPath
		{
			set
			{
				if(m_sEffectSetPath == value)
					return;

				m_sEffectSetPath = value;
				Reset();
			}
		}
		public Vector3 MeshTranslation
		{
			set
			{
				if(m_MeshTranslation == value)
					return;

				m_MeshTranslation = value;
			}
		}
		public Vector3 MeshScale
		{
			set
			{
				if(m_MeshScale == value)
					return;

				m_MeshScale = value;
			}
		}
		public Quaternion MeshRotation
		{
			set
			{
				if(m_MeshRotation == value)
					return;

				m_MeshRotation = value;
			}
		}
		public Vector3 CameraPosition
		{
			set
			{
				if(m_CameraPosition == value)
					return;

				m_CameraPosition = value;
			}
		}
		public Vector3 CameraDirection
		{
			set
			{
				// A zero-length direction is ignored and the previous one kept, since Draw
				// normalizes it.
				if(m_CameraDirection == value || value.Length() == 0)
					return;

				m_CameraDirection = value;
			}
		}
		public Vector3 CameraUp
		{
			set
			{
				if(m_CameraUp == value)
					return;

				m_CameraUp = value;
			}
		}
		public float CameraFieldOfView
		{
			set
			{
				if(m_fCameraFov == value)
					return;

				m_fCameraFov = value;
			}
		}
		public bool ClipToBounds
		{
			set
			{
				if(m_bClipToBounds == value)
					return;

				m_bClipToBounds = value;
			}
		}

		/// <summary>
		/// Each recognized key is routed to its property or field; keys not listed fall through
		/// without effect here. The phase and node-path keys write fields directly, without Reset.
		/// </summary>
		public override void SetData(NodeData nodeData)
		{
			base.SetData(nodeData);
			foreach(var lNode in nodeData.Data)
			{
				switch(lNode.Key)
				{
				case "Path":
					Path = GetNodeData<string>(lNode.Value);
					break;
				case "SkeletonPath":
					SkeletonPath = GetNodeData<string>(lNode.Value);
					break;
				case "Animation":
					Animation = GetNodeData<string>(lNode.Value);
					break;
				case "EffectSetPath":
					EffectSetPath = GetNodeData<string>(lNode.Value);
					break;

				case "MeshTranslation":
					MeshTranslation = GetNodeData<Vector3>(lNode.Value);
					break;
				case "MeshScale":
					MeshScale = GetNodeData<Vector3>(lNode.Value);
					break;
				case "MeshRotation":
					MeshRotation = GetNodeData<Quaternion>(lNode.Value);
					break;
				case "CameraPosition":
					CameraPosition = GetNodeData<Vector3>(lNode.Value);
					break;
				case "CameraDirection":
					CameraDirection = GetNodeData<Vector3>(lNode.Value);
					break;
				case "CameraUp":
					CameraUp = GetNodeData<Vector3>(lNode.Value);
					break;
				case "CameraFieldOfView":
					CameraFieldOfView = GetNodeData<float>(lNode.Value);
					break;
				case "ClipToBounds":
					ClipToBounds = GetNodeData<bool>(lNode.Value);
					break;

				case "SchedulePhase":
					m_sScheduledPhase = GetNodeData<string>(lNode.Value);
					break;
				case "PhaseLoopCount":
					m_iPhaseLoopCount = GetNodeData<int>(lNode.Value);
					break;
				case "SourceNode":
					m_sSourceNodePath = GetNodeData<string>(lNode.Value);
					break;
				case "TargetNode":
					m_sTargetNodePath = GetNodeData<string>(lNode.Value);
					break;

				case "FactionColor":
					// The color holds only a lookup name here; ThemeUpdate calls Update on these
					// colors.
					var themeColor = new ThemeReferenceColor();
					themeColor.LookupName = GetNodeData<string>(lNode.Value);
					FactionColor = themeColor;
					break;
				case "AmbientLightColor":
					var ambientColor = new ThemeReferenceColor();
					ambientColor.LookupName = GetNodeData<string>(lNode.Value);
					AmbientLightColor = ambientColor;
					break;
				case "DiffuseLightColor":
					var diffuseColor = new ThemeReferenceColor();
					diffuseColor.LookupName = GetNodeData<string>(lNode.Value);
					DiffuseLightColor = diffuseColor;
					break;
				case "DiffuseLightDirection":
					DiffuseLightDirection = GetNodeData<Vector3>(lNode.Value);
					break;
				case "EffectProperties":
					// Applied at once, or cached until the effect exists.
					SetEffectProperties(GetNodeData<List<Tuple<UInt32, UInt32, object>>>(lNode.Value));
					break;
				}
			}
		}
	}
}
