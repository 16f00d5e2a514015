/*
 * Keeps the combat scene's units, projectiles and effects, and answers placement and range queries
 * about them. AddEntity gives a unit an id from a counter that projectiles and effects also draw
 * from. A unit with no hitpoints goes straight to DestroyedEntities; any other unit is filed by
 * side and mobility and into every grid bag its rectangle covers. MoveEntity has to follow each
 * position change so that the bags stay in step with the unit. The range queries read only the
 * bags under a search rectangle and then filter exactly. CanPlaceUnit tests a candidate spot
 * against the same lists, using cached dummy entities.
 */
namespace SimulationShared.Combat
{
	using System;
	using System.Collections.Generic;
	using SimulationShared.Combat.Math;
	using SimulationShared.Combat.DebugTrace;
	using GameStaticData;
	using SimulationShared;

	public class CombatSceneManager
	{
		#region Events

		public delegate void UnitChangeEventHandler(CombatEntity _entity, EUnitChangeReason _reason);
		public delegate void ProjectileEventHandler(CombatProjectile _projectile);

		/// <summary>
		/// The reason is passed unchanged to UnitAdded and UnitRemoved; in this class only Evacuate
		/// and DestroyEntity choose one themselves, and they pass Evacuated and Destroyed.
		/// </summary>
		public enum EUnitChangeReason
		{
			NoneGiven,
			InitialSetup,
			PlayedOut,
			Destroyed,
			Evacuated
		}

		public event UnitChangeEventHandler UnitAdded;
		void OnUnitAdded(CombatEntity _entity, EUnitChangeReason _reason)
		{
			if (null != UnitAdded)
			{
				UnitAdded(_entity, _reason);
			}
		}

		public event UnitChangeEventHandler UnitRemoved;
		void OnUnitRemoved(CombatEntity _entity, EUnitChangeReason _reason)
		{
			if (null != UnitRemoved)
			{
				UnitRemoved(_entity, _reason);
            }
		}

		public event ProjectileEventHandler ProjectileAdded;
		void OnProjectileAdded(CombatProjectile _projectile)
		{
			if (null != ProjectileAdded)
			{
				ProjectileAdded(_projectile);
			}
		}

		public event Action<CombatEffect> EffectAdded;
		void OnEffectAdded(CombatEffect _effect)
		{
			if (null != EffectAdded)
			{
				EffectAdded(_effect);
			}
		}

		public event Action<CombatEffect> EffectRemoved;
		void OnEffectRemoved(CombatEffect _effect)
		{
			if (null != EffectRemoved)
			{
				EffectRemoved(_effect);
			}
		}
		#endregion

		#region Fields

		/// <summary>
		/// Scene extents in grid cells, which are base-area units divided by GridResolution.
		/// </summary>
		int SceneWidth;
		int SceneHeight;
		int SceneTop;
		int SceneLeft;
		/// <summary>
		/// Flat grid of buckets holding the units whose rectangle overlaps each cell; cell (iX, iY)
		/// lives at index iY * SceneWidth + iX.
		/// </summary>
		HashSet<CombatEntity>[] SceneBags;
		DebugTrace.Tracer m_tracer;

		#endregion

		#region Properties

		public List<CombatEntity> MovingAttacker { get; private set; }
		public List<CombatEntity> MovingDefender { get; private set; }
		public List<CombatEntity> StaticDefender { get; private set; }
        public List<CombatEntity> StaticNeutrals { get; private set; }
		public Dictionary<uint, CombatEntity> AllEntities { get; private set; }
		public List<CombatEntity> EvacuatedAttacker { get; private set; }
		public List<CombatEntity> DestroyedEntities { get; private set; }
		public List<CombatProjectile> Projectiles { get; private set; }
		public List<CombatEffect> Effects { get; private set; }
        /// <summary>
        /// Starts at 1 and is shared by entities, projectiles and effects, so their SceneIds do not
        /// repeat until Clear resets it.
        /// </summary>
        uint SceneIdCounter { get;set; }
		internal CombatSetup Setup { get; private set; }
        /// <summary>
        /// One reusable placement dummy per unit shape, so CanPlaceUnit can test positions without
        /// building a new entity on every call.
        /// </summary>
        Dictionary<ulong, CombatEntity> CollisionTestDummies { get; set; }

		DebugTrace.Tracer Tracer
		{
			set
			{
				m_tracer = value;
			}
		}

		internal HashSet<CombatEntity> AimingAngleChangedEntities { get; private set; }

		#endregion

		#region Constructors

		public CombatSceneManager (CombatSetup _setup, DebugTrace.Tracer _tracer)
		{
			MovingAttacker = new List<CombatEntity> ();
			MovingDefender = new List<CombatEntity> ();
			StaticDefender = new List<CombatEntity>();
			StaticNeutrals = new List<CombatEntity> ();
			AllEntities = new Dictionary<uint, CombatEntity> ();
			EvacuatedAttacker = new List<CombatEntity> ();
			DestroyedEntities = new List<CombatEntity> ();
            Projectiles = new List<CombatProjectile>();
            Effects = new List<CombatEffect>();
            CollisionTestDummies = new Dictionary<ulong, CombatEntity>();
            AimingAngleChangedEntities = new HashSet<CombatEntity>();

            SceneIdCounter = 1;

			// Setup must be assigned before GetBaseArea is called below.
			this.Setup = _setup;
			Tracer = _tracer;

			Rectangle baseArea = Setup.GetBaseArea ();
			SceneWidth = baseArea.Width / GameStaticData.MDMain.Instance.Combat.GridResolution;
			// The two extra rows leave room for row indices at the bottom edge: with
			// GridResolution 10 and a base area 50 high, GetBagIdsFromRect can yield row 5, and
			// SceneHeight is 7.
			SceneHeight = baseArea.Height / GameStaticData.MDMain.Instance.Combat.GridResolution + (2);
			SceneTop = baseArea.Top / GameStaticData.MDMain.Instance.Combat.GridResolution;
			SceneLeft = baseArea.Left / GameStaticData.MDMain.Instance.Combat.GridResolution;
			// The array also spans the cells from 0 up to the base area's top-left offset, so a
			// raw cell index can be used without subtracting SceneLeft or SceneTop.
			SceneBags = new HashSet<CombatEntity>[(SceneWidth + SceneLeft) * (SceneHeight + SceneTop)];
			for (int i = 0; i < SceneBags.Length; ++i)
			{
				SceneBags [i] = new HashSet<CombatEntity> ();
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Empties every collection and bag but keeps the bag array and the cached placement
		/// dummies in CollisionTestDummies.
		/// </summary>
		public void Clear()
		{
			MovingAttacker.Clear ();
			MovingDefender.Clear ();
			StaticDefender.Clear();
            StaticNeutrals.Clear();
			AllEntities.Clear ();
			EvacuatedAttacker.Clear ();
			DestroyedEntities.Clear ();
            Projectiles.Clear();
            Effects.Clear();
            AimingAngleChangedEntities.Clear();

            SceneIdCounter = 1;

            foreach (HashSet<CombatEntity> ceBag in SceneBags)
            {
                ceBag.Clear();
            }
		}

		// call it only for a global access the SceneId (e.g. for DeployWave event of CombatLogLocal)
		// to make the correct registering of all units the CombatSceneManager.AddEntity must be used
		// otherwise flow control code must be used
		internal void RegisterEntity(CombatEntity _entity)
		{
			// The flag stops AddEntity from handing out a second id to an entity that was already
			// registered.
			_entity.IsRegisteredWithScene = true;
			_entity.SceneId = SceneIdCounter++;
		}
		
		public CombatEntity AddEntity(CombatEntity _entity, EUnitChangeReason _reason)
		{
			if (!_entity.IsRegisteredWithScene)
			{
				RegisterEntity(_entity);
			}
			// A unit added with no hitpoints is never put into AllEntities or the bags, yet
			// listeners still get UnitAdded.
			if (_entity.HitpointsCurrent <= 0)
			{
				return AddDestroyedEntity(_entity, _reason);
			}
			// Dictionary.Add throws if an entity with this SceneId is already present, for example
			// when the same entity is added twice.
			AllEntities.Add (_entity.SceneId, _entity);
			if (_entity.MDUnit.Side == ECombatSide.Offense)
			{
				MovingAttacker.Add(_entity);
			}
			else if (_entity.MDUnit.Side == ECombatSide.Defense)
			{
				if (!_entity.MDUnit.CanMove)
				{
					StaticDefender.Add (_entity);
				}
				else
				{
					MovingDefender.Add (_entity);
				}
			}
			else
			{
                // neutral static defender
                StaticNeutrals.Add (_entity);
			}

			// Listeners are notified only after the unit is in its list and its bags, so queries
			// made from a handler already find it.
			AddEntityToBags (_entity);
			OnUnitAdded(_entity, _reason);
			return _entity;
		}

        CombatEntity AddDestroyedEntity(CombatEntity _entity, EUnitChangeReason _reason)
		{
			// Only calls Destroy on an entity that is not yet in the Destroyed state.
			if (_entity.State != CombatEntity.EUnitState.Destroyed)
			{
				_entity.Destroy();
			}
			DestroyedEntities.Add (_entity);
			OnUnitAdded(_entity, _reason);
			return _entity;
		}

		/// <summary>
		/// Relies on SceneBagIds still naming the bags chosen at the last add or move; call it
		/// after every change to the unit's rectangle.
		/// </summary>
		public void MoveEntity(CombatEntity _entity)
		{
			RemoveEntityFromBags (_entity);
			AddEntityToBags (_entity);
		}

		void RemoveEntityFromBags(CombatEntity _entity)
		{
			foreach (int iBag in _entity.SceneBagIds)
			{
				SceneBags [iBag].Remove (_entity);
			}
		}

		void AddEntityToBags(CombatEntity _entity)
		{
			// SceneBagIds is the only record RemoveEntityFromBags uses, so it must be rebuilt to
			// match the bags filled here.
			_entity.SceneBagIds.Clear ();
			IEnumerable<int> bagIds = GetBagIdsFromRect (_entity.Top, _entity.Left, _entity.Bottom, _entity.Right);
			foreach(int iBag in bagIds)
			{
				SceneBags [iBag].Add (_entity);
				_entity.SceneBagIds.Add (iBag);
			}
		}

		// checks and clamps the given rectangle to the scene rectangle to ensure, that only valid Bags will be added
		IEnumerable<int> GetBagIdsFromRect(int _iTop, int _iLeft, int _iBottom, int _iRight)
		{
			Rectangle baseArea = Setup.GetBaseArea();

			// Left and top are clamped up to the base area, while right and bottom are clamped
			// down and made exclusive by the -1. With GridResolution 10, Left 5 and Right 20 give
			// columns 0 through 1, since 19 / 10 = 1.
			int clampedLeft = (System.Math.Max (baseArea.Left, _iLeft) / GameStaticData.MDMain.Instance.Combat.GridResolution);
			int clampedTop = (System.Math.Max (baseArea.Top, _iTop) / GameStaticData.MDMain.Instance.Combat.GridResolution);
			int clampedBottom = System.Math.Min (baseArea.Bottom, _iBottom - 1) / GameStaticData.MDMain.Instance.Combat.GridResolution;
			int clampedRight = System.Math.Min (baseArea.Right, _iRight - 1) / GameStaticData.MDMain.Instance.Combat.GridResolution;


			// When the clamped bounds cross, nothing is yielded. The method is an iterator, so the
			// base area is read again each time the result is enumerated.
			for (int iX = clampedLeft; iX <= clampedRight; ++iX) {
				for (int iY = clampedTop; iY <= clampedBottom; ++iY) {
					int iBag = (iY * SceneWidth) + iX;
					yield return iBag;
				}
			}
		}
		
		/// <summary>
		/// Returns false, with no list changes and no event, when the entity is not in AllEntities,
		/// for instance when it was already removed or was added as destroyed.
		/// </summary>
		bool RemoveEntity(CombatEntity _entity, EUnitChangeReason _reason)
		{
			if (AllEntities.Remove (_entity.SceneId))
			{
				// Repeats the side and CanMove tests from AddEntity so that the unit is taken out
				// of the same list it was put in.
				if (_entity.MDUnit.Side == ECombatSide.Offense)
				{
					MovingAttacker.Remove (_entity);
				}
				else if (_entity.MDUnit.Side == ECombatSide.Defense)
				{
					if (!_entity.MDUnit.CanMove)
					{
						StaticDefender.Remove (_entity);
					}
					else
					{
						MovingDefender.Remove (_entity);
					}
				}
				else
				{
					StaticNeutrals.Remove (_entity);
				}

				RemoveEntityFromBags (_entity);
				OnUnitRemoved (_entity, _reason);
				return true;
			}
			return false;
		}

		public void AddProjectile(CombatProjectile _projectile)
		{
			// Takes its id from the same counter as entities.
			_projectile.SceneId = SceneIdCounter++;
			Projectiles.Add(_projectile);
            OnProjectileAdded(_projectile);
		}

		public void RemoveProjectile(CombatProjectile _projectile)
		{
			Projectiles.Remove (_projectile);
		}

		public void AddEffect(CombatEffect _effect)
		{
			_effect.SceneId = SceneIdCounter++;
			// Gives the effect a back-reference to this manager.
			_effect.SceneManager = this;
			Effects.Add (_effect);
			OnEffectAdded(_effect);
		}

		public void RemoveEffect(CombatEffect _effect)
		{
			Effects.Remove (_effect);
			OnEffectRemoved (_effect);
		}

		public void Evacuate(CombatEntity _entity)
		{
			// Only attackers can be evacuated; other sides are ignored without any change.
			if (_entity.MDUnit.Side != ECombatSide.Offense)
			{
				return;
			}
			if (RemoveEntity (_entity, EUnitChangeReason.Evacuated))
			{
				EvacuatedAttacker.Add (_entity);
			}
		}

		public void DestroyEntity(CombatEntity _entity)
		{
			// Destroy runs even for an entity that is not in the scene, but only an entity
			// actually removed from AllEntities is added to DestroyedEntities.
			if (_entity.State != CombatEntity.EUnitState.Destroyed)
			{
				_entity.Destroy();
			}
			if (RemoveEntity (_entity, EUnitChangeReason.Destroyed))
			{
				DestroyedEntities.Add (_entity);
			}
		}

		public bool CanPlaceUnit(int _posX, int _posY, int _mdUnitId, bool _useUnitCenter)
        {
			// An unknown unit type cannot be placed.
			MDUnit mdUnit = MDMain.Instance.Units.GetByKey ((EUnitType)_mdUnitId);
			if(null == mdUnit)
			{
				return false;
			}
            // check if new unit is inside base area
			Rectangle baseRect = Setup.GetBaseArea();
            if(!baseRect.Intersects(_posX + 1, _posY))
            {
                return false;
            }
            // check for a minimum Y value around 1-2cm ~= 2times grid resolution
            if(_posY < baseRect.Top + 2 * MDMain.Instance.Combat.GridResolution)
            {
                return false;
            }

            // check if placed unit would overlap another unit
			CombatEntity placedEntity;
			// The cached dummy is rebuilt when its shape matches but its MDUnit is a different
			// one; otherwise only its position is moved.
			if (!CollisionTestDummies.TryGetValue (mdUnit.ShapeKey, out placedEntity) || placedEntity.MDUnit != mdUnit)
			{
				placedEntity = new CombatEntity (null, mdUnit, new FixedPointVector2 (_posX, _posY), CombatEntity.EUnitState.Active, null);
				CollisionTestDummies[mdUnit.ShapeKey] = placedEntity;
			}
			else
			{
				placedEntity.Position.X = _posX;
				placedEntity.Position.Y = _posY;
			}

			// Attackers block by plain shape overlap on the same layer; the state of the existing
			// attacker is not checked.
			foreach (CombatEntity existingUnit in MovingAttacker)
			{
				if(existingUnit.MDUnit.PlacementLayer != mdUnit.PlacementLayer)
				{
					continue;
				}
				if (existingUnit.Intersects (placedEntity))
				{
					return false;
				}
            }
            
			// Defenders and neutrals block through their placement-blocker zones instead of their
			// own shapes.
			foreach (CombatEntity existingUnit in StaticDefender)
			{
                if(IsPlacementBlocked(placedEntity, existingUnit, _useUnitCenter))
                {
                    return false;
                }
			}

			foreach(CombatEntity existingUnit in MovingDefender)
			{
                if(IsPlacementBlocked(placedEntity, existingUnit, _useUnitCenter))
                {
                    return false;
                }
			}

			foreach (CombatEntity existingUnit in StaticNeutrals)
			{
				if(IsPlacementBlocked(placedEntity, existingUnit, _useUnitCenter))
				{
					return false;
				}
			}

			return true;
        }

        /// <summary>
        /// Returns true when the existing unit's blocker zone covers the placed unit. The zone is a
        /// band IntBlockWidth to each side of the unit's center X. Everywhere up to its center Y
        /// the band blocks outright. Between that point and center Y plus IntBlockHeight, the band
        /// is rounded off by a circle.
        /// </summary>
        bool IsPlacementBlocked(CombatEntity _placedUnit, CombatEntity _existingUnit, bool _useUnitCenter)
        {
			// Units passable by the placing side never block it; a defense placement uses the
			// defense flag and every other side uses the offense flag.
			EUnitFlag eImpassableFlag = EUnitFlag.PassableByOffense;
			if (_placedUnit.MDUnit.Side == ECombatSide.Defense)
			{
				eImpassableFlag = EUnitFlag.PassableByDefense;
			}
			// Inactive units, other layers, and blockers that are missing or have zero radius
			// never block.
			if (_existingUnit.State != CombatEntity.EUnitState.Active || 
				_existingUnit.MDUnit.PlacementLayer != _placedUnit.MDUnit.PlacementLayer || 
				_existingUnit.MDUnit.Flags.HasFlag(eImpassableFlag) ||
				_existingUnit.MDUnit.PlacementBlocker == null ||
				_existingUnit.MDUnit.PlacementBlocker.Reference == null ||
				_existingUnit.MDUnit.PlacementBlocker.Reference.IntBlockRadius == 0)
			{
				return false;
			}

            // check with placement blocking for defense defenders
            FixedPointVector2 vecPlacedCenter = (_useUnitCenter) ? _placedUnit.Center : _placedUnit.Position;
            // simple check by x/y rectangle access
			if(vecPlacedCenter.Y > _existingUnit.Center.Y + _existingUnit.MDUnit.PlacementBlocker.Reference.IntBlockHeight)
            {
                return false;
            }
			if(System.Math.Abs(vecPlacedCenter.X - _existingUnit.Center.X) >= _existingUnit.MDUnit.PlacementBlocker.Reference.IntBlockWidth)
            {
                return false;
            }
            if(vecPlacedCenter.Y <= _existingUnit.Center.Y)
            {
                return true;
            }

            int intRadiusBlockingShape = (int)_existingUnit.MDUnit.PlacementBlocker.Reference.IntBlockRadius;

			// for X Y it should usually be the same as the entity position value, but we use Center for consistency
            FixedPointVector2 vecCircleCenter = new FixedPointVector2(_existingUnit.Center);
			// The circle center is moved so that the circle ends exactly at the height limit:
			// center Y 100, IntBlockHeight 30 and radius 50 give a circle center at Y 80 that
			// reaches Y 130.
			vecCircleCenter.Y -= (int)(intRadiusBlockingShape - _existingUnit.MDUnit.PlacementBlocker.Reference.IntBlockHeight);
            Circle placementBlockingCircle = new Circle(vecCircleCenter, intRadiusBlockingShape);

            // In center mode only the placed unit's center point is tested; otherwise its whole
            // shape is tested against the circle.
            if (_useUnitCenter)
            {
                if(placementBlockingCircle.Intersects(_placedUnit.Center)) { return true; }
            }
            else
            {
                if (_placedUnit.Intersects(placementBlockingCircle)) { return true; }
            }

            return false;
        }


		/// <summary>
		/// Null filters mean no restriction. _filteredSides lists the sides to exclude, and
		/// _unitCategories the categories to keep. A unit that spans several bags is met more than
		/// once, and the HashSet keeps it once.
		/// </summary>
		internal HashSet<CombatEntity> GetUnitsInRect (Rectangle _rect, HashSet<ECombatSide> _filteredSides = null, EPlacementLayer? _eLayer = null, HashSet<EUnitCategory> _unitCategories = null)
		{
			HashSet<CombatEntity> unitsInIntersectionRange = new HashSet<CombatEntity> ();
			IEnumerable<int> bagIds = GetBagIdsFromRect (_rect.Top, _rect.Left, _rect.Bottom, _rect.Right);
			foreach (int iBag in bagIds)
			{
				foreach (CombatEntity entity in SceneBags [iBag])
				{
					if (_eLayer != null && entity.MDUnit.PlacementLayer != _eLayer.Value)
					{
						continue;
					}
					// ignore the excluded sides
					if(_filteredSides != null && _filteredSides.Contains(entity.MDUnit.Side))
                    {
                        continue;
                    }
					// restrict search to specific categories
					if(_unitCategories != null && !_unitCategories.Contains(entity.MDUnit.UnitCategory))
					{
						continue;
					}
					// The bags only narrow the search, so an exact rectangle test is still needed
					// here.
					if(entity.Intersects(_rect))
					{
						unitsInIntersectionRange.Add (entity);
					}
				}
			}

			return unitsInIntersectionRange;
		}


		// compares squared distances, so no square root is needed
		internal HashSet<CombatEntity> GetUnitsInRadiusOptimized(CombatEntity _centerEntity, long _radiusMin, long _radiusMax, ECombatSide _side, HashSet<EUnitCategory> _unitCategories)
		{
			HashSet<CombatEntity> entitiesInRange = new HashSet<CombatEntity> ();

			long searchRadius2Min = _radiusMin * _radiusMin;
			long searchRadius2Max = _radiusMax * _radiusMax;

			Rectangle baseArea = Setup.GetBaseArea();
			int searchRectTop = _centerEntity.Center.Y - (int)_radiusMax;
			int searchRectLeft = _centerEntity.Center.X - (int)_radiusMax;
			int searchRectBottom = _centerEntity.Center.Y + (int)_radiusMax;
			int searchRectRight = _centerEntity.Center.X + (int)_radiusMax;

			long distance2 = 0;
			foreach (int iBag in GetBagIdsFromRect (searchRectTop, searchRectLeft, searchRectBottom, searchRectRight))
			{
				foreach (CombatEntity entity in SceneBags [iBag])
				{
					// A unit on the same side is always kept. Across sides, a pair is skipped when
					// either side is Offense, so a Defense query also returns neutrals and a
					// neutral query also returns defenders.
					if(_side != entity.MDUnit.Side && (_side == ECombatSide.Offense || entity.MDUnit.Side == ECombatSide.Offense))
					{
						continue;
					}

					// Skips units already accepted from an earlier bag so their distance is not
					// computed again.
					if (entitiesInRange.Contains (entity))
					{
						continue;
					}

					// Unlike the overload below, _unitCategories has no null check here and must
					// be given.
					if(_unitCategories.Contains(entity.MDUnit.UnitCategory) == false)
					{
						continue;
					}


					distance2 = CombatEntity.GetDistanceSquared (_centerEntity, entity);


					if (distance2 >= searchRadius2Min && distance2 <= searchRadius2Max)
					{
						entitiesInRange.Add(entity);
					}
				}
			}

			return entitiesInRange;
		}

		/// <summary>
		/// Point-centered version of the search above, with an optional category filter.
		/// </summary>
		internal HashSet<CombatEntity> GetUnitsInRadiusOptimized(FixedPointVector2 _center, long _radiusMin, long _radiusMax, ECombatSide _side, HashSet<EUnitCategory> _unitCategories = null, bool _useCollRectangle = true)
		{
			HashSet<CombatEntity> entitiesInRange = new HashSet<CombatEntity> ();

			long searchRadius2Min = _radiusMin * _radiusMin;
			long searchRadius2Max = _radiusMax * _radiusMax;

			Rectangle baseArea = Setup.GetBaseArea();
			int searchRectTop = _center.Y - (int)_radiusMax;
			int searchRectLeft = _center.X - (int)_radiusMax;
			int searchRectBottom = _center.Y + (int)_radiusMax;
			int searchRectRight = _center.X + (int)_radiusMax;

			long distance2 = 0;
			foreach (int iBag in GetBagIdsFromRect (searchRectTop, searchRectLeft, searchRectBottom, searchRectRight))
			{
				foreach (CombatEntity entity in SceneBags [iBag])
				{

					if(_side != entity.MDUnit.Side && (_side == ECombatSide.Offense || entity.MDUnit.Side == ECombatSide.Offense))
					{
						continue;
					}

					if (entitiesInRange.Contains (entity))
					{
						continue;
					}

					if(_unitCategories != null && _unitCategories.Contains(entity.MDUnit.UnitCategory) == false)
					{
						continue;
					}
					
					// By default the distance is measured to the unit's CollRectangle; otherwise
					// CombatEntity.GetDistanceSquared is used for the unit and the point.
					if(_useCollRectangle)
					{
						distance2 = Rectangle.GetDistanceSquared(entity.CollRectangle, _center);
					}
					else
					{
						distance2 = CombatEntity.GetDistanceSquared(entity, _center);
					}



					if (distance2 >= searchRadius2Min && distance2 <= searchRadius2Max)
					{
						entitiesInRange.Add(entity);
					}
				}
			}

			return entitiesInRange;
		}

		#endregion
	}
}
