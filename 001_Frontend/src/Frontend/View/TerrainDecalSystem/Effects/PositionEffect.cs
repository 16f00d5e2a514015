/*
 * Moves a terrain decal's world position through a list of points, setting the first point on
 * Init, linearly blending between neighbouring points for the elapsed time given to
 * UpdateInternal, and snapping to the last point in SetFinished.
 */
using System;
using SyraLin.Math;

namespace Frontend.View.TerrainDecalSystem.Effects
{
    public class PositionEffect : TerrainDecalEffect
    {
        public PositionEffect(Vector3 _startPosition, Vector3 _endPosition, float _duration, float _startTime, uint _loopCount = 1)
            : base(ETerrainDecalEffectType.Position, _duration, _startTime, _loopCount)
        {
            m_Positions = new Vector3[2] { _startPosition, _endPosition };
            // Two points make a single segment spanning the whole duration, whatever the loop
            // count.
            m_DurationPerInterpolation = m_Duration / (m_Positions.Length - 1);
        }

        public PositionEffect(Vector3[] _positions, float _duration, float _startTime, uint _loopCount = 1)
            : base(ETerrainDecalEffectType.Position, _duration, _startTime, _loopCount)
        {
            m_Positions = _positions;
            // The array form divides by the point count, so the last segment heads back to the
            // first point: 4 points over 2 s give 0.5 s each, and at 1.75 s the decal is halfway
            // from point 3 to point 0.
            m_DurationPerInterpolation = m_Duration / m_Positions.Length;
        }

        public override void Init(TerrainDecal _decal)
        {
            base.Init(_decal);

            // Init position to first one
            m_Decal.PositionWorld = m_Positions[0];
        }

        protected override void UpdateInternal(float _diff)
        {
            if (_diff <= m_Duration)
            {
                // Update position to interpolation between start and end
                int indexStart = Math.Min((int)(_diff / m_DurationPerInterpolation), m_Positions.Length - 1); ;
                int indexEnd = (indexStart + 1) % m_Positions.Length;
                Vector3 a = m_Positions[indexStart];
                Vector3 b = m_Positions[indexEnd];
                float factor = (_diff % m_DurationPerInterpolation) / m_DurationPerInterpolation;

                m_Decal.PositionWorld = Vector3.Lerp(a, b, factor);
            }
        }

        protected override void SetFinished()
        {
            base.SetFinished();

            m_Decal.PositionWorld = m_Positions[m_Positions.Length - 1];
        }

        protected float m_DurationPerInterpolation;
        protected Vector3[] m_Positions;
    }
}
