/*
 * Shows a fort on the region map as a mesh chosen by owner relation, a level label with a
 * backplate, and state effects decoded from a packed uint. The constructor stores ids, owner and
 * state before InitVisuals, so the Level and SupportStrengthGroup setters skip the still-null
 * label and InitVisuals then reads the values already stored. UpdateStateInternal unpacks the bits
 * into properties and swaps effects only when the chosen effect state changes. UpdateOwner picks
 * an asset type, and the AssetType setter reloads the mesh whenever that type actually changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyraLin.Draw.UI;
using Frontend.View.Region.Effects;
using SyraLin.Scene;
using SyraLin.Draw.Action;

namespace Frontend.View.Region.VisEntities
{
    public class VisFort : VisEntity
    {
        public VisFort(RegionView _view, Cell _cell, long _Id, long _ownerPlayerId, uint _data, Boolean _bIsSectorCreation, long _changeStep)
            : base(EEntityType.Fort, _view, _cell)
        {
            // Id and OwnerPlayerId must be set before UpdateOwner, which compares the owner with
            // the own player, and before any backdrop update, which looks up support by Id.
            Id = _Id;
            OwnerPlayerId = _ownerPlayerId;

            // Set before UpdateOwner, because a changed asset type calls GetMesh, which reads
            // MDRegionObject.
            SetRegionObjectType(GameStaticData.ERegionObjectType.Fort);
            UpdateOwner();
            UpdateState(_data);
            CreatePickingBox(_view.GridResolution);

            InitVisuals();

            // The spawn effect plays only for a fort created on its own, not with its sector,
            // whose last change is under two seconds of server steps old; with current step 1000,
            // change step 995 and two seconds worth 10 steps, 5 < 10 and it plays.
            if (!_bIsSectorCreation && (Frontend.Data.DataManager.GetCurrentServerStep() - _changeStep < Frontend.Data.DataManager.GetStepsForSeconds(2)))
            {                
                View.AddViewEffect(new SpawnEffect(View, this, GameStaticData.MDMain.Instance.Region.Effects.SpawnEffect));
            }
        }

        /// <summary>
        /// Clears the owner and the state effect before base cleanup; the label and the
        /// under-attack effect are released in DisposeVisuals.
        /// </summary>
        public override void Dispose()
        {
            OwnerPlayerId = 0;

            if (m_StateEffect != null)
            {
                m_StateEffect.Dispose();
            }
            m_StateEffect = null;

            base.Dispose();
        }

        /// <summary>
        /// Removes the label and both effects but keeps m_StateEffectState, so a later
        /// UpdateStateInternal only builds effects again when the decoded state differs from the
        /// stored one.
        /// </summary>
        public override void DisposeVisuals()
        {
            if (m_LevelLabel != null)
            {
                m_LevelLabel.RemoveFromScene();
                m_LevelLabel = null;
            }

            if (m_StateEffect != null)
            {
                m_StateEffect.Dispose();
            }
            m_StateEffect = null;

            if (m_UnderAttackEffect != null)
            {
                m_UnderAttackEffect.Dispose();
            }
            m_UnderAttackEffect = null;

            base.DisposeVisuals();
        }

        public override void InitVisuals()
        {
            m_LevelLabel = new SyraLin.Draw.UI.TextNode(View.Scene, View.UISystemLevels, new SyraLin.Scene.PositionOnlyNodeLink(GridNode));
            m_LevelLabel.SetLocalCoordinates(new SyraLin.Math.CoordinateSystem(SyraLin.Math.Matrix.FromTranslation(1f, 0f, -1f)));
            m_LevelLabel.Text = Level.ToString();

            m_LevelLabel.Font = View.LabelFont;
            m_LevelLabel.MaxTextHeight = s_fFontSize;
            m_LevelLabel.MinTextHeight = s_fFontSize;

            m_LevelLabel.OutlineWidth = View.LabelFontOutLine;
            m_LevelLabel.TextColor = 0xFFFFFFFF;
            m_LevelLabel.OutlineColor = 0xFF000000;
            m_LevelLabel.SubSortOrder = 0;

            UpdateLevelBackdrop();
            base.InitVisuals();
        }

        public override void OnNextFrame(float _deltaTime)
        {
            base.OnNextFrame(_deltaTime);
        }

        #region Properties

        public long Id { get; protected set; }
        public long OwnerPlayerId { get; protected set; }
        public bool IsOwn { get { return Frontend.Data.DataManager.OwnPlayer.PlayerId == OwnerPlayerId; } }
        public bool IsOwnAlliance { get { return (m_AssetType == GameStaticData.EAssetType.Alliance1); } }
        public bool IsAlliedAlliance { get { return (m_AssetType == GameStaticData.EAssetType.AlliedAlliance); } }
        public bool IsNAPAlliance { get { return (m_AssetType == GameStaticData.EAssetType.NAP); } }

        public GameStaticData.EAssetType AssetType
        {
            get { return m_AssetType; }
            private set
            {
                // Skipping equal values avoids a mesh reload; code that writes m_AssetType
                // directly, as VisOutpost does, changes the type without reloading the mesh.
                if (m_AssetType == value)
                {
                    return;
                }
                m_AssetType = value;

                SetMesh(GetMesh());
            }
        }        

        protected GameStaticData.EAssetType m_AssetType;

        public bool IsUnderAttack { get; protected set; }
        public bool HasBeenAttackedRecently { get; protected set; }
        public bool IsDamaged { get; protected set; }

        public int SupportStrengthGroup
        {
            get { return m_iSupportStrengthGroup; }
            protected set
            {
                if (m_iSupportStrengthGroup == value)
                {
                    return;
                }

                m_iSupportStrengthGroup = value;
                // Null until InitVisuals, which builds the backdrop itself from the value already
                // stored here; the Level setter guards the label text the same way.
                if (m_LevelLabel != null)
                {
                    UpdateLevelBackdrop();
                }
            }
        }
        protected int m_iSupportStrengthGroup;

        public int Level
        {
            get { return m_Level; }
            protected set
            {
                if (m_Level == value)
                {
                    return;
                }

                m_Level = value;
                if (m_LevelLabel != null)
                {
                    m_LevelLabel.Text = m_Level.ToString();
                }
            }
        }
        protected int m_Level;

        protected TextNode m_LevelLabel;

        protected VisEffect m_StateEffect;
        protected EntityState m_StateEffectState;

        /// <summary>
        /// Kept apart from m_StateEffect: it is registered with the view through AddViewEffect and
        /// exists only while the effect state is UnderAttack.
        /// </summary>
        private Effects.UnderAttackEffect m_UnderAttackEffect;

		public override string DisplayName
		{
			get { return SyraLin.Localization.Localization.Translate("Fort"); }
		}

        public GameStaticData.MDRegionObjectBase MDRegionObject { get { return base.MDRegionObject as GameStaticData.MDRegionObjectBase; } }
        #endregion

        #region States

        protected override void UpdateStateInternal(uint _data)
        {
            // Bits 0-6 hold the level (0-127), bit 7 under attack, bit 8 recently attacked, bit 9
            // damaged and bits 10-12 the support strength group (0-7); for example 645 (0x285)
            // decodes to level 5, under attack, damaged, not recently attacked, group 0.
            Level = (int)(_data & 0x7F);
            IsUnderAttack = ((_data >> 7) & 0x1) != 0;
            HasBeenAttackedRecently = ((_data >> 8) & 0x1) != 0;
            IsDamaged = ((_data >> 9) & 0x1) != 0;
            SupportStrengthGroup = (int)((_data >> 10) & 0x7);

            // Later checks overwrite earlier ones, so UnderAttack beats Damaged, which beats
            // RecentlyAttacked; a fort both damaged and under attack ends up UnderAttack.
            EntityState NewEffectState = EntityState.None;
            if (HasBeenAttackedRecently)
            {
                NewEffectState = EntityState.RecentlyAttacked;
            }
            if (IsDamaged)
            {
                NewEffectState = EntityState.Damaged;
            }
            if (IsUnderAttack)
            {
                NewEffectState = EntityState.UnderAttack;
            }


            // Only change effect on state change
            if (m_StateEffectState != NewEffectState)
            {
                m_StateEffectState = NewEffectState;

                // The old state effect is disposed on every change, so at most one state effect
                // exists at a time.
                if (m_StateEffect != null)
                {
                    m_StateEffect.Dispose();
                    m_StateEffect = null;
                }

                string effectPath = null;
                switch (m_StateEffectState)
                {
                    case EntityState.Damaged:
                        {
                            effectPath = GameStaticData.MDMain.Instance.Region.Effects.Damaged;
                            break;
                        }
                    case EntityState.RecentlyAttacked:
                        {
                            // Currently disabled
                            effectPath = "";
                            break;
                        }
                    case EntityState.None:
                    case EntityState.UnderAttack: break;
                }

                // UnderAttackEffect is separately handled
                if (m_StateEffectState == EntityState.UnderAttack && m_UnderAttackEffect == null)
                {
                    // Created only when entering UnderAttack with no effect already present, and
                    // attached to this entity's Node.
                    m_UnderAttackEffect = new UnderAttackEffect(View, GameStaticData.MDMain.Instance.Region.Effects.UnderAttack, Node);
                    View.AddViewEffect(m_UnderAttackEffect);
                }
                else if (m_StateEffectState != EntityState.UnderAttack && m_UnderAttackEffect != null)
                {
                    // Leaving UnderAttack for any other state removes the effect.
                    m_UnderAttackEffect.Dispose();
                    m_UnderAttackEffect = null;
                }

                // None, UnderAttack and the empty RecentlyAttacked path leave effectPath null or
                // empty, so only Damaged creates a state effect here.
                if (!string.IsNullOrEmpty(effectPath))
                {
                    m_StateEffect = new VisEffect(View.Scene, View.SoundScene, effectPath, new List<Node>() { Node });
                    m_StateEffect.SchedulePhase(Frontend.CRCs.Effect.PhasePrepare, int.MaxValue);
                }
            }
        }
        #endregion

        #region Owner

        /// <summary>
        /// Calls the base first, then picks Player1 when the own player owns the fort; otherwise
        /// the view maps the cell's owner type and id to an asset type.
        /// </summary>
        public override void UpdateOwner()
        {
            base.UpdateOwner();

			if (Frontend.Data.DataManager.OwnPlayer.PlayerId == OwnerPlayerId)
            {
                AssetType = GameStaticData.EAssetType.Player1;
                return;
            }

            AssetType = View.GetAssetTypeByCellOwner(Cell.OwnerType, Cell.OwnerId);
        }

        #endregion

        #region UI

        /// <summary>
        /// Group 0 uses the region object's default backdrop sized from the font; groups above 0
        /// use a support texture from static data, picked by whether the own player supports this
        /// fort, with a wider plate shifted left by a quarter of its width.
        /// </summary>
        internal void UpdateLevelBackdrop()
        {
            string texturePath;
            SyraLin.Math.Vector2 backplateSize;

            GameStaticData.MDRegionDisplaySupportData[] supportStrengthGroupList = GameStaticData.MDMain.Instance.Region.DisplaySupportData;

            if (SupportStrengthGroup > 0)
            {
                // Groups beyond the table are clamped to its last entry: group 5 with a table of 3
                // entries gives index min(5, 3) - 1 = 2.
                int iStrengthIndex = Math.Min(SupportStrengthGroup, supportStrengthGroupList.Length) - 1;

                texturePath = Frontend.Data.DataManager.Support.HasSupport(Id) ? supportStrengthGroupList[iStrengthIndex].TextureOwnPlayer : supportStrengthGroupList[iStrengthIndex].TextureOtherPlayer;

                backplateSize = new SyraLin.Math.Vector2(SUPPORT_BACKDROP_SIZE_X, SUPPORT_BACKDROP_SIZE_Y);
                SyraLin.Math.Vector2 backplateOffset = new SyraLin.Math.Vector2(-(backplateSize.X/4f), 0f);
                m_LevelLabel.BackplateOffset = backplateOffset; 
            }
            else
            {
                texturePath = MDRegionObject.BackdropTexture;
                backplateSize = new SyraLin.Math.Vector2(s_fFontSize * 2, s_fFontSize * 1.2f);
            }

            m_LevelLabel.Backplate = "DATA:" + texturePath;
            m_LevelLabel.BackplateSize = backplateSize;         
        }

        #endregion

        /// <summary>
        /// The second id is taken as the owner player id, after which UpdateOwner recomputes the
        /// asset type and mesh.
        /// </summary>
        public override void UpdateSecondId(long _id)
        {
            OwnerPlayerId = _id;
            UpdateOwner();
        }

        /// <summary>
        /// Looks up the level-0 asset of the region object and tries the mesh for the current asset
        /// type, then the mesh for EAssetType.None; returns null when the region object, the asset
        /// or both meshes are missing.
        /// </summary>
        public virtual GameStaticData.MDMeshInfo GetMesh()
        {
            if (MDRegionObject != null)
            {
                GameStaticData.MDAssetReference asset = MDRegionObject.GetAssetForLevel(0);
                if (asset != null)
                {
                    GameStaticData.MDMeshInfo staticMesh;

                    if (asset.TryGetMeshByAssetType(m_AssetType, GameStaticData.EMeshState.Default, out staticMesh))
                    {
                        return staticMesh;
                    }
                    else if (asset.TryGetMeshByAssetType(m_AssetType, GameStaticData.EMeshState.Default, out staticMesh))
                    {
                        return staticMesh;
                    }
                    else if (asset.TryGetMeshByAssetType(GameStaticData.EAssetType.None, GameStaticData.EMeshState.Default, out staticMesh))
                    {
                        return staticMesh;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// UI actions apply only to the level label and are dropped while it does not exist.
        /// </summary>
        protected override void RemoveUIAction(SkipAll action)
        {
            if (m_LevelLabel != null)
            {
                m_LevelLabel.RemoveAction(action);
            }
        }

        protected override void AddUIAction(SkipAll action)
        {
            if (m_LevelLabel != null)
            {
                m_LevelLabel.AddAction(action);
            }
        }
    }
}
