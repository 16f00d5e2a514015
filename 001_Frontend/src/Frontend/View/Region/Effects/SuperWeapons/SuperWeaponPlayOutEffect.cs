/*
 * Shows a targeting preview for a super weapon using two looping target effects and two ground
 * decals, one pair for a valid target and one for an invalid target. SetValid attaches one pair
 * and detaches the other, and restarts the attached decal's grow and fade-in animation. Setting
 * PositionWorld moves all four visuals to the same point and then raises PositionWorldChanged so
 * subclasses can react. Both decals start at zero size, so nothing shows until SetValid is first
 * called. Dispose releases the four visuals before the base effect.
 */
using SyraLin.Base;
using SyraLin.Math;
using Frontend.View.TerrainDecalSystem;
using Frontend.View.TerrainDecalSystem.Effects;

namespace Frontend.View.Region.Effects.SuperWeapons
{
	public abstract class SuperWeaponPlayOutEffect : ViewEffect<RegionView>, IPositionWorld
	{
		private Vector4 m_DecalSize;
	
		private TerrainDecal m_DecalValid;
		private TerrainDecal m_DecalInvalid;

		private VisEffect m_TargetValid;
		private VisEffect m_TargetInvalid;

		/// <summary>
		/// Null until the first SetValid call, so that first call always takes effect, even when it
		/// passes false.
		/// </summary>
		private bool? m_bIsValid = null;

        private Vector3 m_PositionWorld;

		public SuperWeaponPlayOutEffect(RegionView _view, string _validEffect, string _invalidEffect, string _rangeTexture, float _range) : base(_view)
		{
			m_TargetValid = new VisEffect(_view.Scene, _view.SoundScene, _validEffect, Vector3.Zero, 333000, false, false, false);
			m_TargetInvalid = new VisEffect(_view.Scene, _view.SoundScene, _invalidEffect, Vector3.Zero, 333000, false, false, false);

			// Stretches the rectangle from -1 to 1 by the grid resolution on X and Z and then by
			// the range; with X and Z resolution 2 and range 5 the extents become -10 to 10 on
			// both axes.
			m_DecalSize = new Vector4(-1.0f, -1.0f, 1.0f, 1.0f) 
				* new Vector4(View.GridResolution.X, View.GridResolution.Z, View.GridResolution.X, View.GridResolution.Z)
				* _range;

			m_DecalValid = new TerrainDecal(View.DecalSystem, View, Vector3.Zero, _rangeTexture, TerrainDecalSortOrder.Ground);
			// Zero size keeps the decal invisible until SetValid animates it up to m_DecalSize.
			m_DecalValid.Size = Vector4.Zero;
			m_DecalValid.Color = new Vector4(0.0f, 1.0f, 0.0f, 1.0f);
			
			m_DecalInvalid = new TerrainDecal(View.DecalSystem, View, Vector3.Zero, _rangeTexture, TerrainDecalSortOrder.Ground);
			m_DecalInvalid.Size = Vector4.Zero;
			m_DecalInvalid.Color = new Vector4(1.0f, 0.0f, 0.0f, 0.5f);
		}
		
        public override void Dispose()
        {
            if (m_TargetValid != null)
            {
                m_TargetValid.Dispose();
                m_TargetValid = null;
            }

			if (m_TargetInvalid != null)
			{
				m_TargetInvalid.Dispose();
				m_TargetInvalid = null;
			}

			if (m_DecalValid != null)
			{
				m_DecalValid.Dispose();
				m_DecalValid = null;
			}

			if (m_DecalInvalid != null)
			{
				m_DecalInvalid.Dispose();
				m_DecalInvalid = null;
			}

            base.Dispose();
        }

		public virtual void SetValid(bool _isValid)
		{
			// Repeating the current state returns early, so the attached pair is not reattached
			// and its animation does not restart.
			if (m_bIsValid.HasValue && m_bIsValid.Value == _isValid)
			{
				return;
			}

			m_bIsValid = _isValid;

			if (m_bIsValid.Value)
			{
                m_TargetValid.Attach();
                m_TargetValid.SchedulePhase(CRCs.Effect.PhasePrepare, int.MaxValue, 0.0f, 0.0f);
			    
                m_DecalValid.Attach();
			    // The decal grows from zero to the full range size over 0.5 while fading in over
			    // the same time.
			    m_DecalValid.AddEffect(new ScaleEffect(Vector4.Zero, m_DecalSize, 0.5f, float.MinValue));
			    m_DecalValid.AddEffect(new FadeEffect(0, 1, 0.5f, float.MinValue));

				// The other pair is detached so that only one colour of preview shows at a time.
				m_TargetInvalid.Detach();
				m_DecalInvalid.Detach();
			}
			else
			{
				m_TargetValid.Detach();
				m_DecalValid.Detach();

				m_TargetInvalid.Attach();
				m_TargetInvalid.SchedulePhase(CRCs.Effect.PhasePrepare, int.MaxValue, 0.0f, 0.0f);

				m_DecalInvalid.Attach();
				m_DecalInvalid.AddEffect(new ScaleEffect(Vector4.Zero, m_DecalSize, 0.5f, float.MinValue));
				m_DecalInvalid.AddEffect(new FadeEffect(0, 1, 0.5f, float.MinValue));
			}
		}
		

        public Vector3 PositionWorld { 
			get { return m_PositionWorld; } 
			set
			{
				// An unchanged position skips the moves and does not raise the event.
				if (m_PositionWorld == value) return;

				m_PositionWorld = value;

				m_TargetValid.SetWorldPosition(PositionWorld);
				m_TargetInvalid.SetWorldPosition(PositionWorld);
				m_DecalValid.PositionWorld = PositionWorld;
				m_DecalInvalid.PositionWorld = PositionWorld;

                // Raised only after all four visuals are moved, so handlers that read
                // PositionWorld see the new value.
                if (PositionWorldChanged != null)
                    PositionWorldChanged();
			}
		}
		public event Changed PositionWorldChanged;
	}
}
