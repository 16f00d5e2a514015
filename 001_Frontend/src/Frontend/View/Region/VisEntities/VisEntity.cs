/*
 * Base for entities drawn on a region cell: it holds the cell, the region object static data
 * chosen by SetRegionObjectType, and the visibility control whose skip actions can hide the
 * entity's scene node and UI. Highlighting turns these skip actions off and plays a selection
 * effect; clearing the highlight turns them back on and plays the effect out. Subclasses supply
 * the state decoding and the display name, and may hook UI skip actions through AddUIAction and
 * RemoveUIAction. Static font and backdrop sizes are computed by InitFontSize and zeroed by
 * CleanupStatic.
 */
namespace Frontend.View.Region.VisEntities
{
    using Frontend.Data;
    using Frontend.Sound;
    using Frontend.UI.Windows.Region;
    using Frontend.View.Region.ViewModes;
    using GameState;
    using GameStaticData;
    using SyraLin.Draw.Action;
    using SyraLin.Localization;
    using SyraLin.Math;
    using SyraLin.Network;
    using SyraLin.Scene;
    using Magma.NUI;

    public abstract class VisEntity : VisMesh<RegionView>
    {
        /// <summary>
        /// Raised after every UpdateState, once the subclass has decoded the new data.
        /// </summary>
        public event Changed<VisEntity> StateUpdated;

        /// <summary>
        /// These three statics are zero until InitFontSize runs and return to zero in
        /// CleanupStatic.
        /// </summary>
        public static float             s_fFontSize;
        public static float             SUPPORT_BACKDROP_SIZE_X;
        public static float             SUPPORT_BACKDROP_SIZE_Y;
        private Cell                    m_Cell;
        private bool                    m_HasHighlight;
        private MDRegionObject          m_MDRegionObject;
        private VisibilityControl       m_VisibilityControl;
        private SkipAll                 m_ObjectSkipAction;
        /// <summary>
        /// The skip actions currently attached; they are compared with the visibility control's
        /// actions so each one is added or removed only once.
        /// </summary>
        private SkipAll                 m_UISkipAction;

        // select effect
        private VisEffect               m_SelectEffect;        

        public VisEntity(EEntityType _type, RegionView _view, Cell _cell)
            : base(_view, _cell.PositionWorld, _cell.Orientation, _cell.Rotation)
        {            
            this.Type = _type;
            // No region object data exists until SetRegionObjectType runs, and the selection
            // effect depends on it.
            this.m_MDRegionObject = null;

            this.m_Cell = _cell;  
        }

        public override void Dispose()
        {        
            base.Dispose();
        }

        public override void DisposeVisuals()
        {
            if(this.m_SelectEffect != null)
            {
                this.m_SelectEffect.Dispose();
                this.m_SelectEffect = null;
            }

            base.DisposeVisuals();
        }

        public override void InitVisuals()
        {
            // add action
            if(this.m_UISkipAction != null)
            {
                // Attaches the UI skip action again when visuals are rebuilt and one is still
                // recorded.
                this.AddUIAction(this.m_UISkipAction);
            }
        }
        
        public virtual void SetMesh(MDMeshInfo _meshInfo)
        {
            // The sort order comes from the cell's grid position, so entities on different cells
            // are ordered by the view.
            SetMesh(_meshInfo, this.View.GetSortOrderBase(this.m_Cell.PositionGrid.X, this.m_Cell.PositionGrid.Y));
        }

        public override void OnNextFrame(float _deltaTime)
        {
            base.OnNextFrame(_deltaTime);
        }

        public virtual void UpdateOwner() { }        
        public virtual void UpdateName(string _name) { }        

        public void UpdateState(uint _data)
        {
            // update data
            this.UpdateStateInternal(_data);

            if (this.StateUpdated != null)
            {
                this.StateUpdated(this);
            }
        }        
        protected abstract void UpdateStateInternal(uint _data);

        public abstract string DisplayName
        {
            get;
        }

        public virtual void UpdateSecondId(long _id) { }
        public virtual void UpdateExtendedData(Frontend.Data.RegionMapSector.ExtendedData _extendedData) { }
        
        public void SyncCellPosition()
        {
            // Copies the cell's current world position onto the entity, for when the cell has
            // moved after construction.
            this.PositionWorld = this.m_Cell.PositionWorld;
        }

        protected virtual void HighlightChanged(bool value)
        {
            if (value)
            {
                if (this.m_SelectEffect == null)
                {
                    // The effect reads SelectionEffect from MDRegionObject, so a region object
                    // type must be set before the first highlight; later highlights reattach the
                    // same effect.
                    this.m_SelectEffect = new VisEffect(this.View.Scene, this.View.SoundScene, MDRegionObject.SelectionEffect, this.GridNode, 1100, false);
                } else
                {
                    this.m_SelectEffect.Attach();
                }

                this.m_SelectEffect.ResetPhase();
                this.m_SelectEffect.SchedulePhase(CRCs.Effect.PhasePrepare, 1, 0f, 0f);
                // The prepare phase runs once, then the perform phase is scheduled int.MaxValue
                // times, so it keeps going until the highlight is removed.
                this.m_SelectEffect.SchedulePhase(CRCs.Effect.PhasePerform, int.MaxValue, 0f, 0f);
            }
            else
            {
                if (this.m_SelectEffect != null)
                {
                    this.m_SelectEffect.ResetPhase();
                    this.m_SelectEffect.PlayPhase(CRCs.Effect.PhaseImpact, 0f, 0f, (System.Action<bool>)delegate(bool _bIsRollback)
                        {
                            // The effect is detached when the impact phase ends, whatever the
                            // rollback flag says, and is kept for reuse.
                            this.m_SelectEffect.Detach();
                        });
                }
            }            
        }        

        public void SetRegionObjectType(ERegionObjectType type)
        {
            this.m_MDRegionObject = MDMain.Instance.Region.Objects.GetByKey(type);
            this.m_VisibilityControl = this.View.GetVisibilityControl(type);
            
            // special case
            this.SetVisibilityControlEnabled(type != ERegionObjectType.PersonalItemCamp);
        }

        public void SetVisibilityControlEnabled(bool _bEnabled)
        {
            // While highlighted or after disposal, skip actions are left as they are; the
            // HasHighlight setter depends on this.
            if(this.m_HasHighlight || this.IsDisposed)
            {
                return;
            }            
            
            if(_bEnabled)
            {
                if(this.m_VisibilityControl != null)
                {
                    // object action
                    if (this.m_ObjectSkipAction != this.m_VisibilityControl.ObjectSkip)
                    {
                        // The old object action is only removed and the new one only added when a
                        // grid node exists; the field is updated either way.
                        if(this.m_ObjectSkipAction != null && this.GridNode != null)
                        {
                            this.GridNode.RemoveAction(this.m_ObjectSkipAction);
                        }

                        this.m_ObjectSkipAction = this.m_VisibilityControl.ObjectSkip;

                        if(this.m_ObjectSkipAction != null && this.GridNode != null)
                        {
                            this.GridNode.AddAction(this.m_ObjectSkipAction);
                        }
                    }                   

                    // ui action
                    if (this.m_UISkipAction != this.m_VisibilityControl.UISkip)
                    {
                        if(this.m_UISkipAction != null)
                        {
                            this.RemoveUIAction(this.m_UISkipAction);
                        }

                        this.m_UISkipAction = this.m_VisibilityControl.UISkip;

                        if (this.m_UISkipAction != null)
                        {
                            this.AddUIAction(this.m_UISkipAction);
                        }
                    }                 
                }               
            }
            else
            {
                // Turning the control off removes both skip actions, so visibility control no
                // longer hides the node or the UI.
                if(this.m_ObjectSkipAction != null && this.GridNode != null)
                {
                    this.GridNode.RemoveAction(this.m_ObjectSkipAction);
                    this.m_ObjectSkipAction = null;
                }            

                if (this.m_UISkipAction != null)
                {
                    this.RemoveUIAction(this.m_UISkipAction);
                    this.m_UISkipAction = null;
                }
            }
        }

        /// <summary>
        /// Empty hooks that subclasses can override to attach the UI skip action to their own UI.
        /// </summary>
        protected virtual void RemoveUIAction(SkipAll action) { }
        protected virtual void AddUIAction(SkipAll action) { }       

        public EEntityType Type
        {
            get;
            protected set;
        }
        
        public bool HasHighlight
        {
            set
            {
                if (this.m_HasHighlight == value)
                {
                    return;
                }

                if (value)
                {
                    // Skip actions are removed while the flag is still false, since
                    // SetVisibilityControlEnabled does nothing once it is set.
                    this.SetVisibilityControlEnabled(!value);
                    this.m_HasHighlight = value;
                }
                else
                {
                    // The flag is cleared first so the following call is not blocked and can
                    // restore the skip actions.
                    this.m_HasHighlight = value;
                    this.SetVisibilityControlEnabled(!value);
                }
                
                this.HighlightChanged(value);
            }
        }

        public virtual bool IsSelectable
        {
            get
            {                
                // Selectable when there is no visibility control, when no object skip action is
                // attached (for example while highlighted), or when the control reports the mesh
                // as visible.
                return (this.m_VisibilityControl == null) || (this.m_ObjectSkipAction == null) || (this.m_VisibilityControl.IsMeshVisible);
            }
        }

        public IntVector2 PositionGrid
        {
            get
            {
                return this.m_Cell.PositionGrid;
            }
        }

        public Cell Cell
        {
            get
            {
                return this.m_Cell;
            }
        }

        public virtual MDRegionObject MDRegionObject
        {
            get
            {
                return this.m_MDRegionObject;
            }
        }

        public static void InitFontSize()
        {
            // With a point scale factor of 2 the font size is 13, so the backdrop becomes 13 ×
            // 4.3208 = 56.1704 by 13 × 2.0999 = 27.2987.
            s_fFontSize = 6.5f * NuiManager.Instance.PointScaleFactor;
            SUPPORT_BACKDROP_SIZE_X = (s_fFontSize * 4.3208f);
            SUPPORT_BACKDROP_SIZE_Y = (s_fFontSize * 2.0999f);
        }

        public static void CleanupStatic()
        {
            SUPPORT_BACKDROP_SIZE_Y = 0f;
            SUPPORT_BACKDROP_SIZE_X = 0f;
            s_fFontSize = 0f;
        }

        internal static void VersionChangeReset()
        {
            // A version change clears the same statics, so InitFontSize has to run again
            // afterwards.
            CleanupStatic();
        }
    }
}
