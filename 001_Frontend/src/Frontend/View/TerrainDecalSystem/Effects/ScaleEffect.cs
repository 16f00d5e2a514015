/*
 * Scales a terrain decal between a start and an end size: Init applies the start size,
 * UpdateInternal blends the two with Vector4.Lerp for the elapsed time, and SetFinished applies
 * the end size.
 */
using System;
using SyraLin.Math;

namespace Frontend.View.TerrainDecalSystem.Effects
{
    public class ScaleEffect : TerrainDecalEffect
    {
        public ScaleEffect(Vector4 _startSize, Vector4 _endSize, float _duration, float _startTime = float.MinValue, uint _loopCount = 1)
            : base(ETerrainDecalEffectType.Scale, _duration, _startTime, _loopCount)
        {
            // if we loop, we want the interpolation from start to finish in _duration / 2 (otherwise effect is twice as long as given into us)
            m_SizeValues = new Vector4[2] { _startSize, _endSize };

            // A single run uses one segment over the whole duration; looping uses two, so with a 2
            // s duration the size reaches the end size at 1 s and then blends back toward the
            // start size.
            if (_loopCount == 1)
            {
                m_DurationPerInterpolation = m_Duration / (float)(m_SizeValues.Length - 1);
            }
            else
            {
                m_DurationPerInterpolation = m_Duration / m_SizeValues.Length;
            }
        }

        public override void Init(TerrainDecal _decal)
        {
            base.Init(_decal);

            m_Decal.Size = m_SizeValues[0];
        }

        protected override void UpdateInternal(float _diff)
        {
            if (_diff <= m_Duration)
            {
                // update size to interpolation between start and end
                int indexStart = Math.Min((int)(_diff / m_DurationPerInterpolation), m_SizeValues.Length - 1);
                int indexEnd = (indexStart + 1) % m_SizeValues.Length;
                Vector4 a = m_SizeValues[indexStart];
                Vector4 b = m_SizeValues[indexEnd];
                float factor = (_diff % m_DurationPerInterpolation) / m_DurationPerInterpolation;
                m_Decal.Size = Vector4.Lerp(a, b, factor);
            }
        }

        protected override void SetFinished()
        {
            base.SetFinished();

            m_Decal.Size = m_SizeValues[m_SizeValues.Length - 1];
        }

        protected float m_DurationPerInterpolation;
        protected Vector4[] m_SizeValues;
    }
}
