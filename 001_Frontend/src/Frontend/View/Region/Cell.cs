/*
 * Holds one element of the region map grid and keeps at most one visual entity in step with it.
 * The constructor places the cell in world space from the view's grid resolution and terrain. It
 * then applies fog of war and the owner read from the view, and runs Update. Update does one of
 * three things: it returns false when nothing differs, rebuilds the entity through CreateObject
 * when none exists or the type or id changed, or forwards each changed field to the existing
 * entity. Owner and fog changes are pushed to the entity as well.
 */
using System;
using Frontend.Data;
using SyraLin.Math;
using Frontend.ExtensionMethods;

using Frontend.View.Region.VisEntities;
using EOwnerType = SimulationShared.TerritoryCalculator.EOwnerType;


namespace Frontend.View.Region
{
	public class Cell
	{
		/// <summary>
		/// The cell is changed, if the underlying model (VisEntities) get destroyed 
		/// </summary>
		private Changed CellChanged;
		
		/// <summary>
		/// The id of the element in this cell.
		/// </summary>
		private long m_Id;
		
		/// <summary>
		/// The second ID normally references the OwnerId, so it's optional 
		/// </summary>
		private long m_SecondId;
	
		/// <summary>
		/// The name - used for text tags at the WorldModel
		/// </summary>
		private string m_Name;
		
		/// <summary>
		/// State of the cell to determine animation etc.
		/// </summary>
		private uint m_State;
		
		/// <summary>
		/// UIObject types within an element type
		/// </summary>
		private RegionMapSector.ElementType m_Type;

	    /// <summary>
	    /// True while the cell is under fog of war; it starts false, so constructing with fow set
	    /// lowers the cell once, and UpdateFOW applies the height shift only when this flag flips.
	    /// </summary>
	    private bool m_FOW;

		/// <summary>
		/// The world position.
		/// </summary>
		private SyraLin.Math.Vector3 m_PositionWorld;
		
		/// <summary>
		/// The orientation.
		/// </summary>
		private SyraLin.Math.Vector3 m_Orientation;
		
		/// <summary>
		/// The grid position.
		/// </summary>
		private SyraLin.Math.IntVector2 m_PositionGrid;

		/// <summary>
		/// The vis entity. - to visualize the grid cell
		/// </summary>
		private VisEntity m_VisEntity;

		/// <summary>
		/// Some element type (and maybe element id depending) specific extended data
		/// </summary>
		private RegionMapSector.ExtendedData m_ExtendedData;

		/// <summary>
		/// The region view.
		/// </summary>
		private RegionView m_View;

		/// <summary>
		/// Receives the color given to UpdateOwner, written only through the write-only OwnerColor
		/// property.
		/// </summary>
		private uint m_OwnerColor;


		/// <summary>
		/// Initializes a new instance of the <see cref="Cell"/> class.
		/// </summary>
		/// <param name='_view'>
		/// _view.
		/// </param>
		/// <param name='_x'>
		/// _x.
		/// </param>
		/// <param name='_y'>
		/// _y.
		/// </param>
		/// <param name='_type'>
		/// _type.
		/// </param>
		public Cell(RegionView _view , int _x , int _y , RegionMapSector.ElementType _type , long _id , long _secondId , 
			string _ownerName , uint _state , RegionMapSector.ExtendedData _extendedData , bool firstUpdate , long _changeStep , bool fow )
		{
			m_View = _view;

			m_PositionGrid = new IntVector2( _x , _y );
			// Centres the cell inside its grid square: for example, with a resolution of 10 and a
			// half offset of 5 on both axes, grid (3, 5) lands at (35, 0, 55); the height is then
			// replaced by the terrain level.
			m_PositionWorld = m_PositionGrid.ToVector3X0Y() * _view.GridResolution + _view.GridResolutionHalf2D;
			m_PositionWorld.Y = _view.GetTerrainLevel(m_PositionGrid.X, m_PositionGrid.Y);

			m_Orientation = _view.GetTerrainOrientation(m_PositionGrid.X, m_PositionGrid.Y);

            // Runs before Update so the entity built there starts from the fog-adjusted position;
            // no entity exists yet, so nothing is synced here.
            UpdateFOW(fow);

			// Owner is set before Update so a newly created entity can read OwnerId and OwnerType;
			// since m_VisEntity is still null, UpdateOwner notifies nothing.
			long initialOwner = _view.GetOwnerRawIdFromGridposition(m_PositionGrid);
			UpdateOwner(initialOwner, _view.GetColorForOwner(initialOwner));

			Update(_view, _type , _id , _secondId , _ownerName , _state , _extendedData, firstUpdate, _changeStep);
		}


		#region cell methods

		public void Dispose()
		{
			// CellChanged is raised only when an entity was actually released, so a second Dispose
			// call only clears the view again.
			m_View = null;
			
			if(m_VisEntity != null)
			{
				m_VisEntity.Dispose();
				m_VisEntity = null;
	
				if(CellChanged != null)
				{
					CellChanged();
				}
			}
		}

		internal void OnNextFrame(float _deltaTime)
		{
			if(m_VisEntity != null)
			{
				m_VisEntity.OnNextFrame(_deltaTime);
			}
		}

		internal void OnUIUpdateTick()
		{
			if(m_VisEntity != null)
			{
				m_VisEntity.OnUIUpdateTick();
			}
		}

		public VisEntity VisEntity
		{
			get { return m_VisEntity;}
		}
		public void UpdateOwner(long _ownerId, uint _color)
		{
			// The top four bits carry the owner type and the lower 60 the id: for example,
			// 0x2000000000000007 gives OwnerId 7 and OwnerType 2.
			OwnerId =  (_ownerId & 0x0FFFFFFFFFFFFFFFL);
			OwnerType = (EOwnerType)(_ownerId >> 60);

			OwnerColor = _color;

			if (m_VisEntity != null)
			{
				m_VisEntity.UpdateOwner();
			}
		}

		public EOwnerType OwnerType { get; private set; }

		public long OwnerId { get; private set; }

		private uint OwnerColor
		{
			set { m_OwnerColor = value; }
		}

        public void UpdateFOW(bool fow)
        {
            if (m_FOW == fow) // no change
                return;

            m_FOW = fow; // when FOW set -> move below terrain
            // Moves the cell 2.5 units down when fog is set and back up when it clears; because
            // unchanged calls return early, the offsets always pair up.
            m_PositionWorld.Y += (fow ? -1.0f : 1.0f) * 2.5f;
           
            if (m_VisEntity != null)
                m_VisEntity.SyncCellPosition();
        }

		public SyraLin.Math.Vector3 PositionWorld
		{
			get
			{
				return m_PositionWorld;
			}
		}

		public SyraLin.Math.Vector3 Orientation
		{
			get
			{
				return m_Orientation;
			}
		}

		public float Rotation
		{
			get
			{
				// Only the settlement-like types get a rotation, and it is derived from the grid
				// position, so the same cell always faces the same way.
				switch (m_Type)
				{
				case RegionMapSector.ElementType.Base:
			    case RegionMapSector.ElementType.NPCCamp:
			    case RegionMapSector.ElementType.Fort:
			    case RegionMapSector.ElementType.Outpost:
			    case RegionMapSector.ElementType.Ruin:
					int rand = TerrainGeneratorNew.GetRandomValueForPosition(m_PositionGrid.X, m_PositionGrid.Y);
					// Converts whole degrees to radians: a random value of 725 gives 5 degrees,
					// about 0.0873 radians.
					return (rand % 360) * (float)(System.Math.PI / 180.0);

				default:
					return 0.0f;
				}
			}
		}

		public SyraLin.Math.IntVector2 PositionGrid
		{
			get
			{
				return m_PositionGrid;
			}
		}

	    public void OwnPlayerAllianceChanged() {
            // Expects an entity to exist; only Base, Fort and Ruin entities are told to refresh
            // their owner, and every other type is left as it is.
            switch (m_VisEntity.Type) {
	            case EEntityType.Base:
	                (m_VisEntity as VisBase).UpdateOwner();
	                break;
	            case EEntityType.Fort:
	                (m_VisEntity as VisFort).UpdateOwner();
	                break;
	            case EEntityType.Ruin:
	                (m_VisEntity as VisRuin).UpdateOwner();
	                break;
	        }
	    }

	    /// <summary>
	    /// Answers without changing state. It returns false only when some value differs and Update
	    /// would have to rebuild the entity (none exists, or type or id changed), and true when
	    /// nothing differs or the existing entity can take the change in place.
	    /// </summary>
	    public bool IsUpdate(
            RegionView _view,
            RegionMapSector.ElementType _type,
            long _Id,
            long _secondId,
            string _name,
            uint _newState,
            RegionMapSector.ExtendedData _extendedData,
            bool _firstUpdate,
            long _changeStep)
            
        {
            //check if change needed
            if (m_Id != _Id || m_SecondId != _secondId || m_Name != _name || m_State != _newState || m_Type != _type ||
                    m_ExtendedData != _extendedData)
            {
                return !(m_VisEntity == null || (m_VisEntity != null && (m_Type != _type || m_Id != _Id)));
            }
            else {
                return true;
            }
        }

        internal bool Update(
			RegionView _view,
			RegionMapSector.ElementType _type,
			long _Id,
			long _secondId,
			string _name,
			uint _newState,
			RegionMapSector.ExtendedData _extendedData,
			bool _firstUpdate,
			long _changeStep)
		{
			//check if change needed
			if (m_Id == _Id &&
				m_SecondId == _secondId &&
				m_Name == _name &&
                m_State == _newState &&
				m_Type == _type &&
				m_ExtendedData == _extendedData
                )
			{
				// Nothing differs, so nothing is forwarded and the caller learns that no update
				// happened.
				return false;
			}
			//create object if needed
			else if (m_VisEntity == null ||
				( m_VisEntity != null && (m_Type != _type || m_Id != _Id) )
                  )
			{
                // Type is only ever assigned here, so a type change always goes through rebuilding
                // the entity.
                m_Type = _type;

				CreateObject(_view, _type, _Id, _secondId, _name, _newState, _extendedData, _firstUpdate, _changeStep);
			}
			//update things if needed
			else if(m_VisEntity != null)
			{
				//update parameters
				if(m_State != _newState)
				{
					if (_type == RegionMapSector.ElementType.SuperWeapon)
					{
						// The low two bits of the state select the super weapon kind and the
						// remaining bits, shifted down, are the entity's own state: state 13
						// (binary 1101) gives kind 1 and entity state 3. Kinds other than the two
						// handled ones forward nothing.
						ESuperWeaponType newNukeType = (ESuperWeaponType)(int)(_newState & 3u);
						switch (newNukeType)
						{
							case ESuperWeaponType.NukePrepare:
							case ESuperWeaponType.NukeCrater:
								(m_VisEntity as VisSuperWeaponNukeSide).UpdateNukeType(newNukeType);
								m_VisEntity.UpdateState(_newState >> 2);
								break;
						}
					}
					else
					{
						m_VisEntity.UpdateState(_newState);
					}
				}

				// Second id, name and extended data are compared against the stored values before
				// they are overwritten below, so only real changes reach the entity.
				if(m_SecondId != _secondId)
				{
					m_VisEntity.UpdateSecondId(_secondId);
				}

				if(m_Name != _name)
				{
					m_VisEntity.UpdateName(_name);
				}

				if(m_ExtendedData != _extendedData)
				{
					m_VisEntity.UpdateExtendedData(_extendedData);
				}
			}

			//sync
			m_Id = _Id;
			// Stored values become the baseline that the next Update or IsUpdate call compares
			// against.
			m_SecondId = _secondId;
			m_Name = _name;
			m_State = _newState;
			m_ExtendedData = _extendedData;

			return true;
		}

		/// <summary>
		/// The firstUpdate flag from Update arrives here as the sector-creation flag. Types without
		/// a case, and super weapon kinds other than the two handled ones, leave m_VisEntity null,
		/// so a later Update with changed data tries to create it again.
		/// </summary>
		private void CreateObject(
			RegionView _view,
			RegionMapSector.ElementType _type,
			long _Id,
			long _secondId,
			string _name,
			uint _newState,
			RegionMapSector.ExtendedData _extendedData,
			bool _bIsSectorCreation,
			long _changeStep)
			
		{
			// Releases the previous entity before replacing it, so a cell never holds two
			// entities.
			if(m_VisEntity != null)
			{
				m_VisEntity.Dispose();
				m_VisEntity = null;
			}

            switch (_type)
			{
				case RegionMapSector.ElementType.Base:
					m_VisEntity = new VisBase(_view , this , _Id , _secondId , _name , _newState , _extendedData , _bIsSectorCreation, _changeStep);
					break;

				case RegionMapSector.ElementType.NPCCamp:
					m_VisEntity = new VisNPCCamp(_view , this , _Id , _secondId , _newState , _bIsSectorCreation, _changeStep);
					break;

				case RegionMapSector.ElementType.Fort:
					m_VisEntity = new VisFort(_view , this , _Id , _secondId , _newState , _bIsSectorCreation, _changeStep);
					break;

				case RegionMapSector.ElementType.Outpost:
					// Outpost takes no second id or name, and Placeholder below takes only the
					// state.
					m_VisEntity = new VisOutpost(_view , this , _Id , _newState , _bIsSectorCreation, _changeStep);
					break;

                case RegionMapSector.ElementType.POI:
					m_VisEntity = new VisPOI(_view, this, _Id, _secondId, _newState, _bIsSectorCreation, _changeStep);
					break;

				case RegionMapSector.ElementType.SuperWeapon:
					ESuperWeaponType type = (ESuperWeaponType)(int)(_newState & 3u);
					switch (type)
					{
						case ESuperWeaponType.NukePrepare:
						case ESuperWeaponType.NukeCrater:
							// The nuke entity receives the state without its two kind bits,
							// matching what the in-place update path forwards.
							m_VisEntity = new VisSuperWeaponNukeSide(_view, this, type, _Id, _secondId, (_newState >> 2), _extendedData, _bIsSectorCreation);
							break;
					}
					break;

                case RegionMapSector.ElementType.Ruin:
					m_VisEntity = new VisRuin(_view , this , _Id , _secondId , _name , _newState , _extendedData , _bIsSectorCreation, _changeStep);
					break;

                case RegionMapSector.ElementType.Blocker:
					m_VisEntity = new VisBlocker(_view , this , _Id , _secondId , _name , _newState , _extendedData , _bIsSectorCreation, _changeStep);
					break;

				case RegionMapSector.ElementType.Placeholder:
					m_VisEntity = new VisPlaceholder(_view , this , _newState);
					break;
			}
		}

		#endregion
	}
}
