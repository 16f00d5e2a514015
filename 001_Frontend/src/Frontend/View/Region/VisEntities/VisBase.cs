/*
 * Shows one player base on the region map: it turns a packed state word from the server into
 * level, attack, protection, damage, concealment and support flags, and shows them as a mesh, two
 * text labels and attached effects. The constructor sets the owner name, then the extended data
 * (owner type and id, which pick the asset type), then the state, then the picking box and
 * visuals. Property setters such as Level, AssetType, SupportStrengthGroup and OwnerName push
 * changes to the mesh and labels only once the labels exist, so they can run before or after
 * InitVisuals. A pending super weapon launch step is compared with the server step both on update
 * and every frame, and adds one launch marker when that step has passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyraLin.Draw.UI;
using SyraLin.Scene;
using SyraLin.Draw.Action;
using SyraLin.Math;
using Frontend.Data;
using Frontend.View.Region;
using GameStaticData;
using Frontend.View.Region.Markers;
using Frontend.View.Region.Effects;
using SyraLin.Localization;
using EOwnerType = SimulationShared.TerritoryCalculator.EOwnerType;

namespace Frontend.View.Region.VisEntities
{
    /// <summary>
    /// Map entity for a base, either the own player's main base or another player's base, with its
    /// labels, shield effects, damage and under-attack effects.
    /// </summary>
    public class VisBase : VisEntity
    {
        private TextNode m_BaseLabel;
        private TextNode m_LevelLabel;
        private int m_Level;
        protected int m_iSupportStrengthGroup;
        private VisEffect m_OwnBaseMarker;
        private VisEffect m_StateEffect;
        private VisEffect m_ProtectionEffect;
        private VisEffect m_NewbieProtectionEffect;
        /// <summary>
        /// Combined state the mesh and state effects were last built for; UpdateStateInternal
        /// compares against it so that effects are rebuilt only when this state changes.
        /// </summary>
        private EntityState m_StateEffectState;
        private UnderAttackEffect m_UnderAttackEffect;
        /// <summary>
        /// Server step of a pending super weapon launch; values of zero or below mean none is
        /// pending, and it is set to -1 once the launch marker has been handled.
        /// </summary>
        private long m_SuperWeaponLaunchStep;
        private String m_OwnerName;
        /// <summary>
        /// Shown instead of the real owner name on other players' bases whose concealed flag is
        /// set.
        /// </summary>
        private string m_sConcealedName = Localization.Translate ("Concealed Newbie Name");
        /// <summary>
        /// Label color kept in a field so that a color computed before InitVisuals creates the
        /// label can be applied when the label is made.
        /// </summary>
        private uint m_BaseLabelTextColor;
        private EAssetType m_AssetType;
		private bool m_bIsInMoveState;
        
        
        
        
        /// <summary>
        /// Scale given to the own base's node in UpdateOwner; ResetStatics restores it to identity.
        /// </summary>
        public static Vector3 OwnBaseScaleFactor = new Vector3(1.0f,1.0f,1.0f);
		

		/// <summary>
		/// _secondId carries the super weapon launch step, _data is the packed state word decoded
		/// in UpdateStateInternal, and _changeStep decides whether a spawn effect plays.
		/// </summary>
		public VisBase(RegionView _view, Cell _cell, long _id, long _secondId, String _ownerName, uint _data, Frontend.Data.RegionMapSector.ExtendedData _extendedData, bool _bIsSectorCreation, long _changeStep):
            base(EEntityType.Base, _view, _cell)
        {
            this.Id = _id;
            m_SuperWeaponLaunchStep = _secondId;
            m_BaseLabelTextColor = 0xFFFFFFFF;
            
            // Same test as IsOwnBase: the entity id is compared with the own player's main base
            // id.
            if(_id == Frontend.Data.DataManager.OwnPlayer.MainBase)
            {
                SetRegionObjectType(ERegionObjectType.OwnBase);
            }
            else
            {
                SetRegionObjectType(ERegionObjectType.PlayerBase);
            }
            
            // The name is stored before the state is decoded, so the label text chosen in
            // InitVisuals already knows whether the player is concealed.
            UpdateName(_ownerName);
            UpdateExtendedData(_extendedData);

			//UpdateState has to be after UpdateExtentedData
            UpdateState(_data);

            CreatePickingBox(_view.GridResolution);

            InitVisuals();

            // The spawn effect plays only for a base that is not being created as part of a sector
            // load and that changed less than two seconds of server steps ago.
            if (!_bIsSectorCreation && Frontend.Data.DataManager.GetCurrentServerStep() - _changeStep < Frontend.Data.DataManager.GetStepsForSeconds(2))
            {
                View.AddViewEffect(new Frontend.View.Region.Effects.SpawnEffect(View, this, MDMain.Instance.Region.Effects.SpawnBaseEffect));
            }
        }

        public override void InitVisuals()
        {
            // The level label follows only the grid node's position and sits at offset (1, 0, -1)
            // from it.
            m_LevelLabel = new TextNode(View.Scene, View.UISystemLevels, new PositionOnlyNodeLink(GridNode));
            m_LevelLabel.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(1.0f, 0.0f, -1.0f)));
            m_LevelLabel.Text = this.Level.ToString();
            m_LevelLabel.Font = View.LabelFont;
            m_LevelLabel.MaxTextHeight = VisEntity.s_fFontSize;
            m_LevelLabel.MinTextHeight = VisEntity.s_fFontSize;
            m_LevelLabel.OutlineWidth = View.LabelFontOutLine;
            m_LevelLabel.TextColor = 0xFFFFFFFF;
			m_LevelLabel.OutlineColor = 0xFF000000;
            m_LevelLabel.SubSortOrder = 0;//subsortorder with highest priority
            // The backdrop is set here, after the label exists, because UpdateLevelBackdrop writes
            // to m_LevelLabel without a null check.
            UpdateLevelBackdrop();

            // The name label's font height follows the UI point scale, while the level label uses
            // the shared entity font size.
            float fFontSize = Magma.NUI.NuiManager.Instance.PointScaleFactor * 7.75f;
            m_BaseLabel = new TextNode(View.Scene, View.UISystemNames, new PositionOnlyNodeLink(GridNode));
            m_BaseLabel.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(0.0f, 5.0f, 0.0f)));
            m_BaseLabel.Font = View.LabelFont;
            m_BaseLabel.MaxTextHeight = fFontSize;
            m_BaseLabel.MinTextHeight = fFontSize;
            m_BaseLabel.OutlineWidth = View.LabelFontOutLine;
            m_BaseLabel.TextColor = m_BaseLabelTextColor;
			m_BaseLabel.OutlineColor = 0xFF000000;
            // Name labels are sorted by the cell's grid row.
            m_BaseLabel.SubSortOrder = Cell.PositionGrid.Y;
            
            String ShortOwner = OwnerName;

            // Names longer than 12 characters become their first 11 characters plus an ellipsis,
            // so a 15-character name shows as 12 characters; the OwnerName setter applies the same
            // rule.
            if (ShortOwner.Length>12)
            {
                ShortOwner = ShortOwner.Substring(0,11)+'…';
            }
            m_BaseLabel.Text = ShortOwner;

            base.InitVisuals();
        }

        /// <summary>
        /// Each label and effect is removed and its field nulled, so that later state updates,
        /// which test these fields for null, create fresh instances.
        /// </summary>
        public override void DisposeVisuals()
        {
            if (m_BaseLabel != null)
            {
                m_BaseLabel.RemoveFromScene();
                m_BaseLabel = null;
            }
            if (m_LevelLabel != null)
            {
                m_LevelLabel.RemoveFromScene();
                m_LevelLabel = null;
            }
            if (m_StateEffect != null)
                m_StateEffect.Dispose();
            m_StateEffect = null;
            if (m_ProtectionEffect != null)
            {
                m_ProtectionEffect.Dispose();
                m_ProtectionEffect = null;
            }
            if (m_NewbieProtectionEffect != null)
            {
                m_NewbieProtectionEffect.Dispose();
                m_NewbieProtectionEffect = null;
            }
            if (m_UnderAttackEffect != null)
            {
                m_UnderAttackEffect.Dispose();
                m_UnderAttackEffect = null;
            }
            if (m_OwnBaseMarker != null)
            {
                m_OwnBaseMarker.Dispose();
                m_OwnBaseMarker = null;
            }

            base.DisposeVisuals();
        }

        /// <summary>
        /// The data is cast to base data; its alliance flag picks alliance or player ownership, and
        /// UpdateOwner then uses the owner type and id.
        /// </summary>
        public override void UpdateExtendedData(Frontend.Data.RegionMapSector.ExtendedData _extendedData)
        {
            Frontend.Data.RegionMapSector.BaseData oData = _extendedData as Frontend.Data.RegionMapSector.BaseData;

            OwnerType = oData.Alliance ? EOwnerType.Alliance : EOwnerType.Player;
            OwnerId = oData.ID;
            
            UpdateOwner();
        }

        public override void UpdateOwner()
        {
            // Reset Bauheight to init value
            Node.SetLocalCoordinates(new CoordinateSystem(Matrix.FromScale(1.0f, 1.0f, 1.0f)));

            if (Frontend.Data.DataManager.OwnPlayer.MainBase == Id)
            {
                this.AssetType = EAssetType.Player1;//Own base is player 1

                // The own-base marker is created only once; it plays the prepare phase once and
                // then the perform phase with a repeat count of int.MaxValue.
                if (m_OwnBaseMarker == null)
                {
                    this.m_OwnBaseMarker = new Frontend.View.VisEffect(this.View.Scene, this.View.SoundScene, GameStaticData.MDMain.Instance.Region.Effects.OwnBaseMarker, this.GridNode, 329000, false);
                    m_OwnBaseMarker.SchedulePhase(CRCs.Effect.PhasePrepare, 1, 0.0f, 0.0f, null);
                    m_OwnBaseMarker.SchedulePhase(CRCs.Effect.PhasePerform, int.MaxValue, 0.0f, 0.0f, null);
                }

                Node.SetLocalCoordinates(new CoordinateSystem(Matrix.FromScale(OwnBaseScaleFactor)));
                
            }
            else
            {
                // Other bases take their asset type from the view according to owner type and id,
                // and any own-base marker left from before is removed.
                this.AssetType = View.GetAssetTypeByCellOwner(OwnerType, OwnerId);

                if (m_OwnBaseMarker != null)
                {
                    m_OwnBaseMarker.Dispose();
                    m_OwnBaseMarker = null;
                }
            }

            // This owner-based color overrides the color the AssetType setter wrote just before,
            // so UpdateOwner decides the final name label color.
            m_BaseLabelTextColor = View.GetTextColorForOwner(OwnerId, OwnerType == SimulationShared.TerritoryCalculator.EOwnerType.Alliance);
            if (m_BaseLabel != null) m_BaseLabel.TextColor = m_BaseLabelTextColor;
        }
        
        /// <summary>
        /// Picks the level label backplate. A support group above zero selects an entry of the
        /// display support table, clamped to its length: group 7 with 5 entries uses index 4, and
        /// group 2 uses index 1. The own-player texture is used when the support data has support
        /// for this base id. The backplate is then shifted left by a quarter of its width. Group 0
        /// uses the region object's backdrop texture at 2 by 1.2 font sizes with no offset.
        /// </summary>
        internal void UpdateLevelBackdrop()
        {
            String SupportIconTexture = "";
            Vector2 LevelBackPlateSize;
            Vector2 LevelBackPlateOffset = Vector2.Zero;

            GameStaticData.MDRegionDisplaySupportData[] DisplaySupportData = GameStaticData.MDMain.Instance.Region.DisplaySupportData;


            if (this.SupportStrengthGroup > 0)
            {
                int iConfigIndx = Math.Min(this.SupportStrengthGroup, DisplaySupportData.Length) - 1;
                SupportIconTexture = Frontend.Data.DataManager.Support.HasSupport(Id) ? DisplaySupportData[iConfigIndx].TextureOwnPlayer : DisplaySupportData[iConfigIndx].TextureOtherPlayer;
                LevelBackPlateSize = new Vector2(VisEntity.SUPPORT_BACKDROP_SIZE_X, VisEntity.SUPPORT_BACKDROP_SIZE_Y);
                LevelBackPlateOffset = new Vector2(-LevelBackPlateSize.X/4.0f , 0.0f);
            }
            else
            {
                SupportIconTexture = this.MDRegionObject.BackdropTexture;
                LevelBackPlateSize = new Vector2(VisEntity.s_fFontSize * 2.0f, VisEntity.s_fFontSize * 1.2f);
            }
            m_LevelLabel.Backplate = "DATA:" + SupportIconTexture;
            m_LevelLabel.BackplateSize = LevelBackPlateSize;
            m_LevelLabel.BackplateOffset = LevelBackPlateOffset;

        }

        
        /// <summary>
        /// A launch step that has already passed triggers the marker at once and is set to -1, so
        /// OnNextFrame does not handle it again.
        /// </summary>
        public override void UpdateSecondId(long _id)
        {
            m_SuperWeaponLaunchStep = _id;
            if (m_SuperWeaponLaunchStep > 0 && m_SuperWeaponLaunchStep < Frontend.Data.DataManager.GetCurrentServerStep())
            {
                LaunchSuperWeapon();
                m_SuperWeaponLaunchStep = -1;
            }
        }

        protected override void UpdateStateInternal(uint _data)
        {

            // Bits 0 to 6 hold the level (0 to 127), bit 7 under attack, bit 8 protected, bit 9
            // newbie protected, bit 10 damaged, bit 12 concealed, and bits 13 to 15 the support
            // group (0 to 7). For example, 0x2085 gives level 5, under attack and support group 1.
            Level = (int)(_data & 127);
            IsUnderAttack = ((_data >> 7) & 1) != 0;
            Protected = ((_data >> 8) & 1) != 0;
            NewbieProtected = ((_data >> 9) & 1) != 0;
            IsDamaged = ((_data >> 10) & 1) != 0;

            PlayerIsConcealed = ((_data >> 12) & 1) != 0;// player is disguised

            SupportStrengthGroup = (int)((_data >> 13) & 7);
            

            // Later checks override earlier ones, so the priority runs NewbieProtected, Protected,
            // UnderAttack, Damaged; a base that is damaged and under attack gets UnderAttack.
            EntityState NewState = EntityState.None;
            if (IsDamaged)
                NewState = EntityState.Damaged;
            if (IsUnderAttack)
                NewState = EntityState.UnderAttack;
            if (Protected)
                NewState = EntityState.Protected;
            if (NewbieProtected)
                NewState = EntityState.NewbieProtected;

            // Effects are only rebuilt when the combined state changes (the mesh also follows a
            // level change, in Level), so repeated updates with the same flags do not restart
            // effects.
            if (m_StateEffectState != NewState)
            {
                m_StateEffectState = NewState;
                // Re-applies the mesh chosen for the current level and asset type.
                MDMeshInfo oAssetMeshInfo = GetMesh();
                if (oAssetMeshInfo != null)
                {
                    SetMesh(oAssetMeshInfo);
                }

                if (m_StateEffect != null)
                {
                    m_StateEffect.Dispose();
                    m_StateEffect = null;
                }

                String Effect = null;
                // Only the Damaged state gets a state effect here, using the own-base variant when
                // the asset type is Player1.
                switch (m_StateEffectState)
                {
                    case EntityState.Damaged:
                        if (AssetType == EAssetType.Player1)
                            Effect = MDMain.Instance.Region.Effects.DamagedOwn;
                        else
                            Effect = MDMain.Instance.Region.Effects.Damaged;
                        break;
                    default:
                        break;
                }

                // The under-attack effect exists only while the combined state is UnderAttack. A
                // base that is under attack but also protected has state Protected, so this effect
                // is removed.
                if (m_StateEffectState == EntityState.UnderAttack && m_UnderAttackEffect == null)
                {
                    m_UnderAttackEffect = new UnderAttackEffect(View, AssetType == EAssetType.Player1 ? MDMain.Instance.Region.Effects.UnderAttackOwn : MDMain.Instance.Region.Effects.UnderAttack, MeshNode, 4);
                    View.AddViewEffect(m_UnderAttackEffect);
                }
                else if (m_StateEffectState != EntityState.UnderAttack && m_UnderAttackEffect != null)
                {
                    m_UnderAttackEffect.Dispose();
                    m_UnderAttackEffect = null;
                }

                if (!String.IsNullOrEmpty(Effect))
                {
                    
                    m_StateEffect = new VisEffect(View.Scene, View.SoundScene, Effect, MeshNode);
                    // The damaged effect stays in its prepare phase with a repeat count of
                    // Int32.MaxValue.
                    m_StateEffect.SchedulePhase(CRCs.Effect.PhasePrepare, Int32.MaxValue, 0.0f, 0.0f, null);
                }
            }

            // The shields follow the raw flags rather than the combined state, so both can be
            // shown at once. The own base plays the perform phase, while other bases stay in the
            // prepare phase.
            if (Protected && m_ProtectionEffect == null)
            {
                m_ProtectionEffect = new VisEffect(View.Scene, View.SoundScene, MDMain.Instance.Region.Effects.BaseShield, Node, 1300);
                if (IsOwnBase)
                {
                    m_ProtectionEffect.SchedulePhase(CRCs.Effect.PhasePerform, int.MaxValue, 0.0f, 0.0f, null);
                }
                else
                {
                    m_ProtectionEffect.SchedulePhase(CRCs.Effect.PhasePrepare, int.MaxValue, 0.0f, 0.0f, null);
                }
            }
            else if (!Protected && m_ProtectionEffect != null)
            {
                m_ProtectionEffect.Dispose();
                m_ProtectionEffect = null;
            }

            if (NewbieProtected && m_NewbieProtectionEffect == null)
            {
                m_NewbieProtectionEffect = new VisEffect(View.Scene, View.SoundScene, MDMain.Instance.Region.Effects.BaseShield, Node, 1200);
                if(IsOwnBase)
                {
                    m_NewbieProtectionEffect.SchedulePhase(CRCs.Effect.PhasePerform, int.MaxValue, 0.0f, 0.0f, null);
                }
                else
                {
                    m_NewbieProtectionEffect.SchedulePhase(CRCs.Effect.PhasePrepare, int.MaxValue, 0.0f, 0.0f, null);
                }
            }
            else if (!NewbieProtected && m_NewbieProtectionEffect != null)
            {
                m_NewbieProtectionEffect.Dispose();
                m_NewbieProtectionEffect = null;
            }

            
            // Refreshes the level text even when Level itself did not change.
            if (m_LevelLabel != null)
            {
                m_LevelLabel.Text = Level.ToString();
            }
        }

        public override void UpdateName(String _name)
        {
            OwnerName = _name;
        }
                        
        /// <summary>
        /// While highlighted, the name label is taken off the scene; when highlighting ends it is
        /// attached to the grid node again.
        /// </summary>
        protected override void HighlightChanged(bool value)
        {
            base.HighlightChanged(value);
            if (value)
            {
                if (m_BaseLabel != null) m_BaseLabel.RemoveFromScene();
            }
            else
            {
                if (m_BaseLabel != null) m_BaseLabel.ReparentNode(new DefaultNodeLink(GridNode));
            }
        }

        /// <summary>
        /// Labels exist only between InitVisuals and DisposeVisuals, hence the null checks.
        /// </summary>
        protected override void RemoveUIAction(SyraLin.Draw.Action.SkipAll action)
        {
            if (m_LevelLabel != null)
                m_LevelLabel.RemoveAction(action);
            if (m_BaseLabel != null)
                m_BaseLabel.RemoveAction(action);
        }

        protected override void AddUIAction(SyraLin.Draw.Action.SkipAll action)
        {
            if (m_LevelLabel != null)
                m_LevelLabel.AddAction(action);
            if (m_BaseLabel != null)
                m_BaseLabel.AddAction(action);
        }
        
        /// <summary>
        /// Returns null when there is no base region object data, no asset for the current level,
        /// or no default-state mesh for the current asset type.
        /// </summary>
        public MDMeshInfo GetMesh()
        {
            if (MDRegionObject != null)
            {
                MDAssetReference oAssetReference = MDRegionObject.GetAssetForLevel(Level);
                
                MDMeshInfo oAssetMeshInfo;
                if (oAssetReference != null && oAssetReference.TryGetMeshByAssetType(m_AssetType, EMeshState.Default, out oAssetMeshInfo))                
                {
                    return oAssetMeshInfo;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Checks the pending launch step every frame against the server step, in the same way as
        /// UpdateSecondId.
        /// </summary>
        public override void OnNextFrame(float _deltaTime)
        {
            base.OnNextFrame(_deltaTime);
            if (m_SuperWeaponLaunchStep > 0 && m_SuperWeaponLaunchStep < Frontend.Data.DataManager.GetCurrentServerStep())
            {
                LaunchSuperWeapon();
                m_SuperWeaponLaunchStep = -1;
            }
        }
        /// <summary>
        /// A marker is added only if none exists yet for this base id and launch step, so each
        /// launch gets one marker.
        /// </summary>
        private void LaunchSuperWeapon()
        {
            IEnumerable<SuperWeaponNukeLaunchMarker> oMarkerExist = View.MarkerManager.GetAllMarkerByType<SuperWeaponNukeLaunchMarker>(EMarkerType.SuperWeaponNukeLaunch);
            if (!oMarkerExist.Any(m => m.BaseId == Id && m.LaunchStep == m_SuperWeaponLaunchStep))
            {
                this.View.MarkerManager.AddMarker(new SuperWeaponNukeLaunchMarker(this.View, Id, m_SuperWeaponLaunchStep, this.PositionWorld));
            }
        }
        public void OpenNukeSilo()
        {
            PlayAnimationOnce(CRCs.Animation.Open);
        }

        public void CloseNukeSilo()
        {
            PlayAnimationOnce(CRCs.Animation.Close);
        }

        public long Id { get; protected set; }

        /// <summary>
        /// The own base always shows the real name; other bases show the concealed name while their
        /// player is concealed.
        /// </summary>
        public String OwnerName {
            get {
                if (IsOwnBase || !PlayerIsConcealed)
                    return m_OwnerName;
                else 
                    return m_sConcealedName;
            }
            protected set
            {
                // Setting the same name does nothing; otherwise the label is updated only if it
                // exists, and InitVisuals applies the name when it creates the label.
                if (m_OwnerName == value)
                    return;

                m_OwnerName = value;

                if (m_BaseLabel != null)
                {
                    string OwnerName = m_OwnerName;
                    if (!IsOwnBase && PlayerIsConcealed)
                        OwnerName = m_sConcealedName;
                    if (OwnerName.Length > 12)
                        OwnerName = OwnerName.Substring(0, 11) + '…';

                    m_BaseLabel.Text = OwnerName;
                }
            }
        }

        /// <summary>
        /// Because GetMesh depends on the level, changing the level swaps the mesh and updates the
        /// label text.
        /// </summary>
        public int Level
        {
            get { return m_Level; }
            protected set
            {
                if (m_Level == value)
                    return;

                m_Level = value;

                MDMeshInfo oLevelMeshInfo = GetMesh();
                if (oLevelMeshInfo != null)
                {
                    SetMesh(oLevelMeshInfo);
                }

                if (m_LevelLabel != null)
                {
                    m_LevelLabel.Text = m_Level.ToString();
                }
            }
        }

        public bool IsUnderAttack { get; protected set; }
        public bool Protected { get; protected set; }
        public bool NewbieProtected { get; protected set; }
        public bool IsDamaged { get; protected set; }
        public bool PlayerIsConcealed { get; protected set; }
        /// <summary>
        /// Changing the asset type selects a new mesh and a text color based on the asset type.
        /// </summary>
        public EAssetType AssetType
        {
            get { return m_AssetType; }
            private set
            {
                if (m_AssetType == value)
                    return;

                m_AssetType = value;

                SetMesh(GetMesh());

                m_BaseLabelTextColor = MDMain.Instance.Colors.GetTextColorByAssetType(m_AssetType);
                if (m_BaseLabel != null)
                    m_BaseLabel.TextColor = m_BaseLabelTextColor;
            }
        }
        public bool IsOwnBase
        {
            get { return Frontend.Data.DataManager.OwnPlayer.MainBase == Id; }
        }
        /// <summary>
        /// The backdrop is rebuilt only when the level label exists; InitVisuals calls
        /// UpdateLevelBackdrop itself for the first build.
        /// </summary>
        public int SupportStrengthGroup
        {
            get { return m_iSupportStrengthGroup; }
            protected set
            {
                if (m_iSupportStrengthGroup == value)
                    return;

                m_iSupportStrengthGroup = value;
                if (m_LevelLabel != null)
                {
                    UpdateLevelBackdrop();
                }
            }
        }
        public override String DisplayName { get { return OwnerName; } }
        public EOwnerType OwnerType {get; private set;}
        public long OwnerId { get; private set; }
        /// <summary>
        /// Narrows the base class's region object to the base-specific type; the as cast gives null
        /// for any other type.
        /// </summary>
        public MDRegionObjectBase MDRegionObject
        {
            get { return base.MDRegionObject as MDRegionObjectBase; }
        }

		public bool IsInMoveState
		{
			get { return m_bIsInMoveState; }
			set { m_bIsInMoveState = value; }
		}

        public static void InitializeStatics()
        {
        }

        /// <summary>
        /// Restores the own-base scale factor to identity.
        /// </summary>
        public static void ResetStatics()
        {
            VisBase.OwnBaseScaleFactor = new Vector3(1.0f, 1.0f, 1.0f);
        }

        /// <summary>
        /// NoInlining and NoOptimization keep this increment as a separate call that the JIT does
        /// not inline or optimize.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            VersionManager.ResetCounter++;
        }

        /// <summary>
        /// Version change hooks: reset calls ResetStatics, restart calls InitializeStatics, and
        /// init increments the reset counter.
        /// </summary>
        internal static void VersionChangeReset()
        {
            ResetStatics();
        }

        internal static void VersionChangeRestart()
        {
            InitializeStatics();
        }

        internal static void VersionChangeInit()
        {
            IncrementResetCounter();
        }
    }
}
