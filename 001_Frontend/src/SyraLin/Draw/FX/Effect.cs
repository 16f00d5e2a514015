/*
 * Reads an effect asset from a binary stream into object factories, property targets, value
 * sources and phase tables, then builds live objects and phase drivers from them for each
 * MasterAction. CreateObjects fills the MasterAction's Components slots above the reference slots
 * in ascending order, and factories look up links, parents and referenced nodes by slot in that
 * same array. CreatePhases turns each phase's source-to-target assignments into typed drivers.
 * DestroyObjects and the top-level remove and add calls walk the same slots; the top-level pair
 * acts only on objects tied to no link or to a reference slot.
 */
#region --- Using directives ---
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SyraLin.Control;
using SyraLin.Math;
using SyraLin.Math.Base;
using SyraLin.Scene;
using SyraLin.Sound;

using SyraLin.Draw.Components;
using Frontend;
using SyraLin.Display;
#endregion

namespace SyraLin.Draw.FX
{
	/// <summary>
	/// Overall container of a complete effect.
	/// I operate as the .NET wrapper for an effect asset instance.
	/// I can create a single instance of an effect and load the effect from an external BinaryReader.
	/// </summary>
	public partial class Effect
	{
		#region --- Overrides ---
		#endregion
		
		#region --- Events ---
		#endregion
		
		#region --- Properties ---
		/// <summary>
		/// Gets the total number of objects contained in this effect instance.
		/// </summary>
		public int ObjectCount
		{
			// Counts every Components slot of a MasterAction built from this effect. Slot 0 and
			// the reference slots 1 to ReferenceObjectCount get no factory, and each remaining
			// slot gets exactly one, so an ObjectCount of 10 with 3 references gives 6 factories
			// for slots 4 to 9.
			get { return m_ObjectCount; }
		}
		
		/// <summary>
		/// Gets the total number of reference objects contained in this effect instance.
		/// </summary>
		public int ReferenceObjectCount
		{
			// Reference slots are indices 1 to this count. The top-level tests in NodeLinkFactory
			// and ActionFactory check for exactly this range, and the first factory-built slot is
			// this count plus one.
			get { return m_ReferenceObjectCount; }
		}
		
		/// <summary>
		/// Gets the total number of SubActions contained in this effect instance.
		/// </summary>
		public int SubActionCount
		{
			// Always ReferenceObjectCount plus one, as set in the constructor; it is also the
			// number of blocks every phase reads, one block per sub-action.
			get { return m_SubActionCount; }
		}
		#endregion
		
		#region --- Methods ---
		/// <summary>
		/// Maps a phase tag read from the stream to its position in the phase array, which is also
		/// the index of the matching phase in the array CreatePhases returns. An unknown tag gives
		/// -1, so a caller must check the result before indexing phases with it.
		/// </summary>
		public int GetPhaseByTag(uint tag)
		{
			int phaseIndex;
			if (m_PhaseTags.TryGetValue(tag, out phaseIndex))
			{
				return phaseIndex;
			}
			return -1;
		}
		#endregion
		
		#region --- Constructors ---
		public Effect(BinaryReader reader, string basePath)
		{
			// The first header value is read and dropped only to move past it; the version read
			// next decides whether the name-hash table at the end of the stream is present.
			reader.ReadInt32();
			int version = reader.ReadInt32();
			m_ObjectCount = reader.ReadInt32();
			m_ReferenceObjectCount = reader.ReadInt32();
			// One sub-action for slot 0 and one per reference slot. PhaseData reads this many
			// blocks per phase, so the value must be set before the phase loop below runs.
			m_SubActionCount = m_ReferenceObjectCount + 1;

			// Slot 0 and the reference slots get no factory: with ObjectCount 10 and
			// ReferenceObjectCount 3 the array holds 6 factories, for slots 4 to 9. Counts that
			// make the length negative throw OverflowException here.
			m_Factories = new Effect.IObjectFactory[m_ObjectCount - m_ReferenceObjectCount - 1];
			for (int objectIndex = 0; objectIndex < m_Factories.Length; objectIndex++)
			{
				// Factories are read back to back with no length prefix, each consuming exactly
				// its own bytes; a factory that reads too few or too many bytes shifts every later
				// field in the stream.
				m_Factories[objectIndex] = LoadFactory(reader, basePath);
			}

			// Each target names a position in the targets array later handed to CreatePhases and a
			// property tag on that object; assignments refer to targets by their index in this
			// array.
			int targetCount = reader.ReadInt32();
			m_Targets = new Target[targetCount];
			for (int targetIndex = 0; targetIndex < m_Targets.Length; targetIndex++)
			{
				m_Targets[targetIndex] = new Target(reader);
			}

			int sourceCount = reader.ReadInt32();
			m_Sources = new object[sourceCount];
			for (int sourceIndex = 0; sourceIndex < m_Sources.Length; sourceIndex++)
			{
				// Every source is loaded with MasterActionContext.ProgressGetter as its only
				// construction argument. CreatePhases later casts each loaded source to the
				// Request type its assignment names, so the stream must store a source whose kind
				// matches every assignment that uses it.
				m_Sources[sourceIndex] = SyraLin.Control.Control.Load( reader, new object[] { MasterActionContext.ProgressGetter } );
			}

			int phaseCount = reader.ReadInt32();
			m_PhaseData = new PhaseData[phaseCount];
			for (int phaseIndex = 0; phaseIndex < m_PhaseData.Length; phaseIndex++)
			{
				// The tag comes before each phase's data. Dictionary.Add throws ArgumentException
				// on a repeated tag, so every phase tag in one asset must be distinct or loading
				// stops here.
				uint phaseTag = reader.ReadUInt32();
				m_PhaseData[phaseIndex] = new PhaseData(reader, m_SubActionCount);
				m_PhaseTags.Add(phaseTag, phaseIndex);
			}

			// Version 25 and later append a count-prefixed table of name hashes; for older assets
			// m_aNameHashes stays null and GetObjectSlotByTag answers -1 for every tag.
			if (version >= 25)
			{
				int count = reader.ReadInt32();
				m_aNameHashes = new uint[count];

				for (int idx = 0; idx < count; idx++)
				{
					m_aNameHashes[idx] = reader.ReadUInt32();
				}
			}

		}

		/// <summary>
		/// Reads the Int32 factory kind and hands the rest of the stream to that factory's
		/// constructor, which reads its own payload and leaves the reader at the next record.
		/// </summary>
		private IObjectFactory LoadFactory(BinaryReader reader, string basePath)
		{
			FactoryType type = (FactoryType)reader.ReadInt32();
			switch (type)
			{
				case FactoryType.Link: { return new NodeLinkFactory(reader); }
				case FactoryType.Draw: { return new DrawNodeFactory(reader, basePath); }
				case FactoryType.Action: { return new ActionFactory(reader); }
				case FactoryType.Sound: { return new SoundFactory(reader); }
				default:
				{
					// An unknown kind stops loading, because its payload has no length prefix and
					// could not be skipped. The message carries both the kind's name and its raw
					// integer value.
					throw new IndexOutOfRangeException(string.Format("{0}: Index ({1}:{2}) is out of range.", typeof(FactoryType).Name, type, (int)type));
				}
			}
		}
		#endregion
		
		#region --- Privates/Internals ---
		/// <summary>
		/// Builds one object per factory and stores it in the effect action's Components at that
		/// factory's slot. Slot 0 and the reference slots are not written, so whatever the caller
		/// placed there stays available for factories to look up as links, parents or referenced
		/// nodes.
		/// </summary>
		internal void CreateObjects(Scene _scene, SyraLin.Sound.Scene _soundScene, ResourceManager _resManager, MasterAction _effectAction)
		{
			if (m_Factories == null)
			{
				return;
			}

			// Slots are filled in ascending order, so a factory that looks up a lower slot sees
			// the object built earlier in this same pass. With ReferenceObjectCount 3, slot 4 uses
			// factory 0 and slot 9 uses factory 5.
			for (int idx = m_ReferenceObjectCount + 1; idx < m_ObjectCount; idx++)
			{
				_effectAction.Components[idx] = m_Factories[idx - m_ReferenceObjectCount - 1].Create(_scene, _soundScene, _resManager, _effectAction);
			}
		}

		/// <summary>
		/// Hands each factory the object it built for its slot, using the same slot-to-factory
		/// mapping as CreateObjects, so Components must still hold those objects when this runs.
		/// </summary>
		internal void DestroyObjects(MasterAction effectAction)
		{
			for (int idx = m_ReferenceObjectCount + 1; idx < m_ObjectCount; idx++)
			{
				m_Factories[idx - m_ReferenceObjectCount - 1].Destroy(effectAction.Components[idx], effectAction);
			}
		}

		/// <summary>
		/// Lets every factory detach its object from the scene; only factories whose object counts
		/// as top-level do anything, the others return at once.
		/// </summary>
		internal void RemoveTopLevelObjects(MasterAction effectAction)
		{
			for (int idx = m_ReferenceObjectCount + 1; idx < m_ObjectCount; idx++)
			{
				m_Factories[idx - m_ReferenceObjectCount - 1].RemoveTopLevelObject(effectAction.Components[idx], effectAction);
			}
		}

		/// <summary>
		/// Counterpart of RemoveTopLevelObjects: each top-level object is put back under its link,
		/// or into the scene with no link, while other factories return at once.
		/// </summary>
		internal void AddTopLevelObjects(MasterAction effectAction)
		{
			for (int idx = m_ReferenceObjectCount + 1; idx < m_ObjectCount; idx++)
			{
				m_Factories[idx - m_ReferenceObjectCount - 1].AddTopLevelObject(effectAction.Components[idx], effectAction);
			}
		}

		/// <summary>
		/// Builds fresh phase objects for one effect action. targets holds the live objects indexed
		/// by Target.ObjectId, and every assignment becomes a driver that reads its source and
		/// writes the target property. Returns null when no phase data array exists.
		/// </summary>
		internal MasterAction.Phase[] CreatePhases(object[] targets)
		{
			if (m_PhaseData == null)
			{
				return null;
			}

			// One setter per Target, resolved once here and then shared by every phase and block
			// that names that target index.
			object[] aTargetPropertyAccess = new object[m_Targets == null ? 0 : m_Targets.Length];
			for (int idx = 0, cnt = aTargetPropertyAccess.Length; idx < cnt; idx++)
			{
				// The object at each target's ObjectId must implement INodePropertyAccess: the
				// cast throws InvalidCastException otherwise, and a null entry makes the call
				// throw NullReferenceException.
				aTargetPropertyAccess[idx] = ((INodePropertyAccess)targets[m_Targets[idx].ObjectId]).GetSetDelegate( m_Targets[idx].PropertyTag );
			}

			MasterAction.Phase[] aPhases = new MasterAction.Phase[m_PhaseData.Length];
			for (int idx = 0, cnt = aPhases.Length; idx < cnt; idx++)
			{
				// Each phase holds SubActionCount blocks, read in the constructor; a null block
				// array is treated as a phase with no blocks.
				PhaseBlockData[] aBlockData = m_PhaseData[idx].m_Blocks;
				MasterAction.PhaseBlock[] aBlocks;
				if (aBlockData == null)
				{
					aBlocks = new MasterAction.PhaseBlock[0];
				}
				else
				{
					aBlocks = new MasterAction.PhaseBlock[aBlockData.Length];
					for (var blockIdx = 0; blockIdx < aBlocks.Length; blockIdx++)
					{
						var assignData = aBlockData[blockIdx].m_Assigns;
						// One driver per assignment in stream order; a block with no assignment
						// data gets an empty driver array rather than null.
						var aparseAssigns = new MasterAction.IDriver[assignData == null ? 0 : assignData.Length];
						for (var assignIdx = 0; assignIdx < aparseAssigns.Length; assignIdx++)
						{
							PhaseBlockAssignData dat = assignData[assignIdx];

							MasterAction.IDriver driver;
							// The assignment type decides both casts: the source must be the
							// matching Request type and the target setter the matching Set type,
							// or the cast throws InvalidCastException. TargetId indexes the
							// setters built above and SourceId indexes the loaded sources, so both
							// must be in range.
							switch (dat.Type)
							{
								case Effect.PhaseBlockAssignData.AssignType.Single:
								{
									driver = new MasterAction.SingleDriver((RequestSingle)m_Sources[dat.SourceId], (SetSingle)aTargetPropertyAccess[dat.TargetId]);
									break;
								}
								case Effect.PhaseBlockAssignData.AssignType.Int32:
								{
									driver = new MasterAction.Int32Driver((RequestInt32)m_Sources[dat.SourceId], (SetInt32)aTargetPropertyAccess[dat.TargetId]);
									break;
								}
								case Effect.PhaseBlockAssignData.AssignType.UInt32:
								{
									driver = new MasterAction.UInt32Driver((RequestUInt32)m_Sources[dat.SourceId], (SetUInt32)aTargetPropertyAccess[dat.TargetId]);
									break;
								}
								case Effect.PhaseBlockAssignData.AssignType.Boolean:
								{
									driver = new MasterAction.BooleanDriver((RequestBoolean)m_Sources[dat.SourceId], (SetBoolean)aTargetPropertyAccess[dat.TargetId]);
									break;
								}
								case Effect.PhaseBlockAssignData.AssignType.Vector2:
								{
									driver = new MasterAction.Vector2Driver((RequestVector2)m_Sources[dat.SourceId], (SetVector2)aTargetPropertyAccess[dat.TargetId]);
									break;
								}
								case Effect.PhaseBlockAssignData.AssignType.Vector3:
								{
									driver = new MasterAction.Vector3Driver((RequestVector3)m_Sources[dat.SourceId], (SetVector3)aTargetPropertyAccess[dat.TargetId]);
									break;
								}
								case Effect.PhaseBlockAssignData.AssignType.Vector4:
								{
									driver = new MasterAction.Vector4Driver((RequestVector4)m_Sources[dat.SourceId], (SetVector4)aTargetPropertyAccess[dat.TargetId]);
									break;
								}
								case Effect.PhaseBlockAssignData.AssignType.CoordinateSystem:
								{
									driver = new MasterAction.CoordinateSystemDriver((RequestCoordinateSystem)m_Sources[dat.SourceId], (SetCoordinateSystem)aTargetPropertyAccess[dat.TargetId]);
									break;
								}
								case Effect.PhaseBlockAssignData.AssignType.SoundIdentifier:
								{
									driver = new MasterAction.SoundIdentifierDriver((RequestSoundIdentifier)m_Sources[dat.SourceId], (SetSoundIdentifier)aTargetPropertyAccess[dat.TargetId]);
									break;
								}
								default:
								{
									// A type code outside the known values leaves no driver here
									// and falls back to the empty driver below, so unknown codes
									// do nothing rather than stop phase creation.
									driver = null;
									break;
								}
							}

							// A driver that reports it cannot execute is replaced as well, so
							// every entry of the driver array is non-null.
							if (driver == null || !driver.CanExecute)
							{
								aparseAssigns[assignIdx] = MasterAction.EmptyDriver.Driver;
							}
							else
							{
								aparseAssigns[assignIdx] = driver;
							}
						}

						// Block order follows the phase data, which is the sub-action order read
						// from the stream.
						aBlocks[blockIdx] = new MasterAction.PhaseBlock(aparseAssigns);
					}
				}

				// The duration read from the stream goes with the blocks, and the phase lands at
				// the index GetPhaseByTag returns for its tag.
				aPhases[idx] = new MasterAction.Phase(aBlocks, m_PhaseData[idx].m_Duration );
			}

			return aPhases;
		}

		/// <summary>
		/// Asks every factory to load its assets through the manager ahead of object creation; null
		/// entries in the factory array are skipped.
		/// </summary>
		internal void PreloadAssets(ResourceManager mgr)
		{
			foreach (var fac in m_Factories)
			{
				if (fac != null)
				{
					fac.PreloadAssets(mgr);
				}
			}
		}

		/// <summary>
		/// Linear search of the name-hash table read for version 25 and later. Returns the position
		/// of the first matching hash, so a repeated hash always resolves to its earliest entry, or
		/// -1 when there is no match or no table.
		/// </summary>
		internal int GetObjectSlotByTag(uint tag)
		{
			if (m_aNameHashes == null)
			{
				return -1;
			}

			for (int idx = 0; idx < m_aNameHashes.Length; idx++)
			{
				if (m_aNameHashes[idx] == tag)
				{
					return idx;
				}
			}
			return -1;
		}

		internal partial class DrawNodeFactory : IObjectFactory
		{
			/// <summary>
			/// Marked with MergerCustomReset; clears the cached default reset handler, so the next
			/// time the shared default stateless particle texture is created a new handler is made
			/// and registered for it.
			/// </summary>
			[SyraLin.Base.MergerCustomReset]
			internal static void VersionChangeReset()
			{
				auto_ResetHandlerCaller();
			}

			/// <summary>
			/// Values are the integers stored in the stream for a draw node; the constructor throws
			/// on any other value.
			/// </summary>
			public enum NodeType
			{
				DrawBase = 1,
				Mesh = 2,
				AnimatedMesh = 3,
				Billboard = 4,
				StatefullParticleSystem = 5,
				StatefullParticleSystemEmitter = 6,
				StatelessParticleSystem = 7,
				Trail = 8,
				TerrainStaticDecal = 9,
				TextNode = 10,
			}

			protected NodeType m_NodeType;
			/// <summary>
			/// Index into the effect action's SubActions, or -1 for none; Create attaches that
			/// sub-action to the built scene node only when it is not -1.
			/// </summary>
			protected int m_SubAction = -1;
			/// <summary>
			/// Components slot holding this node's link, or -1 for no link. Create casts that
			/// slot's object to INodeLink, and IsTopLevel expects the slot to belong to a
			/// NodeLinkFactory.
			/// </summary>
			protected int m_LinkObjectId;
			/// <summary>
			/// Holds the parameter class matching m_NodeType, or stays null for DrawBase; Create
			/// and PreloadAssets cast it back according to the node type.
			/// </summary>
			protected object m_Parameter;
			/// <summary>
			/// Scale, Euler rotation and translation form the local transform applied to every
			/// object this factory builds.
			/// </summary>
			private Vector3 m_Scaling;
			private Vector3 m_Rotation;
			private Vector3 m_Translation;
			/// <summary>
			/// Shared delegate for the default stateless particle texture; created once and reused
			/// so every rebuild of that texture registers the same handler.
			/// </summary>
			private static AfterReset s_DefaultResetHandler;

			/// <summary>
			/// Stream order: node type, link slot, one skipped Int32, three floats each of scaling,
			/// rotation and translation, then the type's count-prefixed property list.
			/// </summary>
			public DrawNodeFactory(System.IO.BinaryReader reader, string basePath)
			{
				m_NodeType = (NodeType)reader.ReadInt32();
				m_LinkObjectId = reader.ReadInt32();
				reader.ReadInt32();
				m_Scaling = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
				m_Rotation = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
				m_Translation = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
				// DrawBase carries no property list; every other type reads one through its
				// parameter class, which consumes exactly its own bytes.
				switch (m_NodeType)
				{
					case NodeType.DrawBase:
					break;
					case NodeType.Mesh:
					{
						m_Parameter = new MeshParameter(reader, basePath);
					}
					break;
					case NodeType.AnimatedMesh:
					{
						m_Parameter = new AnimatedMeshParameter(reader, basePath);
					}
					break;
					case NodeType.Billboard:
					{
						m_Parameter = new BillboardParameter(reader, basePath);
					}
					break;
					case NodeType.StatefullParticleSystem:
					{
						m_Parameter = new StatefullParticleSystemParameter(reader, basePath); 
					}
					break;
					case NodeType.StatefullParticleSystemEmitter:
					{
						m_Parameter = new StatefullParticleSystemEmitterParameter(reader); 
					}
					break;
					case NodeType.StatelessParticleSystem:
					{
						m_Parameter = new StatelessParticleSystemParameter(reader, basePath); 
					}
					break;
					case NodeType.Trail:
					{
						m_Parameter = new TrailParameter(reader, basePath); 
					}
					break;
					case NodeType.TerrainStaticDecal:
					{
						m_Parameter = new TerrainStaticDecalParameter(reader, basePath); 
					}
					break;
					case NodeType.TextNode:
					{
						m_Parameter = new TextNodeParameter(reader, basePath); 
					}
					break;

					// An unknown node type stops loading, since the size of its payload is unknown
					// and the reader could not continue.
					default: throw new Exception();	
				}
			}

			/// <summary>
			/// Builds one object for a MasterAction from the stored parameters; unset nullable
			/// settings leave the component's own defaults. Scene nodes get the sub-action and
			/// local transform in the shared step after the switch, while an emitter gets its
			/// transform inside its own case and is returned directly.
			/// </summary>
			public object Create(Scene _scene, SyraLin.Sound.Scene _soundScene, ResourceManager _resManager, MasterAction _effectAction)
			{
				// When the global old-version switch is on, the whole build goes through
				// CreateLegacy instead of the code below.
				if (Frontend.Version.UseOldVersion)
				{
					return CreateLegacy(_scene, _soundScene, _resManager, _effectAction);
				}

				// The link slot must already hold an INodeLink; because CreateObjects fills slots
				// upward, a factory-built link needs a lower slot than this one.
				INodeLink link = (m_LinkObjectId == -1) ? null : (INodeLink)_effectAction.Components[m_LinkObjectId];
				SyraLin.Scene.Node node = null;
				object returnValue = null;

				// Multiplied from identity in the order scale, Euler rotation, translation; matrix
				// products depend on order, so changing it changes where the object ends up.
				Matrix transformation = Matrix.Identity;
				transformation *= Matrix.FromScale(m_Scaling.X, m_Scaling.Y, m_Scaling.Z);
				transformation *= Matrix.FromEuler(m_Rotation.X, m_Rotation.Y, m_Rotation.Z);
				transformation *= Matrix.FromTranslation(m_Translation.X, m_Translation.Y, m_Translation.Z);

				switch (m_NodeType)
				{
					case NodeType.DrawBase:
					{
						node = new Node(_scene, link, true);
					}
					break;
					case NodeType.Mesh:
					{
						MeshParameter param = (MeshParameter)m_Parameter;
						node = new MeshNode(_scene, _resManager, param.m_Mesh, null, link, true);
						// Sort order defaults to 0; when relative, the action's BaseSortOrder is
						// added, so a stored 5 on a base of 100 gives 105, while an absolute 5
						// stays 5 and an absent relative one gives 100.
						int sortOrder = param.m_SortOrder.HasValue ? param.m_SortOrder.Value : 0;
						(node as Draw.Node).SortOrder = param.m_SortOrderRelative ? _effectAction.BaseSortOrder + sortOrder : sortOrder;
					}
					break;
					case NodeType.AnimatedMesh:
					{
						AnimatedMeshParameter param = (AnimatedMeshParameter)m_Parameter;
						node = new AnimatedMeshNode(_scene, _resManager, param.m_Mesh, null, link, true);
						int sortOrder = param.m_SortOrder.HasValue ? param.m_SortOrder.Value : 0;
						(node as Draw.Node).SortOrder = param.m_SortOrderRelative ? _effectAction.BaseSortOrder + sortOrder : sortOrder;
					}
					break;
					case NodeType.Billboard:
					{
						BillboardParameter param = (BillboardParameter)m_Parameter;
						// Billboards and stateless particle systems are the components built here
						// with the action's phase timer.
						var billboard = new Draw.Components.Billboard(_scene, link, _effectAction.m_PhaseTimer, true);
						if (param.m_Scale.HasValue) billboard.Scale = param.m_Scale.Value;
						if (param.m_Color.HasValue) billboard.Color = param.m_Color.Value;
						if (param.m_BillboardAlignMode.HasValue) billboard.BillboardAlignMode = (Draw.Components.Billboard.AlignMode)param.m_BillboardAlignMode.Value;
						if (param.m_BillboardOffsetMode.HasValue) billboard.BillboardOffsetMode = (Draw.Components.Billboard.OffsetMode)param.m_BillboardOffsetMode.Value;
						if (param.m_AlphaTest.HasValue) billboard.AlphaTest = param.m_AlphaTest.Value;
						if (param.m_LoadBias.HasValue) billboard.LodBias = param.m_LoadBias.Value;
						if (param.m_OffsetTowardsCamera.HasValue) billboard.OffsetTowardsCamera = param.m_OffsetTowardsCamera.Value;
						if (param.m_TwoSided.HasValue) billboard.TwoSided = param.m_TwoSided.Value;
						if (param.m_Pivot.HasValue) billboard.Pivot = param.m_Pivot.Value;
						int sortOrder = param.m_SortOrder.HasValue ? param.m_SortOrder.Value : 0;
						billboard.SortOrder = param.m_SortOrderRelative ? _effectAction.BaseSortOrder + sortOrder : sortOrder;
						// Texture paths already carry the base path added while reading; an empty
						// or absent name leaves the billboard's texture untouched.
						if (!string.IsNullOrEmpty(param.m_Texture)) billboard.SetTexture(param.m_Texture, null);
						if (!string.IsNullOrEmpty(param.m_MaskTexture)) billboard.SetMaskTexture(param.m_MaskTexture, null);
						// The reference node slot must hold a Draw.Node, and with upward filling a
						// factory-built one needs a lower slot than this billboard.
						if (param.m_ReferenceNodeId.HasValue) billboard.ReferenceNode = (Draw.Node)_effectAction.Components[param.m_ReferenceNodeId.Value];
						if (param.m_iAnimationFramesPerSecond.HasValue) billboard.AnimationFramesPerSecond = param.m_iAnimationFramesPerSecond.Value;
						if (param.m_bPlayAnimation.HasValue) billboard.PlayAnimation = param.m_bPlayAnimation.Value;
						if (param.m_bReverseAnimation.HasValue) billboard.ReverseAnimation = param.m_bReverseAnimation.Value;
						if (param.m_iInitialFrame.HasValue) billboard.InitialFrame = param.m_iInitialFrame.Value;
						if (param.m_eAnimationMode.HasValue) billboard.AnimationMode = param.m_eAnimationMode.Value;
						if (param.m_iSpriteRows.HasValue) billboard.SpriteRows = param.m_iSpriteRows.Value;
						if (param.m_iSpriteColumns.HasValue) billboard.SpriteColumns = param.m_iSpriteColumns.Value;
						if (param.m_eTimeSyncMode.HasValue) billboard.TimeSyncMode = param.m_eTimeSyncMode.Value;
						if (param.m_UVPosition.HasValue) billboard.UVPosition = param.m_UVPosition.Value;
						if (param.m_UVSize.HasValue) billboard.UVSize = param.m_UVSize.Value;
						if (param.m_UVSpeed.HasValue) billboard.UVSpeed = param.m_UVSpeed.Value;
						node = billboard;

					}
					break;
					case NodeType.StatefullParticleSystem:
					{
						var param = (StatefullParticleSystemParameter)m_Parameter;
						// Unlike the other node types, the stateful system is constructed without
						// the link.
						var stateful = new Draw.Components.StatefullParticle(_scene, true);
						// Without a stored ParticleCount the capacity falls back to 100 particles.
						if (param.m_MaxParticle.HasValue) stateful.MaxParticles = param.m_MaxParticle.Value;
						else stateful.MaxParticles = 100;
						if (!string.IsNullOrEmpty(param.m_Texture)) stateful.SetTexture(param.m_Texture, true, null);
						int sortOrder = param.m_SortOrder.HasValue ? param.m_SortOrder.Value : 0;
						stateful.SortOrder = param.m_SortOrderRelative ? _effectAction.BaseSortOrder + sortOrder : sortOrder;
						if (param.m_Gravity.HasValue) stateful.Gravity = param.m_Gravity.Value;
						if (param.m_Dampening.HasValue) stateful.Dampening = param.m_Dampening.Value;
						if (param.m_ColorSamples != null) stateful.ColorSamples = param.m_ColorSamples;
						if (param.m_EmissiveGlowSamples != null) stateful.EmissiveGlowSamples = param.m_EmissiveGlowSamples;
						if (param.m_ScaleSamples != null) stateful.ScaleSamples = param.m_ScaleSamples;
						if (param.m_iAnimationFramesPerSecond.HasValue) stateful.AnimationFramesPerSecond = param.m_iAnimationFramesPerSecond.Value;
						if (param.m_bPlayAnimation.HasValue) stateful.PlayAnimation = param.m_bPlayAnimation.Value;
						if (param.m_iInitialFrame.HasValue) stateful.InitialFrame = param.m_iInitialFrame.Value;
						if (param.m_bRandomizeInitialFrame.HasValue) stateful.RandomizeInitialFrame = param.m_bRandomizeInitialFrame.Value;
						if (param.m_eAnimationMode.HasValue) stateful.AnimationMode = param.m_eAnimationMode.Value;
						if (param.m_eAlignMode.HasValue) stateful.AlignMode = param.m_eAlignMode.Value;
						if (param.m_iSpriteRows.HasValue) stateful.SpriteRows = param.m_iSpriteRows.Value;
						if (param.m_iSpriteColumns.HasValue) stateful.SpriteColumns = param.m_iSpriteColumns.Value;
						if (param.m_bRanodmizeHorizontalFlip.HasValue) stateful.RanodmizeHorizontalFlip = param.m_bRanodmizeHorizontalFlip.Value;
						if (param.m_bRanodmizeVerticalFlip.HasValue) stateful.RanodmizeVerticalFlip = param.m_bRanodmizeVerticalFlip.Value;
						if (param.m_bSyncFpsToParticleLifetime.HasValue) stateful.SyncFpsToParticleLifetime = param.m_bSyncFpsToParticleLifetime.Value;

						node = stateful;
						// A MasterSubAction for this action with index -1 is attached to both
						// particle system kinds, in addition to any sub-action the shared step
						// adds after the switch.
						node.AddAction(new MasterSubAction(_effectAction, -1));
					}
					break;
					case NodeType.Trail:
					{
						var param = (TrailParameter)m_Parameter;
						var trail = new Draw.Components.Trail(_scene, link, true);

						// Array comparison is by reference: any ColorSamples read from the stream
						// yields a new array, even with default values, and so gets its own
						// texture.
						if (param.m_ColorGradient != TrailParameter.s_DefaultColorGradient)
						{
							if (param.m_ParamTexture == null)
							{
								// The texture is cached on the parameter object, so every action
								// built from this factory shares it; it is created and filled only
								// on the first build.
								param.m_ParamTexture = _scene.Device.CreateTexture2D(TrailParameter.s_TextureDescription);
								_scene.Device.DirectContext.UpdateResource(param.m_ParamTexture, 0, 256, param.m_ColorGradient);
							}
						}
						else
						{
							// All trails using the default gradient share one static texture,
							// created on first use and filled with the default gradient.
							if (TrailParameter.s_DefaultParamTexture == null)
							{
								TrailParameter.s_DefaultParamTexture = _scene.Device.CreateTexture2D(TrailParameter.s_TextureDescription);
								_scene.Device.DirectContext.UpdateResource(TrailParameter.s_DefaultParamTexture, 0, 256, TrailParameter.s_DefaultColorGradient);
							}

							param.m_ParamTexture = TrailParameter.s_DefaultParamTexture;
						}

						if (!string.IsNullOrEmpty(param.m_Texture)) trail.SetTexture(param.m_Texture, null);
						if (!string.IsNullOrEmpty(param.m_NormalTexture)) trail.SetNormalTexture(param.m_NormalTexture, null);
						if (param.m_ParamTexture != null) trail.ParamTexture = param.m_ParamTexture;
						if (param.m_ScaleGradient != null) trail.ScaleSamples = param.m_ScaleGradient;
						int sortOrder = param.m_iSortOrder.HasValue ? param.m_iSortOrder.Value : 0;
						trail.SortOrder = param.m_bSortOrderRelative ? _effectAction.BaseSortOrder + sortOrder : sortOrder;
						if (param.m_iReferenceSourceId.HasValue) trail.ReferenceSource = (Draw.Node)_effectAction.Components[param.m_iReferenceSourceId.Value];
						if (param.m_bTwoSided.HasValue) trail.TwoSided = param.m_bTwoSided.Value;
						if (param.m_fThickness.HasValue) trail.Thickness = param.m_fThickness.Value;
						if (param.m_eAlignMode.HasValue) trail.AlignMode = param.m_eAlignMode.Value;
						if (param.m_eTextureMapping.HasValue) trail.TextureMapping = param.m_eTextureMapping.Value;
						if (param.m_eTextureClipMode.HasValue) trail.TextureClipMode = param.m_eTextureClipMode.Value;
						if (param.m_eBlendMode.HasValue) trail.BlendMode = param.m_eBlendMode.Value;
						if (param.m_Color.HasValue) trail.Color = param.m_Color.Value;
						if (param.m_TextureSplits.HasValue) trail.TextureSplits = param.m_TextureSplits.Value;
						if (param.m_fTextureOffset.HasValue) trail.TextureOffset = param.m_fTextureOffset.Value;
						if (param.m_fRangeStart.HasValue) trail.RangeStart = param.m_fRangeStart.Value;
						if (param.m_fRangeEnd.HasValue) trail.RangeEnd = param.m_fRangeEnd.Value;
						if (param.m_fFadeStart.HasValue) trail.FadeStart = param.m_fFadeStart.Value;
						if (param.m_fFadeEnd.HasValue) trail.FadeEnd = param.m_fFadeEnd.Value;
						if (param.m_iTessellation.HasValue) trail.Tessellation = param.m_iTessellation.Value;
						if (param.m_fOffsetY.HasValue) trail.OffsetY = param.m_fOffsetY.Value;
						if (param.m_bDepthWrite.HasValue) trail.DepthWrite = param.m_bDepthWrite.Value;
						if (param.m_bEnableLight.HasValue) trail.EnableLight = param.m_bEnableLight.Value;
						if (param.m_bDepthTestEnabled.HasValue) trail.DepthTestEnabled = param.m_bDepthTestEnabled.Value;
						if (param.m_fAlphaTest.HasValue) trail.AlphaTest = param.m_fAlphaTest.Value;
						if (param.m_fRotationAngle.HasValue) trail.RotationAngle = param.m_fRotationAngle.Value;
						if (param.m_fOuterRotationAngle.HasValue) trail.OuterRotationAngle = param.m_fOuterRotationAngle.Value;
						node = trail;
					}
					break;
					case NodeType.StatelessParticleSystem:
					{
						var param = (StatelessParticleSystemParameter)m_Parameter;
						var stateless = new Draw.Components.StatelessParticle(_scene, link, _effectAction.m_PhaseTimer, true);

						// Either sample set read from the stream makes a private texture. Both
						// arrays must hold at least 256 entries, because Array.Copy throws on a
						// shorter source, and entries past 256 are ignored.
						if (param.m_EmissiveGlowSamples != StatelessParticleSystemParameter.s_DefaultEmissiveGlowSamples ||
						    param.m_ColorSamples != StatelessParticleSystemParameter.s_DefaultColorSamples)
						{
							if (param.m_ParamTexture == null)
							{
								param.m_ParamTexture =
									_scene.Device.CreateTexture2D(StatelessParticleSystemParameter.s_TextureDescription);
								// The first 256 entries hold colour samples and the next 256 glow
								// samples, matching the 256-wide, 2-high texture description.
								uint[] finalArray = new uint[512];
								Array.Copy(param.m_ColorSamples, 0, finalArray, 0, 256);
								Array.Copy(param.m_EmissiveGlowSamples, 0, finalArray, 256, 256);
								_scene.Device.DirectContext.UpdateResource(param.m_ParamTexture, 0, 512,
																	finalArray);

								// The handler captures the parameter and the filled array, so it
								// can upload the same data again whenever it is called with a
								// device context.
								param.m_ParamTexture.SetAutoResetHandler((c) =>
								{
									c.UpdateResource(param.m_ParamTexture, 0, 512,
																	finalArray);
								});
							}
						}
						else
						{
							// The shared default texture is created once for all stateless systems
							// that use both default sample sets.
							if (StatelessParticleSystemParameter.s_DefaultParamTexture == null)
							{
								StatelessParticleSystemParameter.s_DefaultParamTexture =
									_scene.Device.CreateTexture2D(StatelessParticleSystemParameter.s_TextureDescription);
								uint[] finalArray = new uint[512];
								Array.Copy(StatelessParticleSystemParameter.s_DefaultColorSamples, 0, finalArray, 0, 256);
								Array.Copy(StatelessParticleSystemParameter.s_DefaultEmissiveGlowSamples, 0, finalArray, 256, 256);
								_scene.Device.DirectContext.UpdateResource(StatelessParticleSystemParameter.s_DefaultParamTexture, 0, 512,
																	finalArray);

								// One handler delegate is reused for every rebuild of the default
								// texture; it rebuilds the data from the static defaults rather
								// than capturing an array.
								if (s_DefaultResetHandler == null)
								{
									s_DefaultResetHandler = new AfterReset(ResetDefaultParamTexture);
								}
								StatelessParticleSystemParameter.s_DefaultParamTexture.SetAutoResetHandler(s_DefaultResetHandler);
							}

							// Parameters using defaults point at the shared texture; later builds
							// find the static field set and skip creation.
							param.m_ParamTexture = StatelessParticleSystemParameter.s_DefaultParamTexture;
						}

						// Stateless systems take the texture name as a property rather than
						// through a SetTexture call.
						if (!string.IsNullOrEmpty(param.m_Texture)) stateless.Texture = param.m_Texture;
						if (param.m_ParamTexture != null) stateless.ParamTexture = param.m_ParamTexture;
						if (param.m_ScaleSamples != null) stateless.ScaleSamples = param.m_ScaleSamples;
						if (param.m_Size.HasValue) stateless.Size = param.m_Size.Value;
						if (param.m_bDepthWrite.HasValue) stateless.DepthWrite = param.m_bDepthWrite.Value;
						if (param.m_iParticleCount.HasValue) stateless.ParticleCount = param.m_iParticleCount.Value;
						if (param.m_fLifeTime.HasValue) stateless.LifeTime = param.m_fLifeTime.Value;
						if (param.m_DeltaPosition.HasValue) stateless.DeltaPosition = param.m_DeltaPosition.Value;
						if (param.m_DeltaAngle.HasValue) stateless.DeltaAngle = param.m_DeltaAngle.Value;
						if (param.m_fAlphaTest.HasValue) stateless.AlphaTest = param.m_fAlphaTest.Value;
						if (param.m_iSeed.HasValue) stateless.Seed = param.m_iSeed.Value;
						int sortOrder = param.m_iSortOrder.HasValue ? param.m_iSortOrder.Value : 0;
						// This class's m_SortOrderRelative defaults to false, so the sort order
						// here is absolute unless the asset sets the flag.
						stateless.SortOrder = param.m_SortOrderRelative ? _effectAction.BaseSortOrder + sortOrder : sortOrder;
						if (param.m_bTwoSided.HasValue) stateless.TwoSided = param.m_bTwoSided.Value;
						if (param.m_eShape.HasValue) stateless.Shape = param.m_eShape.Value;
						if (param.m_ePathMode.HasValue) stateless.PathMode = param.m_ePathMode.Value;
						if (param.m_fGravity.HasValue) stateless.Gravity = param.m_fGravity.Value;
						if (param.m_bStopOnZeroVelocity.HasValue) stateless.StopOnZeroVelocity = param.m_bStopOnZeroVelocity.Value;
						if (param.m_fThickness.HasValue) stateless.Thickness = param.m_fThickness.Value;
						if (param.m_iFramesPerSecond.HasValue) stateless.FramesPerSecond = param.m_iFramesPerSecond.Value;
						if (param.m_iSpriteColumns.HasValue) stateless.SpriteColumns = param.m_iSpriteColumns.Value;
						if (param.m_iSpriteRows.HasValue) stateless.SpriteRows = param.m_iSpriteRows.Value;
						if (param.m_iInitialFrame.HasValue) stateless.InitialFrame = param.m_iInitialFrame.Value;
						if (param.m_eAnimationMode.HasValue) stateless.AnimationMode = param.m_eAnimationMode.Value;
						if (param.m_eAlignMode.HasValue) stateless.AlignMode = param.m_eAlignMode.Value;
						if (param.m_bRanodmizeHorizontalFlip.HasValue) stateless.RanodmizeHorizontalFlip = param.m_bRanodmizeHorizontalFlip.Value;
						if (param.m_bRanodmizeVerticalFlip.HasValue) stateless.RanodmizeVerticalFlip = param.m_bRanodmizeVerticalFlip.Value;
						if (param.m_EmitterScale.HasValue) stateless.EmitterScale = param.m_EmitterScale.Value;
						if (param.m_fSpread.HasValue) stateless.Spread = param.m_fSpread.Value;
						if (param.m_eDistribution.HasValue) stateless.Distribution = param.m_eDistribution.Value;
						if (param.m_fBurst.HasValue) stateless.Burst = param.m_fBurst.Value;
						if (param.m_SizeRandomness.HasValue) stateless.SizeRandomness = param.m_SizeRandomness.Value;
						if (param.m_fLifeTimeRandomness.HasValue) stateless.LifeTimeRandomness = param.m_fLifeTimeRandomness.Value;
						if (param.m_Color.HasValue) stateless.Color = param.m_Color.Value;
						if (param.m_bUsePhaseTime.HasValue) stateless.UsePhaseTime = param.m_bUsePhaseTime.Value;
						if (param.m_eEmitterSpreadMode.HasValue) stateless.EmitterSpreadMode = param.m_eEmitterSpreadMode.Value;
						if (param.m_bSizeRandomnessKeepAspect.HasValue) stateless.SizeRandomnessKeepAspect = param.m_bSizeRandomnessKeepAspect.Value;
						if (param.m_iReferenceNodeId.HasValue) stateless.ReferenceNode = (Draw.Node)_effectAction.Components[param.m_iReferenceNodeId.Value];
						if (param.m_fTimeBias.HasValue) stateless.TimeBias = param.m_fTimeBias.Value;
						if (param.m_fClampMaxTime.HasValue) stateless.ClampMaxTime = param.m_fClampMaxTime.Value;
						if (param.m_bAdditiveBlend.HasValue) stateless.AdditiveBlend = param.m_bAdditiveBlend.Value;

						node = stateless;
						// As with the stateful system, a MasterSubAction with index -1 is attached
						// before the shared step runs.
						node.AddAction(new MasterSubAction(_effectAction, -1));
					}
					break;
					case NodeType.StatefullParticleSystemEmitter:
					{
						var param = (StatefullParticleSystemEmitterParameter)m_Parameter;
						var emitter = new Draw.Components.StatefullParticleEmitter(_scene, link);
						// The emitter feeds the stateful system at the ParticleSystemName slot;
						// the Value access throws InvalidOperationException when the asset omits
						// that property, and the slot must hold a StatefullParticle.
						emitter.ParticleSystem = (Draw.Components.StatefullParticle)_effectAction.Components[param.m_SystemId.Value];
						if (param.m_Active.HasValue) emitter.Active = param.m_Active.Value;
						if (param.m_OpeningAngleH.HasValue) emitter.OpeningAngleH = param.m_OpeningAngleH.Value;
						if (param.m_OpeningAngleV.HasValue) emitter.OpeningAngleV = param.m_OpeningAngleV.Value;
						if (param.m_InitVelocity.HasValue) emitter.InitVelocity = param.m_InitVelocity.Value;
						if (param.m_InitVelVariation.HasValue) emitter.InitVelVariation = param.m_InitVelVariation.Value;
						if (param.m_LifeTime.HasValue) emitter.LifeTime = param.m_LifeTime.Value;
						if (param.m_LifeTimeVariation.HasValue) emitter.LifeTimeVariation = param.m_LifeTimeVariation.Value;
						if (param.m_InvEmitRate.HasValue) emitter.InvEmitRate = param.m_InvEmitRate.Value;
						if (param.m_EmitRateVariation.HasValue) emitter.EmitRateVariation = param.m_EmitRateVariation.Value;
						if (param.m_InitMass.HasValue) emitter.InitMass = param.m_InitMass.Value;
						if (param.m_InitMassVariation.HasValue) emitter.InitMassVariation = param.m_InitMassVariation.Value;
						if (param.m_InitSize.HasValue) emitter.InitSize = param.m_InitSize.Value;
						if (param.m_InitSizeVariation.HasValue) emitter.InitSizeVariation = param.m_InitSizeVariation.Value;
						if (param.m_StartRotation.HasValue) emitter.StartRotation = param.m_StartRotation.Value;
						if (param.m_StartRotationVariation.HasValue) emitter.StartRotationVariation = param.m_StartRotationVariation.Value;
						if (param.m_EndRotation.HasValue) emitter.EndRotation = param.m_EndRotation.Value;
						if (param.m_EndRotationVariation.HasValue) emitter.EndRotationVariation = param.m_EndRotationVariation.Value;
						if (param.m_iSeed.HasValue) emitter.Seed = param.m_iSeed.Value;
						if (param.m_EmitterShape.HasValue) emitter.EmitterShape = (SyraLin.StatefullParticle.EEmitterShape)param.m_EmitterShape.Value;
						if (param.m_EmitterType.HasValue) emitter.EmitterType = (SyraLin.StatefullParticle.EEmitterType)param.m_EmitterType.Value;
						if (param.m_EmitterScale.HasValue) emitter.EmitterScale = param.m_EmitterScale.Value;
						if (param.m_EmissionUnit.HasValue) emitter.EmissionUnit = (SyraLin.StatefullParticle.EEmissionUnit)param.m_EmissionUnit.Value;
						if (param.m_EmitterShapeAngleH.HasValue) emitter.EmitterShapeAngleH = param.m_EmitterShapeAngleH.Value;
						if (param.m_EmitterShapeAngleV.HasValue) emitter.EmitterShapeAngleV = param.m_EmitterShapeAngleV.Value;
						if (param.m_EmitterEmitterIndex.HasValue) emitter.EmitterEmitterIndex = param.m_EmitterEmitterIndex.Value;
						if (param.m_EmitterEmitterQuota.HasValue) emitter.EmitterEmitterQuota = param.m_EmitterEmitterQuota.Value;
						// Emitters are not scene nodes, so node stays null: the transform is set
						// here, no sub-action is attached, and the emitter itself is returned.
						emitter.LocalCoordinates = new CoordinateSystem(transformation);
						returnValue = emitter;
					}
					break;
					case NodeType.TerrainStaticDecal:
					{
						var param = (TerrainStaticDecalParameter)m_Parameter;
						// The decal system comes from the slot named by DecalSystemRefId, which is
						// 0 when the asset omits it, and that slot must hold a DecalSystem.
						SyraLin.Terrain.DecalSystem decalMan = (SyraLin.Terrain.DecalSystem)_effectAction.Components[param.m_DecalSystemRefId];
						var decal = new SyraLin.Terrain.StaticDecal(_scene, decalMan, link, true);
						decal.Texture = param.m_Texture;
						decal.DecalOrder = param.m_DecalOrder;
						decal.DecalInstanceData = param.m_DecalInstanceData;
						if (param.m_Color.HasValue)
						{
							decal.Color = param.m_Color.Value;
						}
						if (param.m_Size.HasValue)
						{
							decal.Size = param.m_Size.Value;
						}
						if (param.m_TextureRange.HasValue)
						{
							decal.TextureRange = param.m_TextureRange.Value;
						}
						node = decal;
						break;
					}
					case NodeType.TextNode:
					{
						var param = (TextNodeParameter)m_Parameter;
						// The UI system comes from the TextSystemRefId slot, 0 when omitted; text,
						// font, sizes and colours are copied as read, and only Localize is applied
						// conditionally.
						Draw.UI.UISystem ui = (Draw.UI.UISystem)_effectAction.Components[param.m_TextSystemRefId];
						var textNode = new Draw.UI.TextNodeUnbatched(_scene, ui, link, true);
						textNode.Text = param.Text;
						textNode.Font = param.Font;
						textNode.MaxTextHeight = param.MaxTextHeight;
						textNode.MinTextHeight = param.MinTextHeight;
						textNode.OutlineWidth = param.OutlineWidth;
						textNode.Spacing = param.Spacing;
						textNode.TextColor = param.TextColor;
						textNode.OutlineColor = param.OutlineColor;
						if (param.Localize.HasValue)
						{
							textNode.Localize = param.Localize.Value;
						}
						node = textNode;
						break;
					}
				}

				// Shared finishing step for every case that built a scene node.
				if (node != null)
				{
					if (m_SubAction != -1)
					{
						node.AddAction(_effectAction.SubActions[m_SubAction]);
					}

					// The local transform goes on last, after any sub-action is attached.
					node.SetLocalCoordinates(new CoordinateSystem(transformation));
					returnValue = node;
				}

				// Null only when m_NodeType matched no case, which the constructor's own check
				// rules out for loaded values.
				return returnValue;
			}

			/// <summary>
			/// Builds the same objects as Create, case by case, for the old-version switch; the one
			/// difference in its cases is that stateless particle systems do not receive the
			/// AdditiveBlend setting.
			/// </summary>
			public object CreateLegacy(Scene _scene, SyraLin.Sound.Scene _soundScene, ResourceManager _resManager, MasterAction _effectAction)
			{
				INodeLink link = (m_LinkObjectId == -1) ? null : (INodeLink)_effectAction.Components[m_LinkObjectId];
				SyraLin.Scene.Node node = null;
				object returnValue = null;

				Matrix transformation = Matrix.Identity;
				transformation *= Matrix.FromScale(m_Scaling.X, m_Scaling.Y, m_Scaling.Z);
				transformation *= Matrix.FromEuler(m_Rotation.X, m_Rotation.Y, m_Rotation.Z);
				transformation *= Matrix.FromTranslation(m_Translation.X, m_Translation.Y, m_Translation.Z);

				switch (m_NodeType)
				{
					case NodeType.DrawBase:
					{
						node = new Node(_scene, link, true);
					}
					break;
					case NodeType.Mesh:
					{
						MeshParameter param = (MeshParameter)m_Parameter;
						node = new MeshNode(_scene, _resManager, param.m_Mesh, null, link, true);
						int sortOrder = param.m_SortOrder.HasValue ? param.m_SortOrder.Value : 0;
						(node as Draw.Node).SortOrder = param.m_SortOrderRelative ? _effectAction.BaseSortOrder + sortOrder : sortOrder;
					}
					break;
					case NodeType.AnimatedMesh:
					{
						AnimatedMeshParameter param = (AnimatedMeshParameter)m_Parameter;
						node = new AnimatedMeshNode(_scene, _resManager, param.m_Mesh, null, link, true);
						int sortOrder = param.m_SortOrder.HasValue ? param.m_SortOrder.Value : 0;
						(node as Draw.Node).SortOrder = param.m_SortOrderRelative ? _effectAction.BaseSortOrder + sortOrder : sortOrder;
					}
					break;
					case NodeType.Billboard:
					{
						BillboardParameter param = (BillboardParameter)m_Parameter;
						var billboard = new Draw.Components.Billboard(_scene, link, _effectAction.m_PhaseTimer, true);
						if (param.m_Scale.HasValue) billboard.Scale = param.m_Scale.Value;
						if (param.m_Color.HasValue) billboard.Color = param.m_Color.Value;
						if (param.m_BillboardAlignMode.HasValue) billboard.BillboardAlignMode = (Draw.Components.Billboard.AlignMode)param.m_BillboardAlignMode.Value;
						if (param.m_BillboardOffsetMode.HasValue) billboard.BillboardOffsetMode = (Draw.Components.Billboard.OffsetMode)param.m_BillboardOffsetMode.Value;
						if (param.m_AlphaTest.HasValue) billboard.AlphaTest = param.m_AlphaTest.Value;
						if (param.m_LoadBias.HasValue) billboard.LodBias = param.m_LoadBias.Value;
						if (param.m_OffsetTowardsCamera.HasValue) billboard.OffsetTowardsCamera = param.m_OffsetTowardsCamera.Value;
						if (param.m_TwoSided.HasValue) billboard.TwoSided = param.m_TwoSided.Value;
						if (param.m_Pivot.HasValue) billboard.Pivot = param.m_Pivot.Value;
						int sortOrder = param.m_SortOrder.HasValue ? param.m_SortOrder.Value : 0;
						billboard.SortOrder = param.m_SortOrderRelative ? _effectAction.BaseSortOrder + sortOrder : sortOrder;
						if (!string.IsNullOrEmpty(param.m_Texture)) billboard.SetTexture(param.m_Texture, null);
						if (!string.IsNullOrEmpty(param.m_MaskTexture)) billboard.SetMaskTexture(param.m_MaskTexture, null);
						if (param.m_ReferenceNodeId.HasValue) billboard.ReferenceNode = (Draw.Node)_effectAction.Components[param.m_ReferenceNodeId.Value];
						if (param.m_iAnimationFramesPerSecond.HasValue) billboard.AnimationFramesPerSecond = param.m_iAnimationFramesPerSecond.Value;
						if (param.m_bPlayAnimation.HasValue) billboard.PlayAnimation = param.m_bPlayAnimation.Value;
						if (param.m_bReverseAnimation.HasValue) billboard.ReverseAnimation = param.m_bReverseAnimation.Value;
						if (param.m_iInitialFrame.HasValue) billboard.InitialFrame = param.m_iInitialFrame.Value;
						if (param.m_eAnimationMode.HasValue) billboard.AnimationMode = param.m_eAnimationMode.Value;
						if (param.m_iSpriteRows.HasValue) billboard.SpriteRows = param.m_iSpriteRows.Value;
						if (param.m_iSpriteColumns.HasValue) billboard.SpriteColumns = param.m_iSpriteColumns.Value;
						if (param.m_eTimeSyncMode.HasValue) billboard.TimeSyncMode = param.m_eTimeSyncMode.Value;
						if (param.m_UVPosition.HasValue) billboard.UVPosition = param.m_UVPosition.Value;
						if (param.m_UVSize.HasValue) billboard.UVSize = param.m_UVSize.Value;
						if (param.m_UVSpeed.HasValue) billboard.UVSpeed = param.m_UVSpeed.Value;
						node = billboard;

					}
					break;
					case NodeType.StatefullParticleSystem:
					{
						var param = (StatefullParticleSystemParameter)m_Parameter;
						var stateful = new Draw.Components.StatefullParticle(_scene, true);
						if (param.m_MaxParticle.HasValue) stateful.MaxParticles = param.m_MaxParticle.Value;
						else stateful.MaxParticles = 100;
						if (!string.IsNullOrEmpty(param.m_Texture)) stateful.SetTexture(param.m_Texture, true, null);
						int sortOrder = param.m_SortOrder.HasValue ? param.m_SortOrder.Value : 0;
						stateful.SortOrder = param.m_SortOrderRelative ? _effectAction.BaseSortOrder + sortOrder : sortOrder;
						if (param.m_Gravity.HasValue) stateful.Gravity = param.m_Gravity.Value;
						if (param.m_Dampening.HasValue) stateful.Dampening = param.m_Dampening.Value;
						if (param.m_ColorSamples != null) stateful.ColorSamples = param.m_ColorSamples;
						if (param.m_EmissiveGlowSamples != null) stateful.EmissiveGlowSamples = param.m_EmissiveGlowSamples;
						if (param.m_ScaleSamples != null) stateful.ScaleSamples = param.m_ScaleSamples;
						if (param.m_iAnimationFramesPerSecond.HasValue) stateful.AnimationFramesPerSecond = param.m_iAnimationFramesPerSecond.Value;
						if (param.m_bPlayAnimation.HasValue) stateful.PlayAnimation = param.m_bPlayAnimation.Value;
						if (param.m_iInitialFrame.HasValue) stateful.InitialFrame = param.m_iInitialFrame.Value;
						if (param.m_bRandomizeInitialFrame.HasValue) stateful.RandomizeInitialFrame = param.m_bRandomizeInitialFrame.Value;
						if (param.m_eAnimationMode.HasValue) stateful.AnimationMode = param.m_eAnimationMode.Value;
						if (param.m_eAlignMode.HasValue) stateful.AlignMode = param.m_eAlignMode.Value;
						if (param.m_iSpriteRows.HasValue) stateful.SpriteRows = param.m_iSpriteRows.Value;
						if (param.m_iSpriteColumns.HasValue) stateful.SpriteColumns = param.m_iSpriteColumns.Value;
						if (param.m_bRanodmizeHorizontalFlip.HasValue) stateful.RanodmizeHorizontalFlip = param.m_bRanodmizeHorizontalFlip.Value;
						if (param.m_bRanodmizeVerticalFlip.HasValue) stateful.RanodmizeVerticalFlip = param.m_bRanodmizeVerticalFlip.Value;
						if (param.m_bSyncFpsToParticleLifetime.HasValue) stateful.SyncFpsToParticleLifetime = param.m_bSyncFpsToParticleLifetime.Value;

						node = stateful;
						node.AddAction(new MasterSubAction(_effectAction, -1));
					}
					break;
					case NodeType.Trail:
					{
						var param = (TrailParameter)m_Parameter;
						var trail = new Draw.Components.Trail(_scene, link, true);

						if (param.m_ColorGradient != TrailParameter.s_DefaultColorGradient)
						{
							if (param.m_ParamTexture == null)
							{
								param.m_ParamTexture = _scene.Device.CreateTexture2D(TrailParameter.s_TextureDescription);
								_scene.Device.DirectContext.UpdateResource(param.m_ParamTexture, 0, 256, param.m_ColorGradient);
							}
						}
						else
						{
							if (TrailParameter.s_DefaultParamTexture == null)
							{
								TrailParameter.s_DefaultParamTexture = _scene.Device.CreateTexture2D(TrailParameter.s_TextureDescription);
								_scene.Device.DirectContext.UpdateResource(TrailParameter.s_DefaultParamTexture, 0, 256, TrailParameter.s_DefaultColorGradient);
							}

							param.m_ParamTexture = TrailParameter.s_DefaultParamTexture;
						}

						if (!string.IsNullOrEmpty(param.m_Texture)) trail.SetTexture(param.m_Texture, null);
						if (!string.IsNullOrEmpty(param.m_NormalTexture)) trail.SetNormalTexture(param.m_NormalTexture, null);
						if (param.m_ParamTexture != null) trail.ParamTexture = param.m_ParamTexture;
						if (param.m_ScaleGradient != null) trail.ScaleSamples = param.m_ScaleGradient;
						int sortOrder = param.m_iSortOrder.HasValue ? param.m_iSortOrder.Value : 0;
						trail.SortOrder = param.m_bSortOrderRelative ? _effectAction.BaseSortOrder + sortOrder : sortOrder;
						if (param.m_iReferenceSourceId.HasValue) trail.ReferenceSource = (Draw.Node)_effectAction.Components[param.m_iReferenceSourceId.Value];
						if (param.m_bTwoSided.HasValue) trail.TwoSided = param.m_bTwoSided.Value;
						if (param.m_fThickness.HasValue) trail.Thickness = param.m_fThickness.Value;
						if (param.m_eAlignMode.HasValue) trail.AlignMode = param.m_eAlignMode.Value;
						if (param.m_eTextureMapping.HasValue) trail.TextureMapping = param.m_eTextureMapping.Value;
						if (param.m_eTextureClipMode.HasValue) trail.TextureClipMode = param.m_eTextureClipMode.Value;
						if (param.m_eBlendMode.HasValue) trail.BlendMode = param.m_eBlendMode.Value;
						if (param.m_Color.HasValue) trail.Color = param.m_Color.Value;
						if (param.m_TextureSplits.HasValue) trail.TextureSplits = param.m_TextureSplits.Value;
						if (param.m_fTextureOffset.HasValue) trail.TextureOffset = param.m_fTextureOffset.Value;
						if (param.m_fRangeStart.HasValue) trail.RangeStart = param.m_fRangeStart.Value;
						if (param.m_fRangeEnd.HasValue) trail.RangeEnd = param.m_fRangeEnd.Value;
						if (param.m_fFadeStart.HasValue) trail.FadeStart = param.m_fFadeStart.Value;
						if (param.m_fFadeEnd.HasValue) trail.FadeEnd = param.m_fFadeEnd.Value;
						if (param.m_iTessellation.HasValue) trail.Tessellation = param.m_iTessellation.Value;
						if (param.m_fOffsetY.HasValue) trail.OffsetY = param.m_fOffsetY.Value;
						if (param.m_bDepthWrite.HasValue) trail.DepthWrite = param.m_bDepthWrite.Value;
						if (param.m_bEnableLight.HasValue) trail.EnableLight = param.m_bEnableLight.Value;
						if (param.m_bDepthTestEnabled.HasValue) trail.DepthTestEnabled = param.m_bDepthTestEnabled.Value;
						if (param.m_fAlphaTest.HasValue) trail.AlphaTest = param.m_fAlphaTest.Value;
						if (param.m_fRotationAngle.HasValue) trail.RotationAngle = param.m_fRotationAngle.Value;
						if (param.m_fOuterRotationAngle.HasValue) trail.OuterRotationAngle = param.m_fOuterRotationAngle.Value;
						node = trail;
					}
					break;
					case NodeType.StatelessParticleSystem:
					{
						var param = (StatelessParticleSystemParameter)m_Parameter;
						var stateless = new Draw.Components.StatelessParticle(_scene, link, _effectAction.m_PhaseTimer, true);

						if (param.m_EmissiveGlowSamples != StatelessParticleSystemParameter.s_DefaultEmissiveGlowSamples ||
						    param.m_ColorSamples != StatelessParticleSystemParameter.s_DefaultColorSamples)
						{
							if (param.m_ParamTexture == null)
							{
								param.m_ParamTexture =
									_scene.Device.CreateTexture2D(StatelessParticleSystemParameter.s_TextureDescription);
								uint[] finalArray = new uint[512];
								Array.Copy(param.m_ColorSamples, 0, finalArray, 0, 256);
								Array.Copy(param.m_EmissiveGlowSamples, 0, finalArray, 256, 256);
								_scene.Device.DirectContext.UpdateResource(param.m_ParamTexture, 0, 512,
																	finalArray);

								param.m_ParamTexture.SetAutoResetHandler((c) =>
								{
									c.UpdateResource(param.m_ParamTexture, 0, 512,
																	finalArray);
								});
							}
						}
						else
						{
							if (StatelessParticleSystemParameter.s_DefaultParamTexture == null)
							{
								StatelessParticleSystemParameter.s_DefaultParamTexture =
									_scene.Device.
									CreateTexture2D(StatelessParticleSystemParameter.s_TextureDescription);
								uint[] finalArray = new uint[512];
								Array.Copy(StatelessParticleSystemParameter.s_DefaultColorSamples, 0, finalArray, 0, 256);
								Array.Copy(StatelessParticleSystemParameter.s_DefaultEmissiveGlowSamples, 0, 
									finalArray, 256, 256);
								_scene.Device.DirectContext.UpdateResource
									(StatelessParticleSystemParameter.s_DefaultParamTexture,
									 0, 512, finalArray);

								if (s_DefaultResetHandler == null)
								{
									s_DefaultResetHandler = new AfterReset(ResetDefaultParamTexture);
								}
								StatelessParticleSystemParameter.s_DefaultParamTexture.SetAutoResetHandler(s_DefaultResetHandler);
							}

							param.m_ParamTexture = StatelessParticleSystemParameter.s_DefaultParamTexture;
						}

						if (!string.IsNullOrEmpty(param.m_Texture)) stateless.Texture = param.m_Texture;
						if (param.m_ParamTexture != null) stateless.ParamTexture = param.m_ParamTexture;
						if (param.m_ScaleSamples != null) stateless.ScaleSamples = param.m_ScaleSamples;
						if (param.m_Size.HasValue) stateless.Size = param.m_Size.Value;
						if (param.m_bDepthWrite.HasValue) stateless.DepthWrite = param.m_bDepthWrite.Value;
						if (param.m_iParticleCount.HasValue) stateless.ParticleCount = param.m_iParticleCount.Value;
						if (param.m_fLifeTime.HasValue) stateless.LifeTime = param.m_fLifeTime.Value;
						if (param.m_DeltaPosition.HasValue) stateless.DeltaPosition = param.m_DeltaPosition.Value;
						if (param.m_DeltaAngle.HasValue) stateless.DeltaAngle = param.m_DeltaAngle.Value;
						if (param.m_fAlphaTest.HasValue) stateless.AlphaTest = param.m_fAlphaTest.Value;
						if (param.m_iSeed.HasValue) stateless.Seed = param.m_iSeed.Value;
						int sortOrder = param.m_iSortOrder.HasValue ? param.m_iSortOrder.Value : 0;
						stateless.SortOrder = param.m_SortOrderRelative ? _effectAction.BaseSortOrder + sortOrder : sortOrder;
						if (param.m_bTwoSided.HasValue) stateless.TwoSided = param.m_bTwoSided.Value;
						if (param.m_eShape.HasValue) stateless.Shape = param.m_eShape.Value;
						if (param.m_ePathMode.HasValue) stateless.PathMode = param.m_ePathMode.Value;
						if (param.m_fGravity.HasValue) stateless.Gravity = param.m_fGravity.Value;
						if (param.m_bStopOnZeroVelocity.HasValue) stateless.StopOnZeroVelocity = param.m_bStopOnZeroVelocity.Value;
						if (param.m_fThickness.HasValue) stateless.Thickness = param.m_fThickness.Value;
						if (param.m_iFramesPerSecond.HasValue) stateless.FramesPerSecond = param.m_iFramesPerSecond.Value;
						if (param.m_iSpriteColumns.HasValue) stateless.SpriteColumns = param.m_iSpriteColumns.Value;
						if (param.m_iSpriteRows.HasValue) stateless.SpriteRows = param.m_iSpriteRows.Value;
						if (param.m_iInitialFrame.HasValue) stateless.InitialFrame = param.m_iInitialFrame.Value;
						if (param.m_eAnimationMode.HasValue) stateless.AnimationMode = param.m_eAnimationMode.Value;
						if (param.m_eAlignMode.HasValue) stateless.AlignMode = param.m_eAlignMode.Value;
						if (param.m_bRanodmizeHorizontalFlip.HasValue) stateless.RanodmizeHorizontalFlip = param.m_bRanodmizeHorizontalFlip.Value;
						if (param.m_bRanodmizeVerticalFlip.HasValue) stateless.RanodmizeVerticalFlip = param.m_bRanodmizeVerticalFlip.Value;
						if (param.m_EmitterScale.HasValue) stateless.EmitterScale = param.m_EmitterScale.Value;
						if (param.m_fSpread.HasValue) stateless.Spread = param.m_fSpread.Value;
						if (param.m_eDistribution.HasValue) stateless.Distribution = param.m_eDistribution.Value;
						if (param.m_fBurst.HasValue) stateless.Burst = param.m_fBurst.Value;
						if (param.m_SizeRandomness.HasValue) stateless.SizeRandomness = param.m_SizeRandomness.Value;
						if (param.m_fLifeTimeRandomness.HasValue) stateless.LifeTimeRandomness = param.m_fLifeTimeRandomness.Value;
						if (param.m_Color.HasValue) stateless.Color = param.m_Color.Value;
						if (param.m_bUsePhaseTime.HasValue) stateless.UsePhaseTime = param.m_bUsePhaseTime.Value;
						if (param.m_eEmitterSpreadMode.HasValue) stateless.EmitterSpreadMode = param.m_eEmitterSpreadMode.Value;
						if (param.m_bSizeRandomnessKeepAspect.HasValue) stateless.SizeRandomnessKeepAspect = param.m_bSizeRandomnessKeepAspect.Value;
						if (param.m_iReferenceNodeId.HasValue) stateless.ReferenceNode = (Draw.Node)_effectAction.Components[param.m_iReferenceNodeId.Value];
						if (param.m_fTimeBias.HasValue) stateless.TimeBias = param.m_fTimeBias.Value;
						if (param.m_fClampMaxTime.HasValue) stateless.ClampMaxTime = param.m_fClampMaxTime.Value;

						node = stateless;
						node.AddAction(new MasterSubAction(_effectAction, -1));
					}
					break;
					case NodeType.StatefullParticleSystemEmitter:
					{
						var param = (StatefullParticleSystemEmitterParameter)m_Parameter;
						var emitter = new Draw.Components.StatefullParticleEmitter(_scene, link);
						emitter.ParticleSystem = (Draw.Components.StatefullParticle)_effectAction.Components[param.m_SystemId.Value];
						if (param.m_Active.HasValue) emitter.Active = param.m_Active.Value;
						if (param.m_OpeningAngleH.HasValue) emitter.OpeningAngleH = param.m_OpeningAngleH.Value;
						if (param.m_OpeningAngleV.HasValue) emitter.OpeningAngleV = param.m_OpeningAngleV.Value;
						if (param.m_InitVelocity.HasValue) emitter.InitVelocity = param.m_InitVelocity.Value;
						if (param.m_InitVelVariation.HasValue) emitter.InitVelVariation = param.m_InitVelVariation.Value;
						if (param.m_LifeTime.HasValue) emitter.LifeTime = param.m_LifeTime.Value;
						if (param.m_LifeTimeVariation.HasValue) emitter.LifeTimeVariation = param.m_LifeTimeVariation.Value;
						if (param.m_InvEmitRate.HasValue) emitter.InvEmitRate = param.m_InvEmitRate.Value;
						if (param.m_EmitRateVariation.HasValue) emitter.EmitRateVariation = param.m_EmitRateVariation.Value;
						if (param.m_InitMass.HasValue) emitter.InitMass = param.m_InitMass.Value;
						if (param.m_InitMassVariation.HasValue) emitter.InitMassVariation = param.m_InitMassVariation.Value;
						if (param.m_InitSize.HasValue) emitter.InitSize = param.m_InitSize.Value;
						if (param.m_InitSizeVariation.HasValue) emitter.InitSizeVariation = param.m_InitSizeVariation.Value;
						if (param.m_StartRotation.HasValue) emitter.StartRotation = param.m_StartRotation.Value;
						if (param.m_StartRotationVariation.HasValue) emitter.StartRotationVariation = param.m_StartRotationVariation.Value;
						if (param.m_EndRotation.HasValue) emitter.EndRotation = param.m_EndRotation.Value;
						if (param.m_EndRotationVariation.HasValue) emitter.EndRotationVariation = param.m_EndRotationVariation.Value;
						if (param.m_iSeed.HasValue) emitter.Seed = param.m_iSeed.Value;
						if (param.m_EmitterShape.HasValue) emitter.EmitterShape = (SyraLin.StatefullParticle.EEmitterShape)param.m_EmitterShape.Value;
						if (param.m_EmitterType.HasValue) emitter.EmitterType = (SyraLin.StatefullParticle.EEmitterType)param.m_EmitterType.Value;
						if (param.m_EmitterScale.HasValue) emitter.EmitterScale = param.m_EmitterScale.Value;
						if (param.m_EmissionUnit.HasValue) emitter.EmissionUnit = (SyraLin.StatefullParticle.EEmissionUnit)param.m_EmissionUnit.Value;
						if (param.m_EmitterShapeAngleH.HasValue) emitter.EmitterShapeAngleH = param.m_EmitterShapeAngleH.Value;
						if (param.m_EmitterShapeAngleV.HasValue) emitter.EmitterShapeAngleV = param.m_EmitterShapeAngleV.Value;
						if (param.m_EmitterEmitterIndex.HasValue) emitter.EmitterEmitterIndex = param.m_EmitterEmitterIndex.Value;
						if (param.m_EmitterEmitterQuota.HasValue) emitter.EmitterEmitterQuota = param.m_EmitterEmitterQuota.Value;
						emitter.LocalCoordinates = new CoordinateSystem(transformation);
						returnValue = emitter;
					}
					break;
					case NodeType.TerrainStaticDecal:
					{
						var param = (TerrainStaticDecalParameter)m_Parameter;
						SyraLin.Terrain.DecalSystem decalMan = (SyraLin.Terrain.DecalSystem)_effectAction.Components[param.m_DecalSystemRefId];
						var decal = new SyraLin.Terrain.StaticDecal(_scene, decalMan, link, true);
						decal.Texture = param.m_Texture;
						decal.DecalOrder = param.m_DecalOrder;
						decal.DecalInstanceData = param.m_DecalInstanceData;
						if (param.m_Color.HasValue)
						{
							decal.Color = param.m_Color.Value;
						}
						if (param.m_Size.HasValue)
						{
							decal.Size = param.m_Size.Value;
						}
						if (param.m_TextureRange.HasValue)
						{
							decal.TextureRange = param.m_TextureRange.Value;
						}
						node = decal;
						break;
					}
					case NodeType.TextNode:
					{
						var param = (TextNodeParameter)m_Parameter;
						Draw.UI.UISystem ui = (Draw.UI.UISystem)_effectAction.Components[param.m_TextSystemRefId];
						var textNode = new Draw.UI.TextNodeUnbatched(_scene, ui, link, true);
						textNode.Text = param.Text;
						textNode.Font = param.Font;
						textNode.MaxTextHeight = param.MaxTextHeight;
						textNode.MinTextHeight = param.MinTextHeight;
						textNode.OutlineWidth = param.OutlineWidth;
						textNode.Spacing = param.Spacing;
						textNode.TextColor = param.TextColor;
						textNode.OutlineColor = param.OutlineColor;
						if (param.Localize.HasValue)
						{
							textNode.Localize = param.Localize.Value;
						}
						node = textNode;
						break;
					}
				}

				if (node != null)
				{
					if (m_SubAction != -1)
					{
						node.AddAction(_effectAction.SubActions[m_SubAction]);
					}

					node.SetLocalCoordinates(new CoordinateSystem(transformation));
					returnValue = node;
				}

				return returnValue;
			}

			/// <summary>
			/// A scene node is only removed from its scene; any other object is disposed when it
			/// implements IDisposable and left alone otherwise.
			/// </summary>
			public void Destroy(object obj, MasterAction effectAction)
			{
				SyraLin.Scene.Node node = obj as SyraLin.Scene.Node;
				if (node != null)
				{
					node.RemoveFromScene();
					return;
				}

				if (obj is IDisposable)
				{
					((IDisposable)obj).Dispose();
				}
			}

			/// <summary>
			/// Loads ahead only meshes and the billboard and stateful particle textures; the other
			/// node types load nothing here.
			/// </summary>
			public void PreloadAssets(ResourceManager mgr)
			{
				switch (m_NodeType)
				{
					case NodeType.Mesh:
					{
						MeshParameter param = (MeshParameter)m_Parameter;
						mgr.LoadMesh(param.m_Mesh, null);
						break;
					}
					case NodeType.AnimatedMesh:
					{
						AnimatedMeshParameter param = (AnimatedMeshParameter)m_Parameter;
						mgr.LoadMesh(param.m_Mesh, null);
						break;
					}
					case NodeType.Billboard:
					{
						var param = (BillboardParameter)m_Parameter;
						if (!string.IsNullOrEmpty(param.m_Texture)) mgr.LoadTexture(param.m_Texture, null);
						if (!string.IsNullOrEmpty(param.m_MaskTexture)) mgr.LoadTexture(param.m_MaskTexture, null);
						break;
					}
					case NodeType.StatefullParticleSystem:
					{
						var param = (StatefullParticleSystemParameter)m_Parameter;
						if (!string.IsNullOrEmpty(param.m_Texture)) mgr.LoadTexture(param.m_Texture, null);
						break;
					}
				}
			}

			/// <summary>
			/// Only top-level objects are detached. A scene node leaves the scene; an attachment is
			/// removed from the parent of the link in m_LinkObjectId.
			/// </summary>
			public void RemoveTopLevelObject(object obj, MasterAction effectAction)
			{
				if (!IsTopLevel(effectAction))
				{
					return;
				}

				SyraLin.Scene.Node node = obj as SyraLin.Scene.Node;
				if (node != null)
				{
					node.RemoveFromScene();
					return;
				}

				// An attachment needs a link slot other than -1, since that slot's INodeLink
				// parent owns the attachment.
				INodeAttachment attachedObject = obj as INodeAttachment;
				if (attachedObject != null)
				{
					INodeLink node2 = null;
					node2 = (INodeLink)effectAction.Components[m_LinkObjectId];
					node2.Parent.RemoveAttachment(attachedObject);
				}
			}

			/// <summary>
			/// Counterpart of RemoveTopLevelObject: a scene node is reparented to the link, or to
			/// none when m_LinkObjectId is -1, and an attachment is re-added to the link's parent.
			/// </summary>
			public void AddTopLevelObject(object obj, MasterAction effectAction)
			{
				if (!IsTopLevel(effectAction))
				{
					return;
				}

				INodeLink link = null;
				if (m_LinkObjectId != -1)
				{
					link = (INodeLink)effectAction.Components[m_LinkObjectId];
				}

				SyraLin.Scene.Node node = obj as SyraLin.Scene.Node;
				if (node != null)
				{
					node.ReparentNode(link);
					return;
				}

				INodeAttachment attachedObject = obj as INodeAttachment;
				if (attachedObject != null)
				{
					link.Parent.AddAttachment(attachedObject);
				}
			}

			/// <summary>
			/// Top-level means no link at all, or a link whose NodeLinkFactory has a reference slot
			/// as parent. The link slot must be factory-built, above ReferenceObjectCount, and its
			/// factory must be a NodeLinkFactory, or the index is out of range or the cast throws.
			/// </summary>
			protected bool IsTopLevel(MasterAction effectAction)
			{
				if (m_LinkObjectId == -1)
				{
					return true;
				}

				// Translates the link slot to its factory index as CreateObjects does: slot 5 with
				// 3 references is factory 1.
				NodeLinkFactory parent = (NodeLinkFactory)effectAction.m_Effect.m_Factories[m_LinkObjectId - effectAction.m_Effect.m_ReferenceObjectCount - 1];
				return parent.IsTopLevel(effectAction);
			}

			/// <summary>
			/// Rebuilds the 512-entry default upload from the static colour and glow defaults at
			/// call time, so those arrays and the default texture must be set when it runs.
			/// </summary>
			private static void ResetDefaultParamTexture(IDeviceContext context)
			{
				uint[] finalArray = new uint[512];
				Array.Copy(StatelessParticleSystemParameter.s_DefaultColorSamples, 0, finalArray, 0, 256);
				Array.Copy(StatelessParticleSystemParameter.s_DefaultEmissiveGlowSamples, 0, finalArray, 256, 256);
				context.UpdateResource(StatelessParticleSystemParameter.s_DefaultParamTexture, 0, 512, finalArray);
			}

			/// <summary>
			/// Clears the cached handler; the next creation of the default texture makes a new one.
			/// </summary>
			public static void auto_ResetHandlerCaller()
			{
				s_DefaultResetHandler = null;
			}

			/// <summary>
			/// Billboard settings read as a list of CRC32 property tags, each followed by its
			/// value; nullable fields left unset keep the billboard's own defaults.
			/// </summary>
			internal class BillboardParameter
			{
				public string m_Texture;
				public string m_MaskTexture;
				public int? m_BillboardAlignMode;
				public int? m_BillboardOffsetMode;
				public float? m_OffsetTowardsCamera;
				public float? m_AlphaTest;
				public bool? m_TwoSided;
				public float? m_LoadBias;
				public int? m_SortOrder;
				public Vector3? m_Pivot;
				public Vector3? m_Rotate;
				public Vector2? m_Scale;
				public Vector4? m_Color;
				public int? m_ReferenceNodeId;
				public int? m_iAnimationFramesPerSecond;
				public bool? m_bPlayAnimation;
				public bool? m_bReverseAnimation;
				public int? m_iInitialFrame;
				public Draw.Components.Billboard.EAnimationMode? m_eAnimationMode;
				public int? m_iSpriteRows;
				public int? m_iSpriteColumns;
				public Draw.Components.Billboard.ETimeSyncMode? m_eTimeSyncMode;
				public Vector2? m_UVSpeed;
				public Vector2? m_UVSize;
				public Vector2? m_UVPosition;
				/// <summary>
				/// Sort order is relative to the action's base unless the asset sets this flag to
				/// false.
				/// </summary>
				public bool m_SortOrderRelative = true;

				/// <summary>
				/// Stream: an Int32 count, then that many tag-value pairs. The value's size depends
				/// on its tag, so an unknown tag cannot be skipped and throws instead.
				/// </summary>
				public BillboardParameter(BinaryReader reader, string basePath)
				{
					int length = reader.ReadInt32();
					for (int index = 0; index < length; ++index)
					{
						uint propertyTag = reader.ReadUInt32();
						if (propertyTag == Crc32.FromString("BillboardAlignMode"))
						{
							m_BillboardAlignMode = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("BillboardOffsetMode"))
						{
							m_BillboardOffsetMode = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("OffsetTowardsCamera"))
						{
							m_OffsetTowardsCamera = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("AlphaTest"))
						{
							m_AlphaTest = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("TwoSided"))
						{
							m_TwoSided = reader.ReadBoolean();
						}
						else if (propertyTag == Crc32.FromString("LodBias"))
						{
							m_LoadBias = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("Texture"))
						{
							m_Texture = reader.ReadString();
						}
						else if (propertyTag == Crc32.FromString("MaskTexture"))
						{
							m_MaskTexture = reader.ReadString();
						}
						else if (propertyTag == Crc32.FromString("SortOrder"))
						{
							m_SortOrder = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("SortOrderRelative"))
						{
							m_SortOrderRelative = reader.ReadBoolean();
						}
						else if (propertyTag == Crc32.FromString("Pivot"))
						{
							// Vectors are stored as consecutive floats in component order.
							m_Pivot = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
						}
						else if (propertyTag == Crc32.FromString("Rotate"))
						{
							m_Rotate = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
						}
						else if (propertyTag == Crc32.FromString("Scale"))
						{
							m_Scale = new Vector2(reader.ReadSingle(), reader.ReadSingle());
						}
						else if (propertyTag == Crc32.FromString("Color"))
						{
							m_Color = new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
						}
						else if (propertyTag == Crc32.FromString("ReferenceNode"))
						{
							m_ReferenceNodeId = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("AnimationFramesPerSecond"))
						{
							m_iAnimationFramesPerSecond = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("PlayAnimation"))
						{
							m_bPlayAnimation = reader.ReadBoolean();
						}
						else if (propertyTag == Crc32.FromString("ReverseAnimation"))
						{
							m_bReverseAnimation = reader.ReadBoolean();
						}
						else if (propertyTag == Crc32.FromString("InitialFrame"))
						{
							m_iInitialFrame = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("AnimationMode"))
						{
							m_eAnimationMode = (Draw.Components.Billboard.EAnimationMode)reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("SpriteRows"))
						{
							m_iSpriteRows = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("SpriteColumns"))
						{
							m_iSpriteColumns = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("TimeSyncMode"))
						{
							m_eTimeSyncMode = (Draw.Components.Billboard.ETimeSyncMode)reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("UVSpeed"))
						{
							m_UVSpeed = new Vector2(reader.ReadSingle(), reader.ReadSingle());
						}
						else if (propertyTag == Crc32.FromString("UVSize"))
						{
							m_UVSize = new Vector2(reader.ReadSingle(), reader.ReadSingle());
						}
						else if (propertyTag == Crc32.FromString("UVPosition"))
						{
							m_UVPosition = new Vector2(reader.ReadSingle(), reader.ReadSingle());
						}
						else
						{
							// Reports the unmatched tag value in the message.
							throw new ArgumentException("Unsupported property! crc=" + propertyTag);
						}
					}

					// The base path is prefixed once after the whole list is read; empty or absent
					// names stay as they are.
					if (!string.IsNullOrEmpty(m_Texture)) m_Texture = basePath + m_Texture;
					if (!string.IsNullOrEmpty(m_MaskTexture)) m_MaskTexture = basePath + m_MaskTexture;
				}
			}

			/// <summary>
			/// Mesh settings; also the base class for animated meshes.
			/// </summary>
			internal class MeshParameter
			{
				public int? m_SortOrder;
				public string m_Mesh;
				public bool m_SortOrderRelative = true;

				/// <summary>
				/// Reads one count-prefixed tag list; the mesh path gets the base prefix only when
				/// non-empty, otherwise m_Mesh stays null.
				/// </summary>
				public MeshParameter(BinaryReader reader, string _sBasePath, bool finalConstructor = true)
				{
					int length = reader.ReadInt32();
					for (int index = 0; index < length; ++index)
					{
						uint propertyTag = reader.ReadUInt32();
						if (propertyTag == Crc32.FromString("SortOrder"))
						{
							m_SortOrder = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("SortOrderRelative"))
						{
							m_SortOrderRelative = reader.ReadBoolean();
						}
						else if (propertyTag == Crc32.FromString("Mesh"))
						{
							string mesh = reader.ReadString();
							if (!string.IsNullOrEmpty(mesh)) m_Mesh = _sBasePath + mesh;
						}
						else
						{
							throw new ArgumentException("Unsupported property!");
						}
					}
				}
			}

			internal class AnimatedMeshParameter : MeshParameter
			{
				public string m_Skeleton;

				/// <summary>
				/// The base constructor consumes a first count-prefixed list, then this one reads a
				/// second; an animated mesh therefore stores two lists back to back, and only the
				/// second accepts Skeletonanimation.
				/// </summary>
				public AnimatedMeshParameter(BinaryReader reader, string _sBasePath)
					: base(reader, _sBasePath, false)
				{
					int length = reader.ReadInt32();
					for (int index = 0; index < length; ++index)
					{
						uint propertyTag = reader.ReadUInt32();
						if (propertyTag == Crc32.FromString("SortOrder"))
						{
							m_SortOrder = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("SortOrderRelative"))
						{
							m_SortOrderRelative = reader.ReadBoolean();
						}
						else if (propertyTag == Crc32.FromString("Mesh"))
						{
							string mesh = reader.ReadString();
							if (!string.IsNullOrEmpty(mesh)) m_Mesh = _sBasePath + mesh;
						}
						else if (propertyTag == Crc32.FromString("Skeletonanimation"))
						{
							string skeleton = reader.ReadString();
							if (!string.IsNullOrEmpty(skeleton)) m_Skeleton = _sBasePath + skeleton;
						}
						else
						{
							throw new ArgumentException("Unsupported property!");
						}
					}
				}
			}

			/// <summary>
			/// Stateful particle settings in the same tag-value format as the billboard list.
			/// </summary>
			internal class StatefullParticleSystemParameter
			{
				public float? m_Dampening;
				public float? m_Gravity;
				public int? m_SortOrder;
				public uint? m_MaxParticle;
				public string m_Texture;
				public Draw.Components.StatefullParticle.ParticleAlignMode? m_eAlignMode;
				public float[] m_ScaleSamples;
				public uint[] m_ColorSamples;
				public uint[] m_EmissiveGlowSamples;
				public bool m_SortOrderRelative = true;
				public int? m_iAnimationFramesPerSecond;
				public bool? m_bPlayAnimation;
				public int? m_iInitialFrame;
				public bool? m_bRandomizeInitialFrame;
				public Draw.Components.StatefullParticle.EAnimationMode? m_eAnimationMode;
				public int? m_iSpriteRows;
				public int? m_iSpriteColumns;
				public bool? m_bRanodmizeHorizontalFlip;
				public bool? m_bRanodmizeVerticalFlip;
				public bool? m_bSyncFpsToParticleLifetime;

				public StatefullParticleSystemParameter(BinaryReader reader, string _sBasePath)
				{
					int length = reader.ReadInt32();
					for (int index = 0; index < length; ++index)
					{
						uint propertyTag = reader.ReadUInt32();
						if (propertyTag == Crc32.FromString("SortOrder"))
						{
							m_SortOrder = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("SortOrderRelative"))
						{
							m_SortOrderRelative = reader.ReadBoolean();
						}
						else if (propertyTag == Crc32.FromString("ParticleCount"))
						{
							// The ParticleCount tag fills m_MaxParticle, which Create turns into
							// MaxParticles, or 100 when absent.
							m_MaxParticle = reader.ReadUInt32();
						}
						else if (propertyTag == Crc32.FromString("Gravity"))
						{
							m_Gravity = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("Dampening"))
						{
							m_Dampening = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("Texture"))
						{
							m_Texture = reader.ReadString();
							if (!string.IsNullOrEmpty(m_Texture)) m_Texture = _sBasePath + m_Texture;
						}
						else if (propertyTag == Crc32.FromString("AlignMode"))
						{
							m_eAlignMode = (Draw.Components.StatefullParticle.ParticleAlignMode)reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("ColorSamples"))
						{
							// Sample arrays are stored as an Int32 length followed by that many
							// values; a length of 0 gives an empty, non-null array that Create
							// still assigns.
							int size = reader.ReadInt32();
							m_ColorSamples = new uint[size];
							for (int ih = 0; ih < size; ih++)
							{
								m_ColorSamples[ih] = reader.ReadUInt32();
							}
						}
						else if (propertyTag == Crc32.FromString("EmissiveGlowSamples"))
						{
							int size = reader.ReadInt32();
							m_EmissiveGlowSamples = new uint[size];
							for (int ih = 0; ih < size; ih++)
							{
								m_EmissiveGlowSamples[ih] = reader.ReadUInt32();
							}
						}
						else if (propertyTag == Crc32.FromString("ScaleSamples"))
						{
							int size = reader.ReadInt32();
							m_ScaleSamples = new float[size];
							for (int ih = 0; ih < size; ih++)
							{
								m_ScaleSamples[ih] = reader.ReadSingle();
							}
						}
						else if (propertyTag == Crc32.FromString("AnimationFramesPerSecond"))
						{
							m_iAnimationFramesPerSecond = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("PlayAnimation"))
						{
							m_bPlayAnimation = reader.ReadBoolean();
						}
						else if (propertyTag == Crc32.FromString("InitialFrame"))
						{
							m_iInitialFrame = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("RandomizeInitialFrame"))
						{
							m_bRandomizeInitialFrame = reader.ReadBoolean();
						}
						else if (propertyTag == Crc32.FromString("AnimationMode"))
						{
							m_eAnimationMode = (Draw.Components.StatefullParticle.EAnimationMode)reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("SpriteRows"))
						{
							m_iSpriteRows = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("SpriteColumns"))
						{
							m_iSpriteColumns = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("RanodmizeHorizontalFlip"))
						{
							m_bRanodmizeHorizontalFlip = reader.ReadBoolean();
						}
						else if (propertyTag == Crc32.FromString("RanodmizeVerticalFlip"))
						{
							m_bRanodmizeVerticalFlip = reader.ReadBoolean();
						}
						else if (propertyTag == Crc32.FromString("SyncFpsToParticleLifetime"))
						{
							m_bSyncFpsToParticleLifetime = reader.ReadBoolean();
						}
						else
						{
							throw new ArgumentException("Unsupported property!");
						}
					}
				}
			}

			internal partial class StatelessParticleSystemParameter
			{
				/// <summary>
				/// Marked with MergerCustomReset; drops the shared default texture and default
				/// sample arrays. Until VersionChangeRestart or VersionChangeInit rebuilds them,
				/// parameters read in between start with null samples.
				/// </summary>
				[SyraLin.Base.MergerCustomReset]
				internal static void VersionChangeReset()
				{
					auto_ResetParamTexterCaller24();
				}

				/// <summary>
				/// Rebuilds the default samples and texture description without touching the reset
				/// counter.
				/// </summary>
				internal static void VersionChangeRestart()
				{
					auto_ResetStaticFields24();
				}

				/// <summary>
				/// Increments the reset counter, then rebuilds the same static defaults as
				/// VersionChangeRestart.
				/// </summary>
				internal static void VersionChangeInit()
				{
					auto_ResetCounterMethod();
					auto_ResetStaticFields24();
				}

				public string m_Texture;
				/// <summary>
				/// Set by Create on the first build: a private texture for own samples or the
				/// shared default; later builds from the same factory reuse it.
				/// </summary>
				public ITexture2D m_ParamTexture;
				public float[] m_ScaleSamples;
				public uint[] m_ColorSamples;
				public uint[] m_EmissiveGlowSamples;
				public Vector2? m_Size;
				public bool? m_bDepthWrite;
				public int? m_iParticleCount;
				public float? m_fLifeTime;
				public Vector4? m_DeltaPosition;
				public Vector4? m_DeltaAngle;
				public float? m_fAlphaTest;
				public int? m_iSortOrder;
				/// <summary>
				/// Defaults to false here, while the other parameter classes default their relative
				/// flag to true.
				/// </summary>
				public bool m_SortOrderRelative;
				public int? m_iSeed;
				public bool? m_bTwoSided;
				public Draw.Components.StatelessParticle.EShape? m_eShape;
				public Draw.Components.StatelessParticle.EPathMode? m_ePathMode;
				public float? m_fGravity;
				public bool? m_bStopOnZeroVelocity;
				public float? m_fThickness;
				public int? m_iFramesPerSecond;
				public int? m_iSpriteColumns;
				public int? m_iSpriteRows;
				public int? m_iInitialFrame;
				public Draw.Components.StatelessParticle.EAnimationMode? m_eAnimationMode;
				public Draw.Components.StatelessParticle.EAlignMode? m_eAlignMode;
				public bool? m_bRanodmizeHorizontalFlip;
				public bool? m_bRanodmizeVerticalFlip;
				public Vector3? m_EmitterScale;
				public float? m_fSpread;
				public Draw.Components.StatelessParticle.EDistribution? m_eDistribution;
				public float? m_fBurst;
				public float? m_fLifeTimeRandomness;
				public Vector2? m_SizeRandomness;
				public Vector4? m_Color;
				public bool? m_bUsePhaseTime;
				public Draw.Components.StatelessParticle.EEmitterSpreadMode? m_eEmitterSpreadMode;
				public bool? m_bSizeRandomnessKeepAspect;
				public int? m_iReferenceNodeId;
				public float? m_fTimeBias;
				public float? m_fClampMaxTime;
				public bool? m_bAdditiveBlend;

				/// <summary>
				/// Reads the settings the asset stores, each as the CRC32 of the StatelessParticle
				/// property name followed by its value, like TrailParameter. Colour and glow
				/// samples start as the shared defaults, so Create can tell own samples by
				/// reference.
				/// </summary>
				public StatelessParticleSystemParameter(BinaryReader reader, string _sBasePath)
				{
					m_ColorSamples = s_DefaultColorSamples;
					m_EmissiveGlowSamples = s_DefaultEmissiveGlowSamples;
					int length = reader.ReadInt32();
					for (int index = 0; index < length; ++index)
					{
						uint propertyTag = reader.ReadUInt32();
						if (propertyTag == Crc32.FromString("Texture"))
						{
							string texture = reader.ReadString();
							if (!string.IsNullOrEmpty(texture)) m_Texture = _sBasePath + texture;
						}
						else if (propertyTag == Crc32.FromString("ColorSamples")) m_ColorSamples = ReadUInt32Array(reader);
						else if (propertyTag == Crc32.FromString("EmissiveGlowSamples")) m_EmissiveGlowSamples = ReadUInt32Array(reader);
						else if (propertyTag == Crc32.FromString("ScaleSamples"))
						{
							// Scale samples are kept as read, with no length limit, and handed to
							// the component when present.
							m_ScaleSamples = new float[reader.ReadInt32()];
							for (int i = 0; i < m_ScaleSamples.Length; i++) m_ScaleSamples[i] = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("Size")) m_Size = new Vector2(reader.ReadSingle(), reader.ReadSingle());
						else if (propertyTag == Crc32.FromString("DepthWrite")) m_bDepthWrite = reader.ReadBoolean();
						else if (propertyTag == Crc32.FromString("ParticleCount")) m_iParticleCount = reader.ReadInt32();
						else if (propertyTag == Crc32.FromString("LifeTime")) m_fLifeTime = reader.ReadSingle();
						else if (propertyTag == Crc32.FromString("DeltaPosition")) m_DeltaPosition = new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
						else if (propertyTag == Crc32.FromString("DeltaAngle")) m_DeltaAngle = new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
						else if (propertyTag == Crc32.FromString("AlphaTest")) m_fAlphaTest = reader.ReadSingle();
						else if (propertyTag == Crc32.FromString("SortOrder")) m_iSortOrder = reader.ReadInt32();
						else if (propertyTag == Crc32.FromString("SortOrderRelative")) m_SortOrderRelative = reader.ReadBoolean();
						else if (propertyTag == Crc32.FromString("Seed")) m_iSeed = reader.ReadInt32();
						else if (propertyTag == Crc32.FromString("TwoSided")) m_bTwoSided = reader.ReadBoolean();
						else if (propertyTag == Crc32.FromString("Shape")) m_eShape = (Draw.Components.StatelessParticle.EShape)reader.ReadInt32();
						else if (propertyTag == Crc32.FromString("PathMode")) m_ePathMode = (Draw.Components.StatelessParticle.EPathMode)reader.ReadInt32();
						else if (propertyTag == Crc32.FromString("Gravity")) m_fGravity = reader.ReadSingle();
						else if (propertyTag == Crc32.FromString("StopOnZeroVelocity")) m_bStopOnZeroVelocity = reader.ReadBoolean();
						else if (propertyTag == Crc32.FromString("Thickness")) m_fThickness = reader.ReadSingle();
						else if (propertyTag == Crc32.FromString("FramesPerSecond")) m_iFramesPerSecond = reader.ReadInt32();
						else if (propertyTag == Crc32.FromString("SpriteColumns")) m_iSpriteColumns = reader.ReadInt32();
						else if (propertyTag == Crc32.FromString("SpriteRows")) m_iSpriteRows = reader.ReadInt32();
						else if (propertyTag == Crc32.FromString("InitialFrame")) m_iInitialFrame = reader.ReadInt32();
						else if (propertyTag == Crc32.FromString("AnimationMode")) m_eAnimationMode = (Draw.Components.StatelessParticle.EAnimationMode)reader.ReadInt32();
						else if (propertyTag == Crc32.FromString("AlignMode")) m_eAlignMode = (Draw.Components.StatelessParticle.EAlignMode)reader.ReadInt32();
						else if (propertyTag == Crc32.FromString("RanodmizeHorizontalFlip")) m_bRanodmizeHorizontalFlip = reader.ReadBoolean();
						else if (propertyTag == Crc32.FromString("RanodmizeVerticalFlip")) m_bRanodmizeVerticalFlip = reader.ReadBoolean();
						else if (propertyTag == Crc32.FromString("EmitterScale")) m_EmitterScale = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
						else if (propertyTag == Crc32.FromString("Spread")) m_fSpread = reader.ReadSingle();
						else if (propertyTag == Crc32.FromString("Distribution")) m_eDistribution = (Draw.Components.StatelessParticle.EDistribution)reader.ReadInt32();
						else if (propertyTag == Crc32.FromString("Burst")) m_fBurst = reader.ReadSingle();
						else if (propertyTag == Crc32.FromString("LifeTimeRandomness")) m_fLifeTimeRandomness = reader.ReadSingle();
						else if (propertyTag == Crc32.FromString("SizeRandomness")) m_SizeRandomness = new Vector2(reader.ReadSingle(), reader.ReadSingle());
						else if (propertyTag == Crc32.FromString("Color")) m_Color = new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
						else if (propertyTag == Crc32.FromString("UsePhaseTime")) m_bUsePhaseTime = reader.ReadBoolean();
						else if (propertyTag == Crc32.FromString("EmitterSpreadMode")) m_eEmitterSpreadMode = (Draw.Components.StatelessParticle.EEmitterSpreadMode)reader.ReadInt32();
						else if (propertyTag == Crc32.FromString("SizeRandomnessKeepAspect")) m_bSizeRandomnessKeepAspect = reader.ReadBoolean();
						else if (propertyTag == Crc32.FromString("ReferenceNode")) m_iReferenceNodeId = reader.ReadInt32();
						else if (propertyTag == Crc32.FromString("TimeBias")) m_fTimeBias = reader.ReadSingle();
						else if (propertyTag == Crc32.FromString("ClampMaxTime")) m_fClampMaxTime = reader.ReadSingle();
						else if (propertyTag == Crc32.FromString("AdditiveBlend")) m_bAdditiveBlend = reader.ReadBoolean();
						else
						{
							throw new ArgumentException("Unsupported property!");
						}
					}
				}

				/// <summary>
				/// Reads an Int32 length and that many UInt32 values; a negative length throws
				/// OverflowException.
				/// </summary>
				private static uint[] ReadUInt32Array(BinaryReader reader)
				{
					uint[] samples = new uint[reader.ReadInt32()];
					for (int i = 0; i < samples.Length; i++) samples[i] = reader.ReadUInt32();
					return samples;
				}

				/// <summary>
				/// Shared defaults of 256 entries each; parameter objects start out referencing
				/// these arrays, and Create compares against them by reference.
				/// </summary>
				public static uint[] s_DefaultColorSamples;
				public static uint[] s_DefaultEmissiveGlowSamples;

				/// <summary>
				/// Description used for both private and default sample textures: 256 wide, 2 high.
				/// </summary>
				public static Texture2DDescription s_TextureDescription;
				public static ITexture2D s_DefaultParamTexture;

				/// <summary>
				/// Default colour samples have every bit set, glow samples are all zero; the
				/// texture is a single-mip, shader-readable R8G8B8A8 UNorm resource.
				/// </summary>
				static StatelessParticleSystemParameter()
				{
					s_DefaultColorSamples = new uint[256];
					s_DefaultEmissiveGlowSamples = new uint[256];

					for (int i = 0; i < 256; i++)
					{
						s_DefaultColorSamples[i] = 0xFFFFFFFF;
						s_DefaultEmissiveGlowSamples[i] = 0;
					}

					s_TextureDescription = new Texture2DDescription();
					s_TextureDescription.ArraySize = 1;
					s_TextureDescription.BindFlags = Bind.ShaderResource;
					s_TextureDescription.CPUAccessFlags = CPUAccess.None;
					s_TextureDescription.Format = Format.R8G8B8A8_UNorm;
					s_TextureDescription.Height = 2;
					s_TextureDescription.MipLevels = 1;
					// AutoReset is requested here, and Create registers an upload handler on every
					// texture made from this description.
					s_TextureDescription.MiscFlags = ResourceMisc.AutoReset;
					s_TextureDescription.Usage = Usage.Default;
					s_TextureDescription.Width = 256;
				}

				/// <summary>
				/// Clears the shared texture and default arrays; the static fields must be rebuilt
				/// before new parameters are read or the default texture is made again.
				/// </summary>
				public static void auto_ResetParamTexterCaller24()
				{
					s_DefaultParamTexture = null;
					s_DefaultEmissiveGlowSamples = null;
					s_DefaultColorSamples = null;
				}

				/// <summary>
				/// Same values as the static constructor, so a restart returns the defaults to
				/// their initial state.
				/// </summary>
				public static void auto_ResetStaticFields24()
				{
					s_DefaultColorSamples = new uint[256];
					s_DefaultEmissiveGlowSamples = new uint[256];

					for (int i = 0; i < 256; i++)
					{
						s_DefaultColorSamples[i] = 0xFFFFFFFF;
						s_DefaultEmissiveGlowSamples[i] = 0;
					}
					
					s_TextureDescription = new Texture2DDescription();
					s_TextureDescription.ArraySize = 1;
					s_TextureDescription.BindFlags = Bind.ShaderResource;
					s_TextureDescription.CPUAccessFlags = CPUAccess.None;
					s_TextureDescription.Format = Format.R8G8B8A8_UNorm;
					s_TextureDescription.Height = 2;
					s_TextureDescription.MipLevels = 1;
					s_TextureDescription.MiscFlags = ResourceMisc.AutoReset;
					s_TextureDescription.Usage = Usage.Default;
					s_TextureDescription.Width = 256;
				}

				[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
				public static void auto_ResetCounterMethod()
				{
					++VersionManager.ResetCounter;
				}
			}

			/// <summary>
			/// Trail settings; ColorSamples here fills m_ColorGradient and ScaleSamples fills
			/// m_ScaleGradient.
			/// </summary>
			internal class TrailParameter
			{
				[SyraLin.Base.MergerCustomReset]
				internal static void VersionChangeReset()
				{
					// Drops the shared default trail texture and gradient; no reset handler is
					// involved for trails.
					auto_ResetParamTexterCaller25();
				}

				internal static void VersionChangeRestart()
				{
					auto_ResetStaticFields25();
				}

				/// <summary>
				/// Increments the reset counter before rebuilding the trail defaults.
				/// </summary>
				internal static void VersionChangeInit()
				{
					auto_ResetCounterMethod();
					auto_ResetStaticFields25();
				}

				public string m_Texture;
				public string m_NormalTexture;
				/// <summary>
				/// Cached per parameter object by Create and shared by every trail built from this
				/// factory.
				/// </summary>
				public ITexture2D m_ParamTexture;
				public float[] m_ScaleGradient;
				public uint[] m_ColorGradient;
				public int? m_iSortOrder;
				public int? m_iReferenceSourceId;
				public bool? m_bTwoSided;
				public float? m_fThickness;
				public Draw.TrailDrawable.EAlignMode? m_eAlignMode;
				public Draw.TrailDrawable.ETextureMapping? m_eTextureMapping;
				public Draw.TrailDrawable.ETextureClipMode? m_eTextureClipMode;
				public Draw.TrailDrawable.EBlendMode? m_eBlendMode;
				public SyraLin.Math.Vector4? m_Color;
				public Vector4? m_TextureSplits;
				public float? m_fTextureOffset;
				public float? m_fOffsetY;
				public float? m_fRangeStart;
				public float? m_fRangeEnd;
				public float? m_fFadeStart;
				public float? m_fFadeEnd;
				public int? m_iTessellation;
				public bool? m_bEnableLight;
				public bool? m_bDepthWrite;
				public bool? m_bDepthTestEnabled;
				public float? m_fAlphaTest;
				public float? m_fRotationAngle;
				public float? m_fOuterRotationAngle;
				public bool m_bSortOrderRelative = true;

				/// <summary>
				/// 256 entries with every bit set; parameters point here until the asset supplies
				/// ColorSamples.
				/// </summary>
				public static uint[] s_DefaultColorGradient;
				public static Texture2DDescription s_TextureDescription;
				public static ITexture2D s_DefaultParamTexture;

				static TrailParameter()
				{
					s_DefaultColorGradient = new uint[256];
					for (int i = 0; i < 256; i++)
					{
						s_DefaultColorGradient[i] = 0xFFFFFFFF;
					}

					s_TextureDescription = new Texture2DDescription();
					s_TextureDescription.ArraySize = 1;
					s_TextureDescription.BindFlags = Bind.ShaderResource;
					s_TextureDescription.CPUAccessFlags = CPUAccess.None;
					s_TextureDescription.Format = Format.R8G8B8A8_UNorm;
					// Trail textures are 256 wide and one row high, holding only the colour
					// gradient.
					s_TextureDescription.Height = 1;
					s_TextureDescription.MipLevels = 1;
					// No AutoReset flag here, and Create registers no reset handler on trail
					// textures.
					s_TextureDescription.MiscFlags = ResourceMisc.None;
					s_TextureDescription.Usage = Usage.Default;
					s_TextureDescription.Width = 256;
				}

				public TrailParameter(BinaryReader reader, string _sBasePath)
				{
					// Starting from the shared default lets Create tell an asset gradient apart by
					// reference.
					m_ColorGradient = s_DefaultColorGradient;
					int length = reader.ReadInt32();
					for (int index = 0; index < length; ++index)
					{
						uint propertyTag = reader.ReadUInt32();
						if (propertyTag == Crc32.FromString("Texture"))
						{
							string texture = reader.ReadString();
							if (!string.IsNullOrEmpty(texture)) m_Texture = _sBasePath + texture;
						}
						else if (propertyTag == Crc32.FromString("NormalTexture"))
						{
							string normalTexture = reader.ReadString();
							if (!string.IsNullOrEmpty(normalTexture)) m_NormalTexture = _sBasePath + normalTexture;
						}
						else if (propertyTag == Crc32.FromString("ColorSamples"))
						{
							// A stored gradient replaces the default reference even if its values
							// equal the default, which gives the trail its own texture.
							int size = reader.ReadInt32();
							m_ColorGradient = new uint[size];
							for (int ih = 0; ih < size; ih++)
							{
								m_ColorGradient[ih] = reader.ReadUInt32();
							}
						}
						else if (propertyTag == Crc32.FromString("ScaleSamples"))
						{
							int size = reader.ReadInt32();
							m_ScaleGradient = new float[size];
							for (int ih = 0; ih < size; ih++)
							{
								m_ScaleGradient[ih] = reader.ReadSingle();
							}
						}
						else if (propertyTag == Crc32.FromString("SortOrder"))
						{
							m_iSortOrder = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("SortOrderRelative"))
						{
							m_bSortOrderRelative = reader.ReadBoolean();
						}
						else if (propertyTag == Crc32.FromString("ReferenceSource"))
						{
							m_iReferenceSourceId = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("TwoSided"))
						{
							m_bTwoSided = reader.ReadBoolean();
						}
						else if (propertyTag == Crc32.FromString("Thickness"))
						{
							m_fThickness = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("AlignMode"))
						{
							m_eAlignMode = (Draw.TrailDrawable.EAlignMode)reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("TextureMapping"))
						{
							m_eTextureMapping = (Draw.TrailDrawable.ETextureMapping)reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("TextureClipMode"))
						{
							m_eTextureClipMode = (Draw.TrailDrawable.ETextureClipMode)reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("BlendMode"))
						{
							m_eBlendMode = (Draw.TrailDrawable.EBlendMode)reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("Color"))
						{
							m_Color = new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
						}
						else if (propertyTag == Crc32.FromString("TextureSplits"))
						{
							m_TextureSplits = new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
						}
						else if (propertyTag == Crc32.FromString("TextureOffset"))
						{
							m_fTextureOffset = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("OffsetY"))
						{
							m_fOffsetY = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("RangeStart"))
						{
							m_fRangeStart = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("RangeEnd"))
						{
							m_fRangeEnd = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("FadeStart"))
						{
							m_fFadeStart = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("FadeEnd"))
						{
							m_fFadeEnd = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("Tessellation"))
						{
							m_iTessellation = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("EnableLight"))
						{
							m_bEnableLight = reader.ReadBoolean();
						}
						else if (propertyTag == Crc32.FromString("DepthWrite"))
						{
							m_bDepthWrite = reader.ReadBoolean();
						}
						else if (propertyTag == Crc32.FromString("DepthTestEnabled"))
						{
							m_bDepthTestEnabled = reader.ReadBoolean();
						}
						else if (propertyTag == Crc32.FromString("AlphaTest"))
						{
							m_fAlphaTest = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("RotationAngle"))
						{
							m_fRotationAngle = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("OuterRotationAngle"))
						{
							m_fOuterRotationAngle = reader.ReadSingle();
						}
						else
						{
							throw new ArgumentException("Unsupported property!");
						}
					}
				}

				/// <summary>
				/// Clears the shared default texture and gradient; auto_ResetStaticFields25 must
				/// run before new trails are read, since parameters copy this reference in their
				/// constructor.
				/// </summary>
				public static void auto_ResetParamTexterCaller25()
				{
					s_DefaultParamTexture = null;
					s_DefaultColorGradient = null;
				}

				/// <summary>
				/// Restores the same defaults and description as the static constructor.
				/// </summary>
				public static void auto_ResetStaticFields25()
				{
					s_DefaultColorGradient = new uint[256];
					for (int i = 0; i < 256; i++)
					{
						s_DefaultColorGradient[i] = 0xFFFFFFFF;
					}

					s_TextureDescription = new Texture2DDescription();
					s_TextureDescription.ArraySize = 1;
					s_TextureDescription.BindFlags = Bind.ShaderResource;
					s_TextureDescription.CPUAccessFlags = CPUAccess.None;
					s_TextureDescription.Format = Format.R8G8B8A8_UNorm;
					s_TextureDescription.Height = 1;
					s_TextureDescription.MipLevels = 1;
					s_TextureDescription.MiscFlags = ResourceMisc.None;
					s_TextureDescription.Usage = Usage.Default;
					s_TextureDescription.Width = 256;
				}

				[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
				public static void auto_ResetCounterMethod()
				{
					++VersionManager.ResetCounter;
				}
			}

			/// <summary>
			/// Emitter settings; ParticleSystemName carries the slot of the stateful system to
			/// feed, and Create requires it.
			/// </summary>
			internal class StatefullParticleSystemEmitterParameter
			{
				public int? m_SystemId;
				public bool? m_Active;
				public float? m_OpeningAngleH;
				public float? m_OpeningAngleV;
				public float? m_InitVelocity;
				public float? m_InitVelVariation;
				public float? m_LifeTime;
				public float? m_LifeTimeVariation;
				public float? m_InvEmitRate;
				public float? m_EmitRateVariation;
				public float? m_InitMass;
				public float? m_InitMassVariation;
				public float? m_InitSize;
				public float? m_InitSizeVariation;
				public float? m_StartRotation;
				public float? m_StartRotationVariation;
				public float? m_EndRotation;
				public float? m_EndRotationVariation;
				public int? m_iSeed;
				public int? m_EmitterShape;
				public int? m_EmitterType;
				public Vector3? m_EmitterScale;
				public float? m_EmitterShapeAngleH;
				public float? m_EmitterShapeAngleV;
				public int? m_EmissionUnit;
				public int? m_EmitterEmitterIndex;
				public int? m_EmitterEmitterQuota;

				public StatefullParticleSystemEmitterParameter(BinaryReader reader)
				{
					int length = reader.ReadInt32();
					for (int index = 0; index < length; ++index)
					{
						uint propertyTag = reader.ReadUInt32();
						// The ParticleSystemName tag stores a slot index as an Int32, not a name.
						if (propertyTag == Crc32.FromString("ParticleSystemName"))
						{
							m_SystemId = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("Active"))
						{
							m_Active = reader.ReadBoolean();
						}
						else if (propertyTag == Crc32.FromString("OpeningAngleH"))
						{
							m_OpeningAngleH = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("OpeningAngleV"))
						{
							m_OpeningAngleV = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("InitVelocity"))
						{
							m_InitVelocity = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("InitVelVariation"))
						{
							m_InitVelVariation = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("LifeTime"))
						{
							m_LifeTime = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("LifeTimeVariation"))
						{
							m_LifeTimeVariation = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("InvEmitRate"))
						{
							m_InvEmitRate = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("EmitRateVariation"))
						{
							m_EmitRateVariation = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("InitMass"))
						{
							m_InitMass = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("InitMassVariation"))
						{
							m_InitMassVariation = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("InitSize"))
						{
							m_InitSize = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("InitSizeVariation"))
						{
							m_InitSizeVariation = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("StartRotation"))
						{
							m_StartRotation = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("StartRotationVariation"))
						{
							m_StartRotationVariation = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("EndRotation"))
						{
							m_EndRotation = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("EndRotationVariation"))
						{
							m_EndRotationVariation = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("Seed"))
						{
							m_iSeed = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("EmissionUnit"))
						{
							m_EmissionUnit = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("EmitterShape"))
						{
							// Shape, type and emission unit are stored as raw integers and cast to
							// the StatefullParticle enums only in Create.
							m_EmitterShape = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("EmitterType"))
						{
							m_EmitterType = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("EmitterScale"))
						{
							m_EmitterScale = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
						}
						else if (propertyTag == Crc32.FromString("EmitterShapeAngleH"))
						{
							m_EmitterShapeAngleH = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("EmitterShapeAngleV"))
						{
							m_EmitterShapeAngleV = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("EmitterEmitterIndex"))
						{
							m_EmitterEmitterIndex = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("EmitterEmitterQuota"))
						{
							m_EmitterEmitterQuota = reader.ReadInt32();
						}
						else
						{
							throw new ArgumentException("Unsupported property!");
						}
					}
				}
			}

			/// <summary>
			/// Decal settings; the reference slot and order are plain ints that stay 0 when absent,
			/// and the texture gets the base path.
			/// </summary>
			internal class TerrainStaticDecalParameter
			{
				public Vector4? m_Color;
				public Vector4? m_TextureRange;
				public Vector4? m_Size;
				public int m_DecalSystemRefId;
				public string m_Texture;
				public int m_DecalOrder;
				public uint[] m_DecalInstanceData;

				public TerrainStaticDecalParameter(BinaryReader reader, string _sBasePath)
				{
					int length = reader.ReadInt32();
					for (int index = 0; index < length; ++index)
					{
						uint propertyTag = reader.ReadUInt32();
						if (propertyTag == Crc32.FromString("DecalSystemRefId"))
						{
							m_DecalSystemRefId = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("DecalOrder"))
						{
							m_DecalOrder = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("Texture"))
						{
							string texture = reader.ReadString();
							if (!string.IsNullOrEmpty(texture)) m_Texture = _sBasePath + texture;
						}
						else if (propertyTag == Crc32.FromString("DecalInstanceData"))
						{
							// Instance data is a count-prefixed UInt32 array passed to the decal
							// unchanged.
							int size = reader.ReadInt32();
							m_DecalInstanceData = new uint[size];
							for (int ih = 0; ih < size; ih++)
							{
								m_DecalInstanceData[ih] = reader.ReadUInt32();
							}
						}
						else if (propertyTag == Crc32.FromString("Size"))
						{
							m_Size = new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
						}
						else if (propertyTag == Crc32.FromString("TextureRange"))
						{
							m_TextureRange = new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
						}
						else if (propertyTag == Crc32.FromString("Color"))
						{
							m_Color = new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
						}
						else
						{
							throw new ArgumentException("Unsupported property!");
						}
					}
				}
			}

			/// <summary>
			/// Text node settings; only Localize is nullable, so every other setting is written to
			/// the node, with zero or null when the asset leaves it out.
			/// </summary>
			internal class TextNodeParameter
			{
				public int m_TextSystemRefId;
				public string Text;
				public string Font;
				public float MaxTextHeight;
				public float MinTextHeight;
				public int OutlineWidth;
				public float Spacing;
				public uint TextColor;
				public uint OutlineColor;
				public bool? Localize;

				/// <summary>
				/// Text and font names are used as read; the base path isn't applied to them.
				/// </summary>
				public TextNodeParameter(BinaryReader reader, string _sBasePath)
				{
					int length = reader.ReadInt32();
					for (int index = 0; index < length; ++index)
					{
						uint propertyTag = reader.ReadUInt32();
						if (propertyTag == Crc32.FromString("TextSystemRefId"))
						{
							m_TextSystemRefId = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("Text"))
						{
							Text = reader.ReadString();
						}
						else if (propertyTag == Crc32.FromString("Font"))
						{
							Font = reader.ReadString();
						}
						else if (propertyTag == Crc32.FromString("MaxTextHeight"))
						{
							MaxTextHeight = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("MinTextHeight"))
						{
							MinTextHeight = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("OutlineWidth"))
						{
							OutlineWidth = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("Spacing"))
						{
							Spacing = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("TextColor"))
						{
							TextColor = reader.ReadUInt32();
						}
						else if (propertyTag == Crc32.FromString("OutlineColor"))
						{
							OutlineColor = reader.ReadUInt32();
						}
						else if (propertyTag == Crc32.FromString("Localize"))
						{
							Localize = reader.ReadBoolean();
						}
						else
						{
							throw new ArgumentException("Unsupported property!");
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds one sound node per action, optionally linked in the scene and held as an action
		/// by another slot's link parent.
		/// </summary>
		internal class SoundFactory : IObjectFactory
		{
			string m_sId;
			/// <summary>
			/// Link slot for placement and a second slot whose link parent holds the sound node as
			/// an action; -1 means none for each.
			/// </summary>
			int m_iLinkId, m_iLinkAttachId;
			Vector3 m_Scaling;
			Vector3 m_Rotation;
			Vector3 m_Translation;

			/// <summary>
			/// Stream: sound identifier string, link slot, attach slot, then nine floats of scale,
			/// rotation and translation.
			/// </summary>
			public SoundFactory(BinaryReader reader)
			{
				m_sId = reader.ReadString();
				m_iLinkId = reader.ReadInt32();
				m_iLinkAttachId = reader.ReadInt32();
				m_Scaling = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
				m_Rotation = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
				m_Translation = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			}

			/// <summary>
			/// The node is built in the sound scene but monitors the draw scene's timer; its
			/// transform is set before the sound is loaded.
			/// </summary>
			public object Create(Scene _scene, SyraLin.Sound.Scene _soundScene, ResourceManager _resManager, MasterAction _effectAction)
			{
				INodeLink link = (m_iLinkId == -1) ? null : (INodeLink)_effectAction.Components[m_iLinkId];
				// Built with KeyOff as the stop mode and DoNothing as the behaviour once stopped.
				SyraLin.Sound.Node returnValue = new SyraLin.Sound.Node(_soundScene, link, SyraLin.Sound.Node.EStopMode.KeyOff, SyraLin.Sound.Node.EStoppedBehavior.DoNothing);

				INodeLink linkForAttach = (m_iLinkAttachId == -1) ? null : (INodeLink)_effectAction.Components[m_iLinkAttachId];
				if (linkForAttach != null)
				{
					// The attach link's parent node holds the sound as one of its actions until
					// Destroy removes it.
					linkForAttach.Parent.AddAction(returnValue);
				}

				returnValue.MonitorTimer(_scene.Timer);

				Matrix transformation = Matrix.Identity;
				transformation *= Matrix.FromScale(m_Scaling.X, m_Scaling.Y, m_Scaling.Z);
				transformation *= Matrix.FromEuler(m_Rotation.X, m_Rotation.Y, m_Rotation.Z);
				transformation *= Matrix.FromTranslation(m_Translation.X, m_Translation.Y, m_Translation.Z);

				returnValue.SetLocalCoordinates(new CoordinateSystem(transformation));
				// Loads the sound event named by the stored id with the Replace behaviour;
				// PreloadAssets builds the same identifier.
				returnValue.Load(new Identifier("", m_sId), null, SyraLin.Sound.Node.ELoadBehavior.Replace);

				return returnValue;
			}

			/// <summary>
			/// Undoes Create in reverse: drops the action from the attach parent, removes the node
			/// from its scene, then calls Dispose(false).
			/// </summary>
			public void Destroy(object _obj, MasterAction _effectAction)
			{
				SyraLin.Sound.Node obj = _obj as SyraLin.Sound.Node;
				INodeLink linkForAttach = (m_iLinkAttachId == -1) ? null : (INodeLink)_effectAction.Components[m_iLinkAttachId];
				if (linkForAttach != null)
				{
					linkForAttach.Parent.RemoveAction(obj);
				}

				obj.RemoveFromScene();

				obj.Dispose(false);
			}

			/// <summary>
			/// Loads the sound event ahead of Create using the same identifier.
			/// </summary>
			public void PreloadAssets(ResourceManager _mgr)
			{
				_mgr.LoadSoundEvent(new Identifier("", m_sId));
			}

			/// <summary>
			/// Same rules as the draw factory's version, keyed on m_iLinkId instead of
			/// m_LinkObjectId.
			/// </summary>
			public void RemoveTopLevelObject(object _obj, MasterAction _effectAction)
			{
				if (!IsTopLevel(_effectAction))
				{
					return;
				}

				SyraLin.Scene.Node node = _obj as SyraLin.Scene.Node;
				if (node != null)
				{
					node.RemoveFromScene();
					return;
				}

				INodeAttachment attachedObject = _obj as INodeAttachment;
				if (attachedObject != null)
				{
					INodeLink node2 = (INodeLink)_effectAction.Components[m_iLinkId];
					node2.Parent.RemoveAttachment(attachedObject);
				}
			}

			public void AddTopLevelObject(object _obj, MasterAction _effectAction)
			{
				if (!IsTopLevel(_effectAction))
				{
					return;
				}

				INodeLink link = null;
				if (m_iLinkId != -1)
				{
					link = (INodeLink)_effectAction.Components[m_iLinkId];
				}

				SyraLin.Scene.Node node = _obj as SyraLin.Scene.Node;
				if (node != null)
				{
					node.ReparentNode(link);
					return;
				}

				INodeAttachment attachedObject = _obj as INodeAttachment;
				if (attachedObject != null)
				{
					link.Parent.AddAttachment(attachedObject);
				}
			}

			/// <summary>
			/// Same test as the draw factory: no link, or a link built by a NodeLinkFactory whose
			/// parent is a reference slot.
			/// </summary>
			internal bool IsTopLevel(MasterAction _effectAction)
			{
				if (m_iLinkId == -1)
				{
					return true;
				}

				NodeLinkFactory parent = (NodeLinkFactory)_effectAction.m_Effect.m_Factories[m_iLinkId - _effectAction.m_Effect.m_ReferenceObjectCount - 1];
				return parent.IsTopLevel(_effectAction);
			}
		}

		/// <summary>
		/// Creates the link objects other factories look up in Components to place their objects
		/// under a parent node.
		/// </summary>
		internal class NodeLinkFactory : IObjectFactory
		{
			public enum LinkType
			{
				Base = 1,
			}

			protected LinkType m_LinkType;
			protected int m_ParentId;

			/// <summary>
			/// Stream: link type, then the parent slot or -1.
			/// </summary>
			public NodeLinkFactory(BinaryReader reader)
			{
				m_LinkType = (LinkType)reader.ReadInt32();
				m_ParentId = reader.ReadInt32();
			}

			/// <summary>
			/// The parent slot, when set, must already hold a SyraLin.Scene.Node; a link type other
			/// than Base yields null, so factories linked to it get a null link.
			/// </summary>
			public object Create(Scene scene, SyraLin.Sound.Scene _soundScene, ResourceManager resManager, MasterAction effectAction)
			{
				SyraLin.Scene.Node node = (m_ParentId == -1) ? null : (SyraLin.Scene.Node)effectAction.Components[m_ParentId];

				object nodeLink = null;
				LinkType linkType = m_LinkType;
				if (linkType == LinkType.Base)
				{
					nodeLink = new DefaultNodeLink(node);
				}

				return nodeLink;
			}

			/// <summary>
			/// Links need no teardown, asset loading or top-level handling, so the remaining
			/// interface members are empty.
			/// </summary>
			public void Destroy(object obj, MasterAction effectAction)
			{
			}

			public void PreloadAssets(ResourceManager mgr)
			{
			}

			public void RemoveTopLevelObject(object obj, MasterAction effectAction)
			{
			}

			public void AddTopLevelObject(object obj, MasterAction effectAction)
			{
			}

			/// <summary>
			/// True only when the parent is a reference slot: with 3 references, parents 1 to 3
			/// give true, while -1, 0 and 4 or above give false.
			/// </summary>
			internal bool IsTopLevel(MasterAction effectAction)
			{
				return (m_ParentId > 0) && !(m_ParentId > effectAction.m_Effect.m_ReferenceObjectCount);
			}
		}

		/// <summary>
		/// Builds one of two source-target move actions from three slot references: the owner node,
		/// the source and the target.
		/// </summary>
		internal class ActionFactory : IObjectFactory
		{
			public enum ActionType
			{
				SourceTargetMove = 1,
				SourceTargetBezierMove = 2,
			}

			protected ActionType m_ActionType;
			protected int m_NodeId;
			protected object m_Parameter;

			/// <summary>
			/// Stream: one skipped Int32, the action type, then the type's tag list; an unknown
			/// type throws.
			/// </summary>
			public ActionFactory(BinaryReader reader)
			{
				reader.ReadInt32();
				m_ActionType = (ActionType)reader.ReadInt32();
				switch (m_ActionType)
				{
					case ActionType.SourceTargetMove:
						{
							m_Parameter = new SourceTargetMoveParameter(reader);
						}
						break;
					case ActionType.SourceTargetBezierMove:
						{
							m_Parameter = new SourceTargetBezierMoveParameter(reader);
						}
						break;
					default: throw new Exception();
				}
			}

			/// <summary>
			/// Sets m_NodeId from the parameters on every call, so Destroy and the top-level calls
			/// rely on Create having run first. The source, target and owner slots must hold scene
			/// nodes built earlier.
			/// </summary>
			public object Create(Scene _scene, SyraLin.Sound.Scene _soundScene, ResourceManager _resManager, MasterAction _effectAction)
			{
				INodeAction action = null;
				switch (m_ActionType)
				{
					case ActionType.SourceTargetMove:
						{
							SourceTargetMoveParameter param = (SourceTargetMoveParameter)m_Parameter;
							m_NodeId = param.ActionNodeId;

							// RotationAxis is cast straight to EAxis; it is 3 when the asset omits
							// it.
							action = new SourceTargetMoveAction(
								(SyraLin.Scene.Node)_effectAction.Components[param.SourceNodeId],
								(SyraLin.Scene.Node)_effectAction.Components[param.TargetNodeId], (EAxis)param.RotationAxis);
						}
						break;
					case ActionType.SourceTargetBezierMove:
						{
							SourceTargetBezierMoveParameter param = (SourceTargetBezierMoveParameter)m_Parameter;
							m_NodeId = param.ActionNodeId;

							action = new SourceTargetBezierMoveAction(
								(SyraLin.Scene.Node)_effectAction.Components[param.SourceNodeId],
								(SyraLin.Scene.Node)_effectAction.Components[param.TargetNodeId],
								(EAxis)param.RotationAxis,
								param.ControlPointSourceDistanceFactor,
								(EAxis)(int)param.ControlPointSourceAxis,
								param.ControlPointTargetDistanceFactor,
								(EAxis)(int)param.ControlPointTargetAxis
								);
						}
						break;
				}

				// The owner node holds the action; Destroy removes it from the same slot's node.
				SyraLin.Scene.Node owner = (SyraLin.Scene.Node)_effectAction.Components[m_NodeId];
				owner.AddAction(action);

				return action;
			}

			/// <summary>
			/// Takes the action off the owner node found through m_NodeId, which is 0 until Create
			/// has run.
			/// </summary>
			public void Destroy(object obj, MasterAction effectAction)
			{
				SyraLin.Scene.Node node = (SyraLin.Scene.Node)effectAction.Components[m_NodeId];
				INodeAction action = (INodeAction)obj;
				node.RemoveAction(action);
			}

			public void PreloadAssets(ResourceManager mgr)
			{
			}

			public void RemoveTopLevelObject(object obj, MasterAction effectAction)
			{
				if (!IsTopLevelAction(effectAction))
				{
					return;
				}

				SyraLin.Scene.Node node = (SyraLin.Scene.Node)effectAction.Components[m_NodeId];
				INodeAction action = (INodeAction)obj;
				node.RemoveAction(action);
			}

			public void AddTopLevelObject(object obj, MasterAction effectAction)
			{
				if (!IsTopLevelAction(effectAction))
				{
					return;
				}

				SyraLin.Scene.Node node = (SyraLin.Scene.Node)effectAction.Components[m_NodeId];
				INodeAction action = (INodeAction)obj;
				node.AddAction(action);
			}

			/// <summary>
			/// True only when the owner node is a reference slot, 1 to ReferenceObjectCount;
			/// actions on nodes the effect builds itself are left in place by the top-level calls.
			/// </summary>
			public bool IsTopLevelAction(MasterAction effectAction)
			{
				return (m_NodeId > 0) && !(m_NodeId > effectAction.m_Effect.m_ReferenceObjectCount);
			}

			internal class SourceTargetMoveParameter
			{
				public int ActionNodeId;
				public int SourceNodeId;
				public int TargetNodeId;
				/// <summary>
				/// Defaults to 3 when the asset has no RotationAxis tag; Create casts the value to
				/// EAxis.
				/// </summary>
				public int RotationAxis = 3;

				public SourceTargetMoveParameter(BinaryReader reader)
				{
					int length = reader.ReadInt32();
					for (int i = 0; i < length; i++)
					{
						uint propertyTag = reader.ReadUInt32();
						if (propertyTag == Crc32.FromString("ActionNode"))
						{
							ActionNodeId = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("SourceNode"))
						{
							SourceNodeId = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("TargetNode"))
						{
							TargetNodeId = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("RotationAxis"))
						{
							RotationAxis = reader.ReadInt32();
						}
						else
						{
							throw new ArgumentException("Unsupported property!");
						}
					}
				}
			}

			/// <summary>
			/// Second action kind: the same three slots plus a distance factor and an axis for the
			/// source and the target control point.
			/// </summary>
			internal class SourceTargetBezierMoveParameter
			{
				public int ActionNodeId;
				public int SourceNodeId;
				public int TargetNodeId;
				public float ControlPointSourceDistanceFactor;
				public float ControlPointSourceAxis;
				public float ControlPointTargetDistanceFactor;
				public float ControlPointTargetAxis;
				public int RotationAxis = 3;

				public SourceTargetBezierMoveParameter(BinaryReader reader)
				{
					int length = reader.ReadInt32();
					for (int i = 0; i < length; i++)
					{
						uint propertyTag = reader.ReadUInt32();
						if (propertyTag == Crc32.FromString("ActionNode"))
						{
							ActionNodeId = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("SourceNode"))
						{
							SourceNodeId = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("TargetNode"))
						{
							TargetNodeId = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("RotationAxis"))
						{
							RotationAxis = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("ControlPointSourceDistanceFactor"))
						{
							ControlPointSourceDistanceFactor = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("ControlPointTargetDistanceFactor"))
						{
							ControlPointTargetDistanceFactor = reader.ReadSingle();
						}
						else if (propertyTag == Crc32.FromString("ControlPointSourceAxis"))
						{
							// Axes are stored as Int32 but kept in float fields; Create casts them
							// back through int to EAxis.
							ControlPointSourceAxis = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("ControlPointTargetAxis"))
						{
							ControlPointTargetAxis = reader.ReadInt32();
						}
						else if (propertyTag == Crc32.FromString("ControlPointSourceHeight") || propertyTag == Crc32.FromString("ControlPointTargetHeight"))
						{
							// The height value is read to keep the stream aligned; the action does not use it.
							reader.ReadSingle();
						}
						else
						{
							throw new ArgumentException("Unsupported property!");
						}
					}
				}
			}
		}
#endregion
#region --- Structures ---

		/// <summary>
		/// Names a position in CreatePhases' targets array and the property tag whose setter is
		/// fetched from that object.
		/// </summary>
		private struct Target
		{
			public int ObjectId;
			public uint PropertyTag;

			public Target(BinaryReader reader)
			{
				ObjectId = reader.ReadInt32();
				PropertyTag = reader.ReadUInt32();
			}
		}

		/// <summary>
		/// One phase: its duration, then one block per sub-action, SubActionCount in all.
		/// </summary>
		private struct PhaseData
		{
			public PhaseBlockData[] m_Blocks;
			public float m_Duration;

			internal PhaseData(BinaryReader reader, int blockCount)
			{
				m_Blocks = new PhaseBlockData[blockCount];
				// The duration comes before the blocks in the stream.
				m_Duration = reader.ReadSingle();
				for (int i = 0; i < m_Blocks.Length; i++)
				{
					m_Blocks[i] = new PhaseBlockData(reader);
				}
			}
		}
		/// <summary>
		/// A count-prefixed list of assignments for one sub-action.
		/// </summary>
		private struct PhaseBlockData
		{
			public PhaseBlockAssignData[] m_Assigns;

			internal PhaseBlockData(BinaryReader reader)
			{
				int assignCount = reader.ReadInt32();
				m_Assigns = new PhaseBlockAssignData[assignCount];
				for (int i = 0; i < m_Assigns.Length; i++)
				{
					m_Assigns[i] = new PhaseBlockAssignData(reader);
				}
			}
		}
		/// <summary>
		/// One assignment: value type, index into the effect's targets, index into its sources.
		/// </summary>
		private struct PhaseBlockAssignData
		{
			/// <summary>
			/// Values are the Int32 codes in the stream; CreatePhases maps each to a driver and any
			/// other code to the empty driver.
			/// </summary>
			public enum AssignType
			{
				Single = 0,
				Boolean = 1,
				Int32 = 2,
				UInt32 = 3,
				Vector2 = 4,
				Vector3 = 5,
				Vector4 = 6,
				CoordinateSystem = 7,
				SoundIdentifier = 8,
			}

			public AssignType Type;
			public int TargetId;
			public int SourceId;

			internal PhaseBlockAssignData(BinaryReader reader)
			{
				Type = (AssignType)reader.ReadInt32();
				TargetId = reader.ReadInt32();
				SourceId = reader.ReadInt32();
			}
		}

		/// <summary>
		/// Int32 codes that open each factory record in the stream.
		/// </summary>
		internal enum FactoryType
		{
			Link = 1,
			Draw = 2,
			Action = 3,
			Sound = 4,
		}

		/// <summary>
		/// Create builds the object for one slot; Destroy and the top-level calls receive that same
		/// object back together with the action it belongs to.
		/// </summary>
		internal interface IObjectFactory
		{
			object Create(Scene _scene, SyraLin.Sound.Scene _soundScene, ResourceManager _resManager, MasterAction _effectAction);

			void Destroy(object obj, MasterAction effectAction);

			void PreloadAssets(ResourceManager mgr);

			void RemoveTopLevelObject(object obj, MasterAction effectAction);

			void AddTopLevelObject(object obj, MasterAction effectAction);
		}
#endregion
#region --- Variables ---
		protected int m_ObjectCount;

		protected int m_ReferenceObjectCount;

		protected int m_SubActionCount;

		/// <summary>
		/// Indexed by slot minus ReferenceObjectCount minus one.
		/// </summary>
		private IObjectFactory[] m_Factories;

		private Target[] m_Targets;

		private PhaseData[] m_PhaseData;

		/// <summary>
		/// Null for assets older than version 25.
		/// </summary>
		private uint[] m_aNameHashes;

		/// <summary>
		/// Phase tag to phase index, filled in the constructor.
		/// </summary>
		protected Dictionary<uint, int> m_PhaseTags = new Dictionary<uint, int>();

		/// <summary>
		/// Loaded sources indexed by SourceId; each is cast to the Request type its assignment
		/// names.
		/// </summary>
		private object[] m_Sources;

#endregion
#region --- Tests ---
#endregion
	}
}
