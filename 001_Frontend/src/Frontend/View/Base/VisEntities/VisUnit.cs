/*
 * Places a unit's mesh in the scene as a 1x1 environment entity and animates its rotor locators.
 * The constructor adds the offset to the world position once. SetMesh swaps the mesh, hides every
 * upgrade locator and, when the unit's static data names a rotor effect, attaches one effect per
 * rotor locator. DisposeVisuals disposes those effects before the base class releases the scene
 * nodes they are linked to.
 */
using System.Collections.Generic;
using System.Linq;
using SyraLin.Math;
using GameStaticData;
using SyraLin.Scene;
using SyraLin.Draw;

namespace Frontend.View.Base.VisEntities
{
    public class VisUnit : VisEntity // Units in the environment
    {
        /// <summary>
        /// Holds one effect per rotor locator of the current mesh; DisposeVisuals sets it to null.
        /// </summary>
        public List<VisEffect> m_RotorEffects = new List<VisEffect>();
        private Vector3 m_PositionWorldOffset;
        private int m_MDUnitId;

        public VisUnit(BaseView _view, Vector3 _positionWorld, Vector3 _positionWorldOffset, int _mdUnitId) :
            base(EEntityType.EnvironmentObject, _view, IntVector2.Zero)
        {
            ShapeHeight = 1;
            ShapeWidth = 1;

            PositionWorldOffset = _positionWorldOffset;
            // The stored position already includes the offset, e.g. (10,0,5) plus (0,2,0) gives
            // (10,2,5).
            PositionWorld = _positionWorld + _positionWorldOffset;
            m_MDUnitId = _mdUnitId;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public override void DisposeVisuals()
        {
            if (this.m_RotorEffects != null)
            {
                foreach (VisEffect effect in this.m_RotorEffects)
                {
                    effect.Dispose();
                }
            }
            this.m_RotorEffects = null;

            // make sure the DisposeVisuals is called last, otherwise the scene nodes are at some point garbage and cause lots of exceptions
            base.DisposeVisuals();
        }

        // override from VisEntity
        public override void SetMesh(MDMeshInfo _info, int _baseSortOrder = 0)
        {
            // With the same mesh info it returns before the base call, so the rotor effects are
            // not rebuilt and keep running.
            if (this.MDMeshInfo == _info)
            {
                return;
            }

            base.SetMesh(_info, _baseSortOrder);

            HideUpgrade();

            // The stored id is cast to EUnitType to look up the unit's static visual data.
            MDUnit mdUnit = MDMain.Instance.Units.GetByKey((EUnitType)m_MDUnitId);

            // Rotation Effects
            if (MDMeshInfo.Locators.Rotors.Count > 0 && 
                !string.IsNullOrEmpty(mdUnit.Visuals.Effects.RotorEffect))
            {
                // Old rotor effects are removed only on this path; a new mesh without rotors, or a
                // unit without a rotor effect name, leaves the previous list as it is.
                foreach (VisEffect effect in this.m_RotorEffects)
                {
                    effect.Dispose();
                }
                this.m_RotorEffects.Clear();

                // One value is drawn per mesh change and passed to every rotor, so all rotors of
                // this unit get the same value.
                float rnd = (float)View.RND.NextDouble();
                foreach (uint locId in this.MDMeshInfo.Locators.Rotors)
                {
                    VisEffect effect = new VisEffect(View.Scene, View.SoundScene, mdUnit.Visuals.Effects.RotorEffect, new LocatorNodeLink(this.MeshNode, locId));
                    effect.SchedulePhase(CRCs.Effect.PhasePerform, int.MaxValue, 0, rnd);
                    this.m_RotorEffects.Add(effect);
                }
            }
        }

        public void HideUpgrade()
        {
            List<uint> locs = this.MDMeshInfo.Locators.Upgrade;
            foreach (uint locId in locs)
            {
                this.HideLocator(locId);
            }
        }

        private Vector3 PositionWorldOffset
        {
            set
            {
                this.m_PositionWorldOffset = value;
            }
        }
    }
}
