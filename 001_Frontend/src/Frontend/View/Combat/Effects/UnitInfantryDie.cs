/*
 * Sinks a dying infantry unit straight down by a given distance over a given duration. Each frame
 * it moves the unit by linear interpolation from its start position, and at the end it disposes
 * the effect, which also disposes the unit.
 */
using SyraLin.Math;
using System;

namespace Frontend.View.Combat.Effects
{
    public class UnitInfantryDie : ViewEffect<CombatView>
    {
        // ------------------------------------------------------------------------
        public UnitInfantryDie(CombatView _view, Frontend.View.Combat.VisEntities.VisUnitInfantry _visUnitInfantry, float _duration, float _distance)
            : base(_view)
        {
            m_Unit          = _visUnitInfantry;

            m_SourcePosition = m_Unit.PositionWorld;
            m_TargetPosition = m_SourcePosition;
            m_TargetPosition.Y -= _distance;

            m_Duration      = _duration;
            m_StartTime     = View.Scene.Timer.Time;
        }
        // ------------------------------------------------------------------------
        public override void Dispose()
        {
            // The effect owns the unit: ending the effect removes the unit.
            if (m_Unit != null &&
                !m_Unit.IsDisposed)
            {
                m_Unit.Dispose();
                m_Unit = null;
            }

            base.Dispose();
        }
        public override void OnNextFrame(float _deltaTime)
        {
            base.OnNextFrame(_deltaTime);

            // Elapsed time over duration, capped at 1 so the exact comparison below ends the
            // effect; with duration 2 and 0.5 elapsed, the unit is a quarter of the way down.
            float fT = Math.Min((View.Scene.Timer.Time - m_StartTime) / m_Duration, 1);

            m_Unit.PositionWorld = Vector3.Lerp(m_SourcePosition, m_TargetPosition, fT);

            if(fT == 1)
            {
                Dispose();
            }
        }
        private Frontend.View.Combat.VisEntities.VisUnitInfantry m_Unit;

        private float m_Duration;
        private float m_StartTime;

        Vector3 m_SourcePosition;
        Vector3 m_TargetPosition;
    }
}
