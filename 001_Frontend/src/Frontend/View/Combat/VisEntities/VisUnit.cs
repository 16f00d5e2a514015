/*
 * Presents one simulation combat entity as a unit in the scene. The constructor subscribes to the
 * entity's events and Dispose removes those subscriptions. In between, state, hitpoint, position
 * and aiming changes become mesh swaps, effects and blend-tree inputs. Positions and aiming angles
 * arrive as a current and a projected value, and OnNextFrame blends them each frame; it also runs
 * a delayed death, reloads projectile bursts and draws the optional attack triangle. Die either
 * plays a die animation or die effect and disposes when that ends, or disposes at once. The nested
 * ProjectileBurstManager keeps one ProjectileBurst per weapon burst, each with preloaded
 * projectiles per locator and a reload deadline, and GetProjectileBurst hands out whole bursts.
 */
using GameStaticData;
using SyraLin.Control;
using SyraLin.Draw;
using SyraLin.Draw.Components;
using SyraLin.Draw.Mesh;
using SyraLin.Math;
using SyraLin.Math.Base;
using SyraLin.Scene;
using SyraLin.Skeletalanimation;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Frontend.Sound;
using Frontend.View.Combat.Effects;
using Frontend.View.TerrainDecalSystem.Effects;
using SimulationShared.Combat;
using SimulationShared.Combat.Math;
using Node = SyraLin.Scene.Node;

namespace Frontend.View.Combat.VisEntities
{
	/// <summary>
	/// Builds on VisEntity and uses its members MeshNode, GridNode, SkeletonAnimationAction,
	/// m_AnimationTimer, m_ShadowDecal and MDMeshInfo; it passes the Unit entity type to the base
	/// constructor.
	/// </summary>
	public class VisUnit : VisEntity
	{
		#region Properties
		/// <summary>
		/// Index into MDUnit.Visuals.AssetSets that picks the mesh variant. Setting an unchanged
		/// value does nothing; any other value reloads the mesh through SetMesh(GetMeshInfo()), and
		/// GetMeshInfo reads this index back.
		/// </summary>
		public int AssetSetIndex
		{
			get { return m_iAssetSetIndex; }
			protected set
			{
				if (m_iAssetSetIndex == value)
					return;

				m_iAssetSetIndex = value;

				SetMesh(GetMeshInfo());
			}
		}

		public int AssetSetCount
		{
			// Read through m_CombatEntity, so it works only while that reference is set; Dispose
			// clears it.
			get { return m_CombatEntity.MDUnit.Visuals.AssetSets.Count; }
		}

		public MDUnit MDUnit
		{
			get { return m_CombatEntity.MDUnit; }
		}

		public CombatEntity CombatEntity
		{
			get { return m_CombatEntity; }
		}

		public float AimingAngle
		{
			get { return m_fAimingAngle; }
			set { m_fAimingAngle = value; }
		}

		public float AimingAngleOffset
		{
			get { return m_fAimingAngleOffset; }
			set { m_fAimingAngleOffset = value; }
		}

		/// <summary>
		/// Constant false, so every SetMesh with a non-null mesh hides all upgrade locators through
		/// HideUpgrade.
		/// </summary>
		public bool HasUpgrade
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return false; }
		}

		public System.Random RND
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return m_RND; }
		}

		public IntRandom RNDInt
		{
			get { return m_RNDInt; }
		}

		/// <summary>
		/// An equal seed returns early, so the generators keep their place in the sequence. A new
		/// seed rebuilds both generators and rerolls AnimationOffset as m_RNDInt.Next(100) divided
		/// by 100.
		/// </summary>
		public uint RandomSeed
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return m_RandomSeed; }
			set
			{
				if (m_RandomSeed == value)
					return;

				m_RandomSeed = value;
				m_RND = new System.Random((int)m_RandomSeed);
				m_RNDInt = new IntRandom(m_RandomSeed);
				AnimationOffset = m_RNDInt.Next(100)/100f;
			}
		}

		/// <summary>
		/// Shifts the walk-cycle phase in GetMoveAnimationValue by this many grid cells, so units
		/// with different seeds step out of phase.
		/// </summary>
		public float AnimationOffset { get; set; }

		/// <summary>
		/// Set to true at the end of Die on every path, including the one that has already disposed
		/// the unit.
		/// </summary>
		public bool IsDying { get; protected set; }

		protected EDirection ViewDirection { get; set; }
		#endregion


		#region Fields
		/// <summary>
		/// Raised at the end of PrepareDie, after the HUD, effects, attack triangle and shadow have
		/// been torn down.
		/// </summary>
		public event Changed<VisUnit> Dying;
		/// <summary>
		/// Chooses the phase for the damaged effects: Perform when true, Prepare when false.
		/// </summary>
		protected bool m_bIsHitByPreferredTarget;

		/// <summary>
		/// Set in UpdateVisuals for the Active and InConstruction states, and true only when
		/// MovementSpeed &gt; 0. While false, InterpolateMovementPosition leaves the position
		/// untouched.
		/// </summary>
		private bool m_bCanMove;
		private CombatEntity m_CombatEntity;
		private float m_fAimingAngle;
		private float m_fAimingAngleOffset;
		/// <summary>
		/// World-space movement state. Position and Projected are the converted current and
		/// projected simulation positions. Interpolated is the last position drawn. Difference is
		/// Interpolated minus the new current position at the last PositionChanged, and it is
		/// blended out over the following frames.
		/// </summary>
		private SyraLin.Math.Vector3 m_CombatEntityPosition;
		private SyraLin.Math.Vector3 m_CombatEntityPositionProjected;
		private SyraLin.Math.Vector3 m_CombatEntityPositionInterpolated;
		private SyraLin.Math.Vector3 m_CombatEntityPositionDifference = SyraLin.Math.Vector3.Zero;
		/// <summary>
		/// Same scheme for the aiming angle in view degrees; the difference is taken modulo 360 in
		/// OnAimingAngleChanged.
		/// </summary>
		private float m_fCombatEntityAimingAngle;
		private float m_fCombatEntityAimingAngleProjected;
		private float m_fCombatEntityAimingAngleDifference;

		protected VisEffect m_EffectDefenseSpawn;
		protected VisEffect m_EffectHeal;
		protected VisEffect m_EffectDie;
		protected VisEffect m_EffectDisabled;
		protected VisEffect m_EffectBuffed;
		/// <summary>
		/// Construction mesh shown while the entity is InConstruction. It is parented to GridNode
		/// and disposed in DisposeVisuals.
		/// </summary>
		private VisMesh<CombatView> m_BuildingCrane;

		/// <summary>
		/// Holds both one-shot flashes from AddMuzzleFlashEffect and looping ones from
		/// CreateLoopFireEffect; an empty list is what lets the loop effects be created.
		/// </summary>
		private List<VisEffect> m_EffectsMuzzleFlash = new List<VisEffect>();
		/// <summary>
		/// One damaged effect per impact locator, filled in locator order, so Count is also the
		/// index of the next locator to use.
		/// </summary>
		private List<VisEffect> m_EffectsDamaged = new List<VisEffect>();
		/// <summary>
		/// Muzzle locator id to scene node. SetMesh rebuilds it for each new mesh, and muzzle
		/// effects attach to these nodes.
		/// </summary>
		private Dictionary<uint, SyraLin.Scene.Node> m_MuzzleNodes = new Dictionary<uint, Node>();

		private ProjectileBurstManager m_ProjectileBurstManager;

		/// <summary>
		/// The three nodes are stored so PlayOnce, Loop/Stop and SetIndex can be driven later. They
		/// stay null until CreateAnimationBlendTree runs, and the play methods check for that.
		/// </summary>
		private ComplexAnimationBlendTreeNode m_AnimationAttack;
		private ComplexAnimationBlendTreeNode m_AnimationHit;
		private SwitchBlendTreeNode m_AnimationSwitchIdle;

		private Mesh m_AttackTriangleMesh;
		private DrawableNode m_AttackTriangle;

		private bool m_bMoveStarted;
		protected System.Random m_RND;
		protected IntRandom m_RNDInt;
		protected uint m_RandomSeed;

		/// <summary>
		/// Scene time at which a delayed Die runs. Only values above 0 count, so -1 means no
		/// pending death.
		/// </summary>
		private float m_ExecuteDie;
		/// <summary>
		/// Loot effect held back while the headquarters is destroyed. OnNextFrame runs it right
		/// after the delayed Die; only the latest one is kept.
		/// </summary>
		private Action m_ExecuteLoot;
		protected bool m_IsFormationUnit;
		/// <summary>
		/// Deferred LINQ query over the local locators whose name starts with "stc_impact". It is
		/// re-evaluated on every enumeration in GetNearestImpactNode.
		/// </summary>
		private IEnumerable<MDLocalLocator> m_StaticImpactLocator;
		private int m_iAssetSetIndex;
		#endregion


		#region Public Methods
		/// <summary>
		/// Order matters here. The seed comes first, and m_CombatEntity must be assigned before
		/// InitVisuals, which reads it through UpdateVisuals and GetMeshInfo. The entity position
		/// is applied only after InitVisuals.
		/// </summary>
		public VisUnit(CombatView _view, CombatEntity _combatEntity, SyraLin.Math.Vector3 _positionWorldOffset, bool _isFormationUnit = false)
			: base(EEntityType.Unit, _view)
		{
			// Packs X shifted left 15 bits, Y shifted left 2 and SceneId with OR. For example X=3,
			// Y=5, SceneId=1 gives 98304 | 20 | 1 = 98325. Bits that overlap merge, so different
			// entities can end up with one seed.
			this.RandomSeed = (uint)((_combatEntity.Position.X << 15) | (_combatEntity.Position.Y << 2) | _combatEntity.SceneId);

			m_IsFormationUnit = _isFormationUnit;
			PositionWorldOffset = _positionWorldOffset;

			ShapeWidth = (float)_combatEntity.MDUnit.ShapeWidth;
			ShapeHeight = (float)_combatEntity.MDUnit.ShapeHeight;

			// A ShapeWidth above 1 selects the 2x2 shape and anything else 1x1. The shape then
			// selects the construction mesh and the shape effects (EMP, heal).
			if (_combatEntity.MDUnit.ShapeWidth > 1)
				Shape = EBuildingShape.Square_2x2;
			else
				Shape = EBuildingShape.Square_1x1;

			m_CombatEntity = _combatEntity;
			m_CombatEntity.AimingAngleChanged += OnAimingAngleChanged;
			m_CombatEntity.HitpointsChanged += OnHitpointsChanged;
			m_CombatEntity.PositionChanged += OnPositionChanged;
			m_CombatEntity.StateChanged += OnStateChanged;

			// Formation units get no per-shot attack animation and no loot handlers.
			if (!m_IsFormationUnit)
			{
				m_CombatEntity.Firing += OnFiring;

				// Loot and destruction rewards are shown only in Attack mode.
				if (View.CombatMode == ECombatMode.Attack)
				{
					m_CombatEntity.LootDispended += OnLootDispended;
					m_CombatEntity.DestructionRewardDispended += OnDestructionRewardDispended;
				}
			}

			// Only weapons with instant projectiles follow IsFiring, which drives the looping
			// muzzle and impact effects.
			if (m_CombatEntity.MDUnit.Weapon != null && m_CombatEntity.MDUnit.Weapon.Projectile.IsInstant())
				m_CombatEntity.IsFiringChanged += OnIsFiringChanged;

			AimingAngle = View.ConvertSimulationAngle(m_CombatEntity.AimingAngle);

			m_bCanMove = false;
			ViewDirection = EDirection.Down;

			// Offense units look up and are turned 180 degrees around Y; all others keep Down and
			// no rotation.
			if (m_CombatEntity.MDUnit.Side == ECombatSide.Offense)
			{
				ViewDirection = EDirection.Up;
				Rotation = SyraLin.Math.Quaternion.FromRotationY(MathTools.DegreesToRadians(180));
			}

			// Holds the weapon bursts: CreateProjectiles fills it, DestroyProjectiles empties it
			// and OnNextFrame reloads it.
			m_ProjectileBurstManager = new ProjectileBurstManager(View);

			InitVisuals();

			m_CombatEntityPosition = View.ConvertSimulationPositionToWorldPosition(m_CombatEntity.Position);
			// Projected starts equal to current, so the first non-steamrolling PositionChanged
			// meets the start condition in OnPositionChanged and starts the move animation.
			m_CombatEntityPositionProjected = m_CombatEntityPosition;
			this.SetPosition(m_CombatEntityPosition);

			// A first hitpoint pass for units of the three real sides creates the damaged effects
			// and HUD ratio when the entity starts out hurt.
			if (!_isFormationUnit && (_combatEntity.MDUnit.Side == ECombatSide.Offense || _combatEntity.MDUnit.Side == ECombatSide.Defense || _combatEntity.MDUnit.Side == ECombatSide.Neutral))
				OnHitpointsChanged(m_CombatEntity);

			// Picking box footprint is ShapeWidth by 1 by ShapeHeight, scaled per axis by the grid
			// resolution.
			CreatePickingBox(new SyraLin.Math.Vector3(ShapeWidth, 1f, ShapeHeight)*View.GridResolution);

			m_ExecuteDie = -1;
			IsDying = false;
		}

		/// <summary>
		/// Removes the constructor's handlers. The loot pair is removed in Attack mode even for
		/// formation units that never added it; removing a handler that was never added does
		/// nothing on a C# event.
		/// </summary>
		public override void Dispose()
		{
			if (m_CombatEntity != null)
			{
				m_CombatEntity.AimingAngleChanged -= OnAimingAngleChanged;
				m_CombatEntity.HitpointsChanged -= OnHitpointsChanged;
				m_CombatEntity.PositionChanged -= OnPositionChanged;
				m_CombatEntity.StateChanged -= OnStateChanged;

				if (!m_IsFormationUnit)
					m_CombatEntity.Firing -= OnFiring;

				if (View.CombatMode == ECombatMode.Attack)
				{
					m_CombatEntity.LootDispended -= OnLootDispended;
					m_CombatEntity.DestructionRewardDispended -= OnDestructionRewardDispended;
				}

				if (m_CombatEntity.MDUnit.Weapon != null && m_CombatEntity.MDUnit.Weapon.Projectile.IsInstant())
					m_CombatEntity.IsFiringChanged -= OnIsFiringChanged;

				// After this, UpdateVisuals returns at once, and any member that reads
				// m_CombatEntity directly can no longer be used.
				m_CombatEntity = null;
			}

			if (m_AttackTriangle != null)
			{
				m_AttackTriangle.SetDrawable(null);
				m_AttackTriangle.RemoveFromScene();

				if (m_AttackTriangleMesh != null)
					m_AttackTriangleMesh.Dispose();
			}

			m_AnimationAttack = null;
			m_AnimationHit = null;
			m_AnimationSwitchIdle = null;

			base.Dispose();
		}

		/// <summary>
		/// Releases every effect and node this unit owns. The die effect's sort order goes back to
		/// the explosion pool, which Die took it from.
		/// </summary>
		public override void DisposeVisuals()
		{
			View.UI.DisposeCombatEntityHUD(this);

			if (m_EffectDie != null)
			{
				View.ExplosionSortOrderPool.ReleaseSortOrder(m_EffectDie.BaseSortOrder);
				m_EffectDie.Dispose();
			}
			m_EffectDie = null;

			if (m_EffectHeal != null)
				m_EffectHeal.Dispose();
			m_EffectHeal = null;

			if (m_EffectDefenseSpawn != null)
				m_EffectDefenseSpawn.Dispose();
			m_EffectDefenseSpawn = null;

			if (m_EffectBuffed != null)
				m_EffectBuffed.Dispose();
			m_EffectBuffed = null;

			foreach (VisEffect effect in m_EffectsDamaged)
				effect.Dispose();
			m_EffectsDamaged.Clear();

			foreach (Node node in m_MuzzleNodes.Values)
				node.RemoveFromScene();
			m_MuzzleNodes.Clear();

			if (m_EffectDisabled != null)
			{
				m_EffectDisabled.Dispose();
				m_EffectDisabled = null;
			}

			if (m_BuildingCrane != null)
			{
				m_BuildingCrane.Dispose();
				m_BuildingCrane = null;
			}

			RemoveShootingAnimations();
			DestroyProjectiles();

			base.DisposeVisuals();
		}

		/// <summary>
		/// Shared teardown for both death paths. It drops the HUD, shooting visuals and damage
		/// effects, removes the EMP effect and resumes the animation it paused, clears the attack
		/// triangle and fades out the shadow. Raising Dying comes last.
		/// </summary>
		protected virtual void PrepareDie()
		{
			View.UI.DisposeCombatEntityHUD(this);

			this.RemoveShootingAnimations();

			if (m_EffectDisabled != null)
			{
				m_EffectDisabled.Dispose();
				m_EffectDisabled = null;

				ResumeAnimation();
			}


			foreach (VisEffect effect in m_EffectsDamaged)
				effect.Dispose();
			m_EffectsDamaged.Clear();

			if (m_AttackTriangle != null)
			{
				m_AttackTriangle.SetDrawable(null);
				m_AttackTriangle.RemoveFromScene();
				m_AttackTriangle = null;

				if (m_AttackTriangleMesh != null)
					m_AttackTriangleMesh.Dispose();
				m_AttackTriangleMesh = null;
			}

			if (m_ShadowDecal != null)
			{
				// Hands the decal a fade that destroys it when done, then drops the reference so
				// nothing else touches the fading decal.
				m_ShadowDecal.AddEffect(new FadeEffect(1.0f, 0.0f, 1.0f, float.MinValue) { DestroyDecal = true });
				m_ShadowDecal = null;
			}

			if (Dying != null)
				Dying(this);
		}

		/// <summary>
		/// Stores an absolute deadline that OnNextFrame checks with a strict comparison, so even a
		/// zero delay runs on a later frame. The deadline has to end up above 0, because 0 or less
		/// means nothing pending.
		/// </summary>
		public void DieDelayed(float _delay)
		{
			m_ExecuteDie = View.Scene.Timer.Time + _delay;
		}

		/// <summary>
		/// Picks how the unit leaves. With a die animation, disposal waits for the animation's end
		/// event. With a die effect, it waits for the effect's completion. If neither applies, the
		/// unit disposes immediately. _timeOffset starts the effect part-way through; delayed
		/// deaths pass a small negative value.
		/// </summary>
		public virtual void Die(float _timeOffset = 0f)
		{
			bool bExecuteDispose = true;

			// Runs the die animation now if its data is loaded; otherwise it waits for the load
			// event.
			if (CombatEntity.MDUnit.Visuals.UseDieAnimation && SkeletonAnimationAction != null)
			{
				if(SkeletonAnimationAction.AnimationData != null)
					OnDieAnimationloaded(null, new EventArgs());
				else
					SkeletonAnimationAction.OnAnimationLoaded += OnDieAnimationloaded;
				
				bExecuteDispose = false;
			}

			// Can run together with the animation path, in which case PrepareDie runs twice. The
			// effect attaches to both GridNode and MeshNode.
			if (!m_IsFormationUnit && CombatEntity.MDUnit.Visuals.Effects != null && !string.IsNullOrEmpty(CombatEntity.MDUnit.Visuals.Effects.DieEffect))
			{
				PrepareDie();
				m_EffectDie = new VisEffect(View.Scene, View.SoundScene, CombatEntity.MDUnit.Visuals.Effects.DieEffect,
					new List<Node> { GridNode, MeshNode }, View.ExplosionSortOrderPool.GetNextFreeSortOrder(), false);
				// The completion callback gives the sort order back to the pool and disposes the
				// unit unless something already did.
				m_EffectDie.PlayPhase(CRCs.Effect.PhasePrepare, 0, _timeOffset,
					_bIsRollback =>
					{
						View.ExplosionSortOrderPool.ReleaseSortOrder(m_EffectDie.BaseSortOrder);
						if (!IsDisposed) Dispose();
					});

				bExecuteDispose = false;
			}

			if (bExecuteDispose)
			{
				if (!IsDisposed)
					Dispose();
			}

			IsDying = true;
		}

		/// <summary>
		/// Chooses one of the Die animations with m_RNDInt, so the choice follows the seed. After
		/// PrepareDie it replaces the whole blend tree with a play-once node whose event disposes
		/// the unit when reached.
		/// </summary>
		private void OnDieAnimationloaded(object sender, EventArgs e)
		{
			int iIdle = m_RNDInt.Next(CRCs.Animation.Die.Count);
			PrepareDie();

			PlayOnceAnimationBlendTreeNode animDie = new PlayOnceAnimationBlendTreeNode(this.SkeletonAnimationAction.AnimationData, CRCs.Animation.Die[iIdle],
				m_AnimationTimer, m_AnimationTimer.GetTime());

			AnimationEventBlendTreeNode animDieEvent = new AnimationEventBlendTreeNode(animDie, 1F, ((AnimatedMeshNode)MeshNode).CreateAnimationSceneEvent(
				() =>
				{
					if (!IsDisposed)
						Dispose();
				}), true);
			this.SkeletonAnimationAction.SetBlendTree(animDieEvent);
		}

		/// <summary>
		/// Resets the variant through the field, which loads no mesh. It chooses a variant only
		/// when there is more than one set, then lets UpdateVisuals load the mesh for the current
		/// state. For units under construction it adds a crane mesh matched to the shape, loops its
		/// first idle animation and pauses the unit's own animation.
		/// </summary>
		public override void InitVisuals()
		{
			m_iAssetSetIndex = 0;

			if (AssetSetCount > 1)
				CalculateAssetSetIndex();

			UpdateVisuals();

			if (CombatEntity.State == CombatEntity.EUnitState.InConstruction)
			{
				MDAssetReference asset = null;

				if (Shape == EBuildingShape.Square_1x1)
					asset = MDMain.Instance.Base.BuildingConstructionMesh1x1;
				else if (Shape == EBuildingShape.Square_2x2)
					asset = MDMain.Instance.Base.BuildingConstructionMesh2x2;

				MDMeshInfo info;
				if (asset != null && asset.TryGetMeshByAssetType(View.AssetTypeDefender, EMeshState.Default, out info))
				{
					m_BuildingCrane = new VisMesh<CombatView>(View, SyraLin.Math.Vector3.Zero);
					m_BuildingCrane.GridNode.ReparentNode(new DefaultNodeLink(GridNode));
					m_BuildingCrane.SetMesh(info);
					m_BuildingCrane.PlayAnimationLoop(CRCs.Animation.Idle[0], 0, float.MinValue);
					this.PauseAnimation();
				}
			}
		}

		/// <summary>
		/// Returns at once for the mesh already shown. After the base call, a null mesh stops
		/// further work, so the muzzle nodes, blend tree and shadow are rebuilt only for a real
		/// mesh. Impact and muzzle lookups depend on the locators read here.
		/// </summary>
		public override void SetMesh(MDMeshInfo _info, int _baseSortOrder)
		{
			if(MDMeshInfo == _info)
				return;

			base.SetMesh(_info, _baseSortOrder);
			if(_info == null)
				return;

			if (!HasUpgrade)
				HideUpgrade();
			
			foreach(Node node in m_MuzzleNodes.Values)
				node.RemoveFromScene();
			
			m_MuzzleNodes.Clear();
			
			foreach (uint locator in MDMeshInfo.Locators.Muzzle)
			{
				LocatorNodeLink nodeLink = new LocatorNodeLink(MeshNode, locator);
				m_MuzzleNodes.Add(locator, new SyraLin.Draw.Node(View.Scene, nodeLink, true));
			}
			
			m_StaticImpactLocator = MDMeshInfo.Locators.Local.Where(l => l.Name.StartsWith("stc_impact"));

			// The blend tree needs loaded skeleton data, so if the action is not ready, building
			// it waits for OnAnimationLoaded.
			if (SkeletonAnimationAction != null)
			{
				if(SkeletonAnimationAction.IsReady)
				{
					CreateAnimationBlendTree();
				}
				else
				{
					SkeletonAnimationAction.OnAnimationLoaded += (s,e) =>
					{
						CreateAnimationBlendTree();
					};
				}
			}

			{
				String sTexture = null;
				// The shadow texture is looked up by level and variant, then chosen by
				// ViewDirection. No shadow call is made when the set is missing or has no entry
				// for that direction.
				MDAssetShadowDecals shadows = MDUnit.GetShadowDecals(m_CombatEntity.Level, AssetSetIndex);

				if (shadows != null)
				{
					switch (ViewDirection)
					{
						case EDirection.Up:
							sTexture = shadows.Up;
							break;
						case EDirection.Down:
							sTexture = shadows.Down;
							break;
						case EDirection.Left:
							sTexture = shadows.Left;
							break;
						case EDirection.Right:
							sTexture = shadows.Right;
							break;
					}
				}

				if (sTexture != null)
					SetShadow(sTexture, MDMeshInfo.Scale.X, MDMeshInfo.Scale.Z, this.m_CombatEntity.MDUnit.PlacementLayer);
			}
		}

		/// <summary>
		/// Only meshes whose combat data has a weapon get projectile bursts.
		/// </summary>
		protected override void SetMeshCombat(MDMeshInfoCombat _mdMeshInfoCombat)
		{
			if (_mdMeshInfoCombat != null && _mdMeshInfoCombat.Weapon != null)
				CreateProjectiles();
		}

		/// <summary>
		/// Builds the unit's animation tree. Yaw, pitch, hit, attack and a move-versus-AttackRef
		/// crossfade are multiplied into one action branch. Idle and cheer form the other branch,
		/// and GetShowAction picks between them. Ground units drive Move from their position
		/// through GetMoveAnimationValue; air units play it on the timer.
		/// </summary>
		protected virtual void CreateAnimationBlendTree()
		{
			if(IsDisposed)
				return;

			BlendTreeNode animMove;
			
			if (CombatEntity.MDUnit.PlacementLayer == EPlacementLayer.Ground)
				animMove = new ControllerAnimationBlendTreeNode(this.SkeletonAnimationData, CRCs.Animation.Move, GetMoveAnimationValue);
			else
				animMove = new TimedAnimationBlendTreeNode(this.SkeletonAnimationData, CRCs.Animation.Move, m_AnimationTimer, m_AnimationTimer.GetTime(), true);

			TimedAnimationBlendTreeNode animAttack = new TimedAnimationBlendTreeNode(this.SkeletonAnimationData, CRCs.Animation.AttackRef,
				m_AnimationTimer, m_AnimationTimer.GetTime(), true);

			ControlledCrossFadeBlendTreeNode cross = new ControlledCrossFadeBlendTreeNode(animMove, animAttack, GetShowMoveAnimation);

			ControllerAnimationBlendTreeNode animYaw = new ControllerAnimationBlendTreeNode(SkeletonAnimationData, CRCs.Animation.TurretYaw, GetAnimationTurretYawValue);

			ControllerAnimationBlendTreeNode animPitch = new ControllerAnimationBlendTreeNode( SkeletonAnimationData, CRCs.Animation.TurretPitch, GetAnimationTurretPitchValue);

			MultiplyBlendTreeNode mult = new MultiplyBlendTreeNode(animYaw, animPitch);
			MultiplyBlendTreeNode mult2 = new MultiplyBlendTreeNode(mult, cross);

			m_AnimationHit = new ComplexAnimationBlendTreeNode(this.SkeletonAnimationData, CRCs.Animation.Hit, m_AnimationTimer);
			MultiplyBlendTreeNode mult3 = new MultiplyBlendTreeNode(m_AnimationHit, mult2);

			m_AnimationAttack = new ComplexAnimationBlendTreeNode(this.SkeletonAnimationData, CRCs.Animation.Attack, m_AnimationTimer);
			MultiplyBlendTreeNode mult4 = new MultiplyBlendTreeNode(m_AnimationAttack, mult3);

			// Every idle node fires SwitchIdle at its event point, so a new random idle is
			// selected.
			BlendTreeNode[] bl = new BlendTreeNode[CRCs.Animation.Idle.Count];
			for (int i = 0; i < CRCs.Animation.Idle.Count; i++)
			{
				TimedAnimationBlendTreeNode animIdle = new TimedAnimationBlendTreeNode(this.SkeletonAnimationData, CRCs.Animation.Idle[i], m_AnimationTimer, m_AnimationTimer.GetTime(), true);
				bl[i] = new AnimationEventBlendTreeNode(animIdle, 1, SwitchIdle, true);
			}

			m_AnimationSwitchIdle = new SwitchBlendTreeNode(bl);

			TimedAnimationBlendTreeNode animCheer = new TimedAnimationBlendTreeNode(this.SkeletonAnimationData, CRCs.Animation.Cheer, m_AnimationTimer, m_AnimationTimer.GetTime(), true);
			ControlledCrossFadeBlendTreeNode crossCheer = new ControlledCrossFadeBlendTreeNode(m_AnimationSwitchIdle, animCheer, GetShowCheer);
			ControlledCrossFadeBlendTreeNode cross2 = new ControlledCrossFadeBlendTreeNode(crossCheer, mult4, GetShowAction);

			SkeletonAnimationAction.SetBlendTree(cross2);
		}

		/// <summary>
		/// Maps the entity state to visuals; every state change calls it again.
		/// </summary>
		protected virtual void UpdateVisuals()
		{
			if (m_CombatEntity == null)
				return;

			switch (m_CombatEntity.State)
			{
				case CombatEntity.EUnitState.Spawning:
					SetMesh(GetMeshInfo());
					break;
				case CombatEntity.EUnitState.Active:
				case CombatEntity.EUnitState.InConstruction:
					// Returning to Active or InConstruction clears the EMP effect and resumes the
					// animation paused when the unit was disabled.
					if (m_EffectDisabled != null)
					{
						m_EffectDisabled.Dispose();
						m_EffectDisabled = null;
					
						ResumeAnimation();
					}

					SetMesh(GetMeshInfo());
					m_bCanMove = m_CombatEntity.MDUnit.MovementSpeed > 0;

					// Buffed effect is added when the view lists this unit type's id as buffed;
					// AddBuffedEffect keeps it to one instance.
					if (View.CurrentBuffedUnits.Contains(m_CombatEntity.MDUnit.Id))
						AddBuffedEffect();
					break;
				case CombatEntity.EUnitState.TemporaryDisabled:
					if (m_EffectDisabled == null)
					{
						// EMP effect is chosen by shape. Prepare is scheduled once and Perform
						// int.MaxValue times, so it lasts until another state removes it; the
						// animation stays paused meanwhile.
						MDCombatShapeEffects shapeMDData = MDMain.Instance.Combat.EffectsShape.GetByKey(Shape);
						m_EffectDisabled = new VisEffect(View.Scene, View.SoundScene, shapeMDData.EmpEffect, new List<Node> {GridNode},
							GetSortOrderBaseEffect(ECombatEffectSortOrder.Explosion), false);

						m_EffectDisabled.SchedulePhase(CRCs.Effect.PhasePrepare, 1, 0, 0);
						m_EffectDisabled.SchedulePhase(CRCs.Effect.PhasePerform, int.MaxValue, 0, 0);

						PauseAnimation();
					}
					break;
				case CombatEntity.EUnitState.WaitingForEvac:
					// Only ground units that are not part of a formation ask the view for
					// evacuation.
					if(!m_IsFormationUnit && m_CombatEntity.MDUnit.PlacementLayer == EPlacementLayer.Ground)
						View.RequestEvacuationOfUnit(this);
				
					break;
				case CombatEntity.EUnitState.Evacuating:
					if(m_IsFormationUnit)
						break;

					// Ground units show the evacuation impact and dispose immediately. Low and
					// high air units are handed to view effects that receive this unit.
					if(CombatEntity.MDUnit.PlacementLayer == EPlacementLayer.Ground)
					{
						View.AddImpactEffect(MDMain.Instance.Combat.Effects.Evacuation, PositionWorld);

						if(!IsDisposed)
							this.Dispose();
					}
					else if (CombatEntity.MDUnit.PlacementLayer == EPlacementLayer.LowAir)
					{
						View.AddViewEffect(new EvacuationAirLowEffect(View, this), 0);
					}
					else if (CombatEntity.MDUnit.PlacementLayer == EPlacementLayer.HighAir)
					{
						View.AddViewEffect(new EvacuationAirHighEffect(View, this), 0);
					}
					break;
				case CombatEntity.EUnitState.Destroyed:
				{
					// Headquarters destruction is reported only once the simulation's HqCount
					// reaches 0. After that, only offense units run Die here; others are just
					// buried.
					if (CombatEntity.MDUnit.IsHeadquarters && View.CombatController.Simulation.HqCount <= 0)
						View.SetIsHeadquartersDestroyed(this);

					if (!m_IsFormationUnit)
					{
						View.BurryEntity(this);

						if (CombatEntity.MDUnit.Side == ECombatSide.Offense)
							Die(0f);
						else if (!View.IsHeadquartersDestroyed)
							Die(0f);
					}
				}
					break;
			}
		}

		/// <summary>
		/// Per-frame driver. A due delayed death preempts everything else, and destroyed entities
		/// skip movement, aiming and burst reloads.
		/// </summary>
		public override void OnNextFrame(float _deltaTime)
		{
			if (IsDisposed)
				return;

			base.OnNextFrame(_deltaTime);
			// Deadline has passed, so the offset is negative: deadline 10.0 at time 10.05 passes
			// -0.05. Any postponed loot plays right after.
			if(m_ExecuteDie > 0 && m_ExecuteDie < View.Scene.Timer.Time)
			{
				Die(m_ExecuteDie - View.Scene.Timer.Time);
				m_ExecuteDie = -1;
				
				if (m_ExecuteLoot != null)
					m_ExecuteLoot();
				
				return;
			}
			
			if(CombatEntity.State == CombatEntity.EUnitState.Destroyed)
				return;

			m_ProjectileBurstManager.OnNextFrame(_deltaTime);
			InterpolateMovementPosition(_deltaTime);
			InterpolateAimingAngle(_deltaTime);

			// While enabled and a target exists, the triangle is rebuilt every frame. It points
			// from the target to two corners beside the source, is flattened to Y 0.01, and is
			// blue for offense and red otherwise.
			if (View.DisplayAttackTriangle)
			{
				if (m_CombatEntity != null && m_CombatEntity.CurrentTarget != null && !View.IsHeadquartersDestroyed)
				{
					if (m_AttackTriangle != null)
					{
						m_AttackTriangle.SetDrawable(null);
						m_AttackTriangle.RemoveFromScene();

						if (m_AttackTriangleMesh != null)
							m_AttackTriangleMesh.Dispose();
					}

					Color color = m_CombatEntity.MDUnit.Side == ECombatSide.Offense
						? Color.Blue
						: Color.Red;

					SyraLin.Math.Vector3 target = View.ConvertSimulationPositionToWorldPosition(m_CombatEntity.CurrentTarget.Center);
					SyraLin.Math.Vector3 source = View.ConvertSimulationPositionToWorldPosition(m_CombatEntity.Center);
					SyraLin.Math.Vector3 direction = source - target;

					// Perpendicular to the horizontal aim line. For a source at (0,0,0) and target
					// at (0,0,10), direction normalizes to (0,0,-1) and the perpendicular is
					// (±1,0,0), giving corners at ±fOffset on X.
					SyraLin.Math.Vector3 perpendicular = SyraLin.Math.Vector3.Cross(direction.Normalized, new SyraLin.Math.Vector3(0, 1, 0));
					// The base is 1 wide on each side when the target's category equals
					// TargetUnitCategory and 0.5 otherwise.
					bool bIsAirAggro = m_CombatEntity.CurrentTarget.MDUnit.UnitCategory == m_CombatEntity.MDUnit.TargetUnitCategory;
					float fOffset = bIsAirAggro ? 1f : 0.5f;

					SyraLin.Math.Vector3 corner1 = source + perpendicular*fOffset;
					SyraLin.Math.Vector3 corner2 = source + perpendicular*-fOffset;
					target.Y = 0.01f;
					corner1.Y = 0.01f;
					corner2.Y = 0.01f;

					m_AttackTriangleMesh = Application.Instance.GetTriangle(color, new Vector3[] { target, corner1, corner2 });
					m_AttackTriangle = new DrawableNode(View.Scene, m_AttackTriangleMesh);
				}
				else if (m_CombatEntity != null && m_CombatEntity.CurrentTarget == null && m_AttackTriangle != null)
				{
					m_AttackTriangle.SetDrawable(null);
					m_AttackTriangle.RemoveFromScene();

					if (m_AttackTriangleMesh != null)
						m_AttackTriangleMesh.Dispose();
				}
			}
			else
			{
				if (m_AttackTriangle != null)
				{
					m_AttackTriangle.SetDrawable(null);
					m_AttackTriangle.RemoveFromScene();
					m_AttackTriangle = null;

					if (m_AttackTriangleMesh != null)
						m_AttackTriangleMesh.Dispose();
					m_AttackTriangleMesh = null;
				}
			}
		}

		/// <summary>
		/// Uses _deltaTime as the blend factor between current and projected, plus the remaining
		/// share of the catch-up difference. Example: current (0,0,0), projected (10,0,0),
		/// difference (-2,0,0), t=0.25 gives 2.5 - 1.5 = (1,0,0). At t=1 the result lands on
		/// projected.
		/// </summary>
		protected virtual void InterpolateMovementPosition(float _deltaTime)
		{
			if (!m_bCanMove || m_CombatEntityPositionInterpolated == m_CombatEntityPositionProjected)
				return;

			m_CombatEntityPositionInterpolated = SyraLin.Math.Vector3.Lerp(m_CombatEntityPosition, m_CombatEntityPositionProjected, _deltaTime)
				+ m_CombatEntityPositionDifference*(1f - _deltaTime);
			this.SetPosition(m_CombatEntityPositionInterpolated);
		}

		/// <summary>
		/// Same blend for the aiming angle, in degrees. It is skipped once AimingAngle equals the
		/// projected angle exactly.
		/// </summary>
		protected virtual void InterpolateAimingAngle(float _deltaTime)
		{
			if(AimingAngle == m_fCombatEntityAimingAngleProjected)
				return;

			AimingAngle = MathTools.Lerp(m_fCombatEntityAimingAngle, m_fCombatEntityAimingAngleProjected, _deltaTime)
				+ m_fCombatEntityAimingAngleDifference*(1f - _deltaTime);
		}

		/// <summary>
		/// Resolves an impact node in three tiers. First comes the mesh impact locator nearest to
		/// _sourcePosition. Without impact locators, it uses the nearest "stc_impact" local locator
		/// placed at a fixed world position. The fallback is a node on GridNode. _link is set only
		/// in the first tier.
		/// </summary>
		public virtual Node GetNearestImpactNode(SyraLin.Math.Vector3 _sourcePosition, out INodeLink _link)
		{
			_link = null;
			if (MDMeshInfo != null && MDMeshInfo.Locators != null)
			{
				List<uint> impactLocators = MDMeshInfo.Locators.Impact;
				if (impactLocators != null && impactLocators.Count > 0)
				{
					_link = LocatorNodeLink.GetNearestLocator(_sourcePosition, MeshNode, impactLocators);
					if (_link != null)
					{
						return new SyraLin.Draw.Node(View.Scene, _link, true);
					}
				}
				else
				{
					SyraLin.Math.Vector3 nearestLocator = SyraLin.Math.Vector3.Zero;
					float sqrDistMax = float.MaxValue;
					SyraLin.Math.Vector3 localPos;
					float sqrDist;
					foreach (MDLocalLocator locator in m_StaticImpactLocator)
					{
						localPos = locator.Position.ToVector3();
						sqrDist = SyraLin.Math.Vector3.DistanceSquared(_sourcePosition, PositionWorld + localPos);
						if (sqrDist < sqrDistMax)
						{
							sqrDistMax = sqrDist;
							nearestLocator = localPos;
						}
					}

					// Zero marks "none found", so a locator sitting exactly at the local origin
					// also falls through to the GridNode node.
					if (nearestLocator != SyraLin.Math.Vector3.Zero)
					{
						SyraLin.Draw.Node nodeImpact = new SyraLin.Draw.Node(View.Scene, null, true);
						nodeImpact.SetLocalCoordinates(new CoordinateSystem(SyraLin.Math.Matrix.FromTranslation(PositionWorld + nearestLocator)));
						return nodeImpact;
					}
				}
			}

			return new SyraLin.Draw.Node(View.Scene, new DefaultNodeLink(GridNode), true);
		}

		public virtual void HideUpgrade()
		{
			List<uint> Upgrades = MDMeshInfo.Locators.Upgrade;
			foreach (uint upgrade in Upgrades)
				HideLocator(upgrade);
		}
		
		/// <summary>
		/// Attackers use the view's attacker asset type and everyone else the defender's. The mesh
		/// state comes from the hitpoint ratio, and the mesh from level, type, state and variant.
		/// </summary>
		protected virtual MDMeshInfo GetMeshInfo()
		{
			MDUnit mdUnit = m_CombatEntity.MDUnit;
			EAssetType eAssetType = m_CombatEntity.MDUnit.Side == ECombatSide.Offense ? View.AssetTypeAttacker : View.AssetTypeDefender;
			EMeshState eMeshState = MDAssetReference.GetMeshState(m_CombatEntity.HitpointsCurrent/m_CombatEntity.HitpointsMax);
			return mdUnit.GetMesh(m_CombatEntity.Level, eAssetType, eMeshState, AssetSetIndex);
		}

		/// <summary>
		/// Switches every existing damaged effect to Perform or Prepare, keeping GetHitPointsRatio
		/// as its controlling value.
		/// </summary>
		public virtual void SetIsHitbyPreferredTarget(bool _b)
		{
			m_bIsHitByPreferredTarget = _b;

			foreach (VisEffect effect in m_EffectsDamaged)
			{
				if (_b)
					effect.PlayPhaseControlled(CRCs.Effect.PhasePerform, GetHitPointsRatio);
				else
					effect.PlayPhaseControlled(CRCs.Effect.PhasePrepare, GetHitPointsRatio);
			}
		}

		/// <summary>
		/// Clears muzzle flashes and the attack triangle; PrepareDie and DisposeVisuals both use
		/// it.
		/// </summary>
		public void RemoveShootingAnimations()
		{
			foreach (VisEffect effect in m_EffectsMuzzleFlash)
				effect.Dispose();
			m_EffectsMuzzleFlash.Clear();

			if (m_AttackTriangle != null)
			{
				m_AttackTriangle.SetDrawable(null);
				m_AttackTriangle.RemoveFromScene();
				m_AttackTriangle = null;

				if (m_AttackTriangleMesh != null)
					m_AttackTriangleMesh.Dispose();
				m_AttackTriangleMesh = null;
			}
		}

		public virtual void StopAllSounds()
		{

		}

		/// <summary>
		/// No effect before the blend tree exists or after disposal.
		/// </summary>
		public void PlayAttackAnimationOnce()
		{
			if (m_AnimationAttack == null || IsDisposed)
				return;

			m_AnimationAttack.PlayOnce();
		}

		public virtual void PlayHitAnimationOnce()
		{
			if (m_AnimationHit == null || IsDisposed)
				return;

			m_AnimationHit.PlayOnce();
		}

		/// <summary>
		/// Only weapons with a negative projectile IntMovementSpeed loop. Muzzle effects are
		/// created only when none exist, one per muzzle node, and only the first one gets the
		/// firing sound. The impact loop goes to the current target's view entity; for a formation
		/// it goes to the member nearest this unit. This needs a current target with a view entity.
		/// </summary>
		private void CreateLoopFireEffect()
		{
			VisEffect muzzleEffect;
			if (m_CombatEntity.MDUnit.Weapon != null && m_CombatEntity.MDUnit.Weapon.Projectile.IntMovementSpeed < 0)
			{
				if (m_EffectsMuzzleFlash.Count == 0)
				{
					string fireEffect = MDMeshInfoCombat.Weapon.MuzzleFlashEffect;
					bool bSingle = true;
					foreach (var muzzle in m_MuzzleNodes.Values)
					{
						muzzleEffect = new VisEffect(View.Scene, View.SoundScene, fireEffect, new List<Node> { muzzle }, GetSortOrderBaseEffect(ECombatEffectSortOrder.Muzzle), false);

						SyraLin.Sound.Identifier soundIdentifier = SyraLin.Sound.Identifier.Invalid;

						if (bSingle)
						{
							soundIdentifier = AudioEvents.GetIdentifier(MDMeshInfoCombat.Weapon.MuzzleFlashSound);
							bSingle = false;
						}

						muzzleEffect.SetEffectParameter(CRCs.SoundNode, Crc32.FromString("Id"),
														VisEffect.EParameterType.SoundIdentifier, soundIdentifier);

						muzzleEffect.SchedulePhase(CRCs.Effect.PhasePrepare, int.MaxValue, 0, 0);
						m_EffectsMuzzleFlash.Add(muzzleEffect);
					}
				}

				string impactEffect = MDMeshInfoCombat.Weapon.ImpactEffect;

				VisEntity targetEntityView = View.GetEntityById(CombatEntity.CurrentTarget.SceneId);

				switch (targetEntityView.Type)
				{
					case EEntityType.Resource:
					case EEntityType.Projectile:
						break;
					case EEntityType.UnitFormation:
						VisUnit nearestUnit = (targetEntityView as VisUnitFormation).GetNearestUnit(PositionWorld);
						if (nearestUnit != null)
							View.AddImpactLoopEffect(impactEffect, this, nearestUnit);
						break;
					case EEntityType.Unit:
					case EEntityType.Wall:
						View.AddImpactLoopEffect(impactEffect, this, targetEntityView as VisUnit);
						break;
				}
			}
		}

		/// <summary>
		/// One-shot flash on a single muzzle locator. Unknown locators or an empty effect name add
		/// nothing, and the effect disposes itself and leaves the list when done.
		/// </summary>
		public void AddMuzzleFlashEffect(MDUnit _targetMDUnit, uint _locator)
		{
			if (CombatEntity == null || _targetMDUnit == null)
				return;

			string fireEffect = MDMeshInfoCombat.Weapon.MuzzleFlashEffect;

			if (!string.IsNullOrEmpty(fireEffect))
			{
				Node locatorNode;

				if (m_MuzzleNodes.TryGetValue(_locator, out locatorNode))
				{
					VisEffect effect = new VisEffect(View.Scene, View.SoundScene, fireEffect,
						new List<Node> { locatorNode }, GetSortOrderBaseEffect(ECombatEffectSortOrder.Muzzle), false);

					effect.SetEffectParameter(CRCs.SoundNode, Crc32.FromString("Id"), VisEffect.EParameterType.SoundIdentifier,
						AudioEvents.GetIdentifier(MDMeshInfoCombat.Weapon.MuzzleFlashSound));

					effect.PlayPhase(CRCs.Effect.PhasePrepare, 0, 0, _bIsRollback =>
					{
						effect.Dispose();
						m_EffectsMuzzleFlash.Remove(effect);
					});
					m_EffectsMuzzleFlash.Add(effect);
				}
			}
		}

		public void AddBuffedEffect()
		{
			// The version flag picks the legacy variant that attaches to GridNode; otherwise the
			// effect follows MeshNode. Either way only one buffed effect exists, and formation
			// units get none.
			if (Version.UseOldVersion)
			{
				AddBuffedEffectLegacy();
			}
			else
			{
				if (m_EffectBuffed == null && !m_IsFormationUnit)
				{
		            m_EffectBuffed = new VisEffect(View.Scene, View.SoundScene, m_CombatEntity.MDUnit.Visuals.Effects.BuffedEffect, new List<Node> {MeshNode}, GetSortOrderBaseEffect(ECombatEffectSortOrder.Buffs), false);
                               m_EffectBuffed.PlayPhase(CRCs.Effect.PhasePrepare, 0, 0, _bIsRollback => {});   
				}
			}
		}

		public void AddBuffedEffectLegacy()
		{
			if (m_EffectBuffed == null && !m_IsFormationUnit)
			{
				m_EffectBuffed = new VisEffect(View.Scene, View.SoundScene, m_CombatEntity.MDUnit.Visuals.Effects.BuffedEffect, new List<Node> {GridNode}, GetSortOrderBaseEffect(ECombatEffectSortOrder.Buffs), false);
				m_EffectBuffed.PlayPhase(CRCs.Effect.PhasePrepare, 0, 0, _bIsRollback => {});
			}
		}

		/// <summary>
		/// Only one heal effect plays at a time. Its completion clears the field so the next heal
		/// can play.
		/// </summary>
		public void AddHealEffect()
		{
			if (m_EffectHeal == null)
			{
				MDCombatShapeEffects shapeMDData = MDMain.Instance.Combat.EffectsShape.GetByKey(Shape);
				m_EffectHeal = new VisEffect(View.Scene, View.SoundScene, shapeMDData.Heal, new List<Node> { GridNode }, GetSortOrderBaseEffect(ECombatEffectSortOrder.Explosion), false);
				m_EffectHeal.PlayPhase(CRCs.Effect.PhasePrepare, 0, 0, _bIsRollback =>
																	   {
																			m_EffectHeal.Dispose();
																		   	m_EffectHeal = null;
																	   });
			}
		}

		/// <summary>
		/// Replaces all bursts. With burst behaviour data, each burst gets its own locators and the
		/// shared reload time; otherwise one burst covers all muzzle locators with a reload time of
		/// 0.
		/// </summary>
		private void CreateProjectiles()
		{
			DestroyProjectiles();

			if (MDMeshInfoCombat.Weapon.Behaviour != null)
			{
				for (int i = 0; i < MDMeshInfoCombat.Weapon.Behaviour.Bursts.Count; i++)
				{
					m_ProjectileBurstManager.AddBurst(this, MDMeshInfoCombat.Weapon.Behaviour.Bursts[i].Locators, MDMeshInfoCombat.Weapon.Behaviour.ReloadTime);
				}
			}
			else
			{
				m_ProjectileBurstManager.AddBurst(this, MDMeshInfo.Locators.Muzzle, 0f);
			}
		}

		private void DestroyProjectiles()
		{
			m_ProjectileBurstManager.Clear();
		}

		/// <summary>
		/// Random behaviour picks among loaded bursts; otherwise bursts are taken round robin.
		/// </summary>
		public List<VisProjectile> GetProjectileBurst()
		{
			if (this.MDMeshInfoCombat.Weapon.Behaviour != null)
			{
				if (this.MDMeshInfoCombat.Weapon.Behaviour.Random)
					return m_ProjectileBurstManager.GetNextProjectileBurstRandom(RNDInt);
				else
					return m_ProjectileBurstManager.GetNextProjectileBurst();
			}
			else
			{
				return m_ProjectileBurstManager.GetNextProjectileBurst();
			}
		}

		/// <summary>
		/// Picks a variant that differs from same-type neighbours one grid step away on ±X and ±Z.
		/// A grid-seeded random value modulo the set count is kept if no neighbour exists, if it is
		/// still free, or if every index is taken. Otherwise the lowest free index wins. Example: 3
		/// sets, random 1, left uses 1 and top uses 0, leaving {2}, so 2 is returned.
		/// </summary>
		private int CalculateAssetSetIndex(CombatView _view, MDUnit _mdUnit, SyraLin.Math.Vector3 _positionWorld)
		{
			VisUnit nearestUnitLeft = _view.GetUnitByPosition(_positionWorld + (new SyraLin.Math.Vector3(-1, 0, 0)*_view.GridResolution));
			if (nearestUnitLeft != null && nearestUnitLeft.MDUnit != _mdUnit)
				nearestUnitLeft = null;

			VisUnit nearestUnitRight = _view.GetUnitByPosition(_positionWorld + (new SyraLin.Math.Vector3(1, 0, 0)*_view.GridResolution));
			if (nearestUnitRight != null && nearestUnitRight.MDUnit != _mdUnit)
				nearestUnitRight = null;

			VisUnit nearestUnitTop = _view.GetUnitByPosition(_positionWorld + (new SyraLin.Math.Vector3(0, 0, 1)*_view.GridResolution));
			if (nearestUnitTop != null && nearestUnitTop.MDUnit != _mdUnit)
				nearestUnitTop = null;

			VisUnit nearestUnitBottom = _view.GetUnitByPosition(_positionWorld + (new SyraLin.Math.Vector3(0, 0, -1)*_view.GridResolution));
			if (nearestUnitBottom != null && nearestUnitBottom.MDUnit != _mdUnit)
				nearestUnitBottom = null;


			// Grid Y is negated before the random lookup.
			IntVector2 gridPosition = _view.ConvertToGridPosition(_positionWorld)*new IntVector2(1, -1);
			int iRnd = _view.GetRandomGridValue(gridPosition)%_mdUnit.Visuals.AssetSets.Count;

			if (nearestUnitLeft == null && nearestUnitRight == null && nearestUnitTop == null && nearestUnitBottom == null)
				return iRnd;

			List<int> lstRemaining = new List<int>();
			for (int i = 0; i < _mdUnit.Visuals.AssetSets.Count; i++ )
				lstRemaining.Add(i);

			if (nearestUnitLeft != null)
				lstRemaining.Remove(nearestUnitLeft.AssetSetIndex);

			if (nearestUnitRight != null)
				lstRemaining.Remove(nearestUnitRight.AssetSetIndex);

			if (nearestUnitTop != null)
				lstRemaining.Remove(nearestUnitTop.AssetSetIndex);

			if (nearestUnitBottom != null)
				lstRemaining.Remove(nearestUnitBottom.AssetSetIndex);

			if(lstRemaining.Contains(iRnd) || lstRemaining.Count == 0)
				return iRnd;

			return lstRemaining[0];
		}

		/// <summary>
		/// Assigns through the property, so a changed index reloads the mesh.
		/// </summary>
		public virtual void CalculateAssetSetIndex()
		{
			AssetSetIndex = CalculateAssetSetIndex(View, MDUnit, PositionWorld);
		}
		#endregion


		#region Animation
		/// <summary>
		/// Turns the aim into a 0..1 yaw control. The angle is normalized to 0..360, the default
		/// aim is added, and the sum is taken modulo 360. Full-turn turrets map linearly, with
		/// defense shifted by 180 plus AimingAngleOffset. Limited turrets use half-ranges: for
		/// defense, 135 gives (135-90)/90/2 = 0.25. Values outside the listed ranges return 0.
		/// </summary>
		protected virtual float GetAnimationTurretYawValue()
		{
			float dd =  AimingAngle < 0.0f ? 360.0f + AimingAngle : AimingAngle;
			dd += View.ConvertSimulationAngle(CombatEntity.DefaultAimingAngle);
			dd = dd % 360;

			if (MDMeshInfo.CanRotate360)
			{
				if (CombatEntity.MDUnit.Side == ECombatSide.Defense)
					return ((dd + 180.0f + AimingAngleOffset) % 360.0f) / 360.0f;

				return (dd % 360.0f) / 360.0f;
			}
			else
			{
				if(CombatEntity.MDUnit.Side == ECombatSide.Defense)
				{
					if (dd >= 90 && dd <= 180)
						return ((dd - 90) / 90 / 2);

					if (dd >= 180 && dd <= 270)
						return (0.5f + ((dd - 180) / 90 / 2));

					if (dd >= 270 && dd < 360)
						return 1;

					if (dd >= 0 && dd < 90)
						return 0;
				}
				else if (CombatEntity.MDUnit.Side == ECombatSide.Offense)
				{
					if (dd >= 0 && dd <= 90)
						return  0.5f + (dd / 90 / 2);

					if (dd >= 270 && dd <= 360)
						return ((dd - 270) / 90 / 2);

					if (dd >= 180 && dd < 270)
						return 0;

					if (dd >= 90 && dd < 180)
						return  1;
				}
			}

			return 0;
		}

		protected virtual float GetAnimationTurretPitchValue()
		{
			return 0;
		}

		/// <summary>
		/// Returns 0 while moving and the headquarters stands, otherwise 1.
		/// </summary>
		protected virtual float GetShowMoveAnimation()
		{
			return (m_bMoveStarted && !View.IsHeadquartersDestroyed)
				? 0
				: 1;
		}

		/// <summary>
		/// Walk phase for ground units, from world position modulo 0.8 grid cells: defense uses X,
		/// others Z. Example: grid X 10, offset 0.5, X 23 gives (5+23) % 8 = 4, so 4/8 = 0.5.
		/// </summary>
		protected virtual float GetMoveAnimationValue()
		{
			if (m_bMoveStarted && !View.IsHeadquartersDestroyed)
			{
				if (m_CombatEntity.MDUnit.Side == ECombatSide.Defense)
				{
					float f2 = View.GridResolution.X*0.8f;
					return ((((View.GridResolution.X*AnimationOffset) + PositionWorld.X) % f2) / f2);
				}

				float f = View.GridResolution.Z*0.8f;
				return 1 - ((((-View.GridResolution.Z*AnimationOffset) + PositionWorld.Z) % f) / -f);
			}

			return 0;
		}

		/// <summary>
		/// Returns 0 while the controller is Pending. Offense acts until the headquarters falls;
		/// others act only with a target or while moving, and only while it stands.
		/// </summary>
		protected virtual float GetShowAction()
		{
			if(View.CombatController.State == Frontend.Data.CombatController.EControllerState.Pending)
				return 0;

			if (CombatEntity.MDUnit.Side == ECombatSide.Offense)
				return View.IsHeadquartersDestroyed ? 0 : 1;

			return (m_CombatEntity.CurrentTarget == null && !m_bMoveStarted) || View.IsHeadquartersDestroyed ? 0 : 1;
		}

		/// <summary>
		/// Cheer only for offense units once the headquarters is destroyed.
		/// </summary>
		protected virtual float GetShowCheer()
		{
			return (m_CombatEntity.MDUnit.Side == ECombatSide.Offense && View.IsHeadquartersDestroyed) ? 1 : 0;
		}

		/// <summary>
		/// Damage share: 0 at full health, 0.75 at 25% health.
		/// </summary>
		protected virtual float GetHitPointsRatio()
		{
			return 1f-((float)m_CombatEntity.HitpointsCurrent/(float)m_CombatEntity.HitpointsMax);
		}

		/// <summary>
		/// Picks the next idle from RND, the System.Random built from the same seed.
		/// </summary>
		private void SwitchIdle()
		{
			m_AnimationSwitchIdle.SetIndex(RND.Next(CRCs.Animation.Idle.Count));
		}
		#endregion


		#region EventHandling
		protected virtual void OnStateChanged(CombatEntity _entity)
		{
			this.UpdateVisuals();
		}

		/// <summary>
		/// Swaps to the mesh for the new health state and updates the HUD for non-formation units.
		/// Below full health, effects are only ever added, starting at the current count.
		/// Max(0.2+damage, 1) is never below 1, so iMax equals the impact locator count: 4 locators
		/// at 90% health still give 4. Full health, or no damaged effect, removes them all.
		/// </summary>
		protected virtual void OnHitpointsChanged(CombatEntity _entity)
		{
			SetMesh(GetMeshInfo());

			float fRatio = (float)m_CombatEntity.HitpointsCurrent/(float)m_CombatEntity.HitpointsMax;

			if (!m_IsFormationUnit)
				View.UI.UpdateBuildingHealthRatio(this, fRatio);
			
			if(fRatio < 1f && m_CombatEntity.MDUnit.Visuals.Effects != null && !string.IsNullOrEmpty(m_CombatEntity.MDUnit.Visuals.Effects.DamagedEffect))
			{
				List<uint> impactLocators = MDMeshInfo.Locators.Impact;
				int iMax = (int)Math.Min(impactLocators.Count * Math.Max((0.2f + (1f - fRatio)), 1f), impactLocators.Count);
				
				for (int i = m_EffectsDamaged.Count; i < iMax; i++)
				{
					SyraLin.Draw.Node nodeImpact = new SyraLin.Draw.Node(View.Scene, new LocatorNodeLink(MeshNode, impactLocators[i]), true);

					VisEffect effectDamaged = new VisEffect(View.Scene, View.SoundScene, m_CombatEntity.MDUnit.Visuals.Effects.DamagedEffect, nodeImpact, 0, false);

					if (m_bIsHitByPreferredTarget) 
						effectDamaged.PlayPhaseControlled(CRCs.Effect.PhasePerform, GetHitPointsRatio);
					else
						effectDamaged.PlayPhaseControlled(CRCs.Effect.PhasePrepare, GetHitPointsRatio);

					m_EffectsDamaged.Add(effectDamaged);
				}
			}
			else
			{
				foreach (VisEffect effect in m_EffectsDamaged)
					effect.Dispose();
				m_EffectsDamaged.Clear();
			}
		}

		protected virtual void OnPositionChanged(CombatEntity _entity)
		{
			// Start and stop are judged against the cached positions before they are replaced;
			// steamrolling moves change neither.
			if (!_entity.IsSteamrolling)
			{
				if (m_CombatEntityPosition == m_CombatEntityPositionProjected && !m_bMoveStarted)
				{
					OnUnitMoveStart();
				}
				else if (_entity.Position == _entity.ProjectedPosition)
				{
					if (m_bMoveStarted)
						OnUnitMoveStop();
				}
			}

			m_CombatEntityPosition = View.ConvertSimulationPositionToWorldPosition(m_CombatEntity.Position);
			m_CombatEntityPositionProjected = View.ConvertSimulationPositionToWorldPosition(m_CombatEntity.ProjectedPosition);
			// Captures how far the drawn position is from the new current one, so the blend starts
			// where the unit is drawn and the unit does not jump.
			m_CombatEntityPositionDifference = m_CombatEntityPositionInterpolated - m_CombatEntityPosition;
		}

		protected virtual void OnAimingAngleChanged(CombatEntity _entity)
		{
			m_fCombatEntityAimingAngle = View.ConvertSimulationAngle(m_CombatEntity.AimingAngle);
			m_fCombatEntityAimingAngleProjected = View.ConvertSimulationAngle(m_CombatEntity.ProjectedAimingAngle);
			// Offset of the drawn angle from the new current angle, reduced modulo 360 and blended
			// out by InterpolateAimingAngle.
			m_fCombatEntityAimingAngleDifference = (AimingAngle - m_fCombatEntityAimingAngle)%360;
		}

		protected virtual void OnUnitMoveStart()
		{
			m_bMoveStarted = true;
		}

		protected virtual void OnUnitMoveStop()
		{
			m_bMoveStarted = false;
		}

		/// <summary>
		/// Any IsFiring change first clears the muzzle flashes. Firing then restarts the loop
		/// effects and loops the attack animation; not firing stops it.
		/// </summary>
		protected virtual void OnIsFiringChanged(CombatEntity _entity)
		{
			foreach (VisEffect effect in m_EffectsMuzzleFlash)
				effect.Dispose();
			m_EffectsMuzzleFlash.Clear();

			if (_entity.IsFiring)
			{
				CreateLoopFireEffect();

				if (m_AnimationAttack != null)
					m_AnimationAttack.Loop(true, int.MaxValue);
			}
			else
			{
				if (m_AnimationAttack != null)
					m_AnimationAttack.Stop();
			}
		}

		/// <summary>
		/// Reward effects are dropped while the headquarters is destroyed.
		/// </summary>
		protected virtual void OnDestructionRewardDispended(CombatEntity _entity, EResourceType _resourceType, long _amount)
		{
			if(!View.IsHeadquartersDestroyed)
				View.AddLootEffect(_resourceType, PositionWorld, _amount);
		}

		/// <summary>
		/// While the headquarters is destroyed, loot is held back and played when the delayed death
		/// fires.
		/// </summary>
		protected virtual void OnLootDispended(CombatEntity _entity, EResourceType _resourceType, long _amount)
		{
			if (!View.IsHeadquartersDestroyed)
				View.AddLootEffect(_resourceType, PositionWorld, _amount);
			else
				m_ExecuteLoot = () => View.AddLootEffect(_resourceType, PositionWorld, _amount);
		}

		protected virtual void OnFiring(CombatEntity _entity)
		{
			PlayAttackAnimationOnce();
		}
		#endregion


		/// <summary>
		/// Hands out loaded bursts. m_CurrentIndex starts at -1, so the first round-robin search
		/// begins at burst 0.
		/// </summary>
		internal class ProjectileBurstManager
		{
			private int m_CurrentIndex;
			private List<ProjectileBurst> m_Burst = new List<ProjectileBurst>();
			private CombatView m_View;

			public ProjectileBurstManager(CombatView _view)
			{
				m_View = _view;
				m_CurrentIndex = -1;
			}

			public void Clear()
			{
				foreach (ProjectileBurst burst in m_Burst)
					burst.Dispose();

				m_Burst.Clear();
			}

			/// <summary>
			/// Reloads bursts whose deadline has passed; loaded bursts have ReloadTime -1 and are
			/// skipped.
			/// </summary>
			public void OnNextFrame(float _deltaTime)
			{
				for (int i = 0; i < m_Burst.Count; i++)
				{
					if (m_Burst[i].ReloadTime > 0 && m_Burst[i].ReloadTime < m_View.Scene.Timer.Time)
						m_Burst[i].Reload();
				}
			}

			public void AddBurst(VisUnit _unit, List<uint> _locators, float _reloadtime)
			{
				ProjectileBurst burst = new ProjectileBurst(m_View, _unit, _locators, _reloadtime);
				burst.Reload();
				m_Burst.Add(burst);
			}

			/// <summary>
			/// Searches after the last burst fired, then wraps from the start up to and including
			/// it. Example: 3 bursts, current 1, burst 2 reloading and burst 0 loaded gives burst
			/// 0. If none is loaded, an empty list is returned and the index is kept.
			/// </summary>
			public List<VisProjectile> GetNextProjectileBurst()
			{
				for (int i = m_CurrentIndex + 1; i < m_Burst.Count; i++)
				{
					if (m_Burst[i].ReloadTime == -1)
					{
						m_CurrentIndex = i;
						return m_Burst[i].GetAllProjectiles();
					}
				}

				for (int i = 0; i <= m_CurrentIndex; i++)
				{
					if (m_Burst[i].ReloadTime == -1)
					{
						m_CurrentIndex = i;
						return m_Burst[i].GetAllProjectiles();
					}
				}
				return new List<VisProjectile>();
			}

			/// <summary>
			/// Picks a random loaded burst. If none is loaded, the one with the earliest deadline
			/// is reloaded at once and fired.
			/// </summary>
			public List<VisProjectile> GetNextProjectileBurstRandom(IntRandom _rnd)
			{
				ProjectileBurst[] bursts = m_Burst.Where(b => b.ReloadTime == -1).ToArray();

				if(bursts.Length == 0)
				{
					ProjectileBurst burst = m_Burst.OrderBy(b => b.ReloadTime).First();
					burst.Reload();
					return burst.GetAllProjectiles();
				}

				int index = _rnd.Next(bursts.Length);
				return bursts[index].GetAllProjectiles();
			}

			/// <summary>
			/// No static state: nothing to clear on a version change.
			/// </summary>
			internal static void VersionChangeReset()
			{
			}
		}

		/// <summary>
		/// m_ReloadTime is the reload duration; the ReloadTime property is either a scene-time
		/// deadline or -1 for loaded.
		/// </summary>
		private class ProjectileBurst
		{
			private List<VisProjectile> m_Projectiles = new List<VisProjectile>();
			private List<uint> m_Locators;
			private VisUnit m_Unit;
			private CombatView m_View;
			
			private float m_ReloadTime;

			public float ReloadTime { get; private set; }

			public ProjectileBurst(CombatView _view, VisUnit _unit, List<uint> _lstLocators, float _reloadTime)
			{
				m_ReloadTime = _reloadTime;
				m_View = _view;
				m_Unit = _unit;
				m_Locators = _lstLocators;
			}

			public void Dispose()
			{
				foreach (VisProjectile projectile in m_Projectiles)
					projectile.Dispose();

				m_Projectiles = null;
				m_Locators = null;
				m_Unit = null;
				m_View = null;
			}

			/// <summary>
			/// Adds one projectile per locator to the held list and marks the burst loaded.
			/// </summary>
			public void Reload()
			{
				foreach (uint u in m_Locators)
				{
					m_Projectiles.Add(new VisProjectile(m_View, m_Unit, u));
				}
				this.ReloadTime = -1;
			}
			
			/// <summary>
			/// Empty unless loaded. Firing starts the reload clock and hands the held list to the
			/// caller, who then owns those projectiles; the burst keeps a fresh empty list.
			/// </summary>
			public List<VisProjectile> GetAllProjectiles()
			{
				if (ReloadTime > -1)
					return new List<VisProjectile>();

				ReloadTime = m_View.Scene.Timer.Time + m_ReloadTime;
				List<VisProjectile> lstProjectile = m_Projectiles;
				m_Projectiles = new List<VisProjectile>();
				
				return lstProjectile;
			}
		}

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
