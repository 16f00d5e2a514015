/*
 * Fades a terrain decal's opacity through a list of values: Init sets the first value,
 * UpdateInternal linearly blends between neighbouring values for the elapsed time it is given, and
 * SetFinished snaps to the last value. Each segment lasts m_DurationPerInterpolation, which
 * depends on the loop count.
 */
using System;


namespace Frontend.View.TerrainDecalSystem.Effects
{
    public class FadeEffect : TerrainDecalEffect
    {
        public FadeEffect(float _opacityStart, float _opacityEnd, float _duration, float _startTime = float.MinValue, uint _loopCount = 1)
            : base(ETerrainDecalEffectType.Fade, _duration, _startTime, _loopCount)
        {
            // if we loop, we want the interpolation from start to finish in _duration / 2 (otherwise effect is twice as long as given into us)
            m_OpacityValues = new float[2] { _opacityStart, _opacityEnd };

            if (_loopCount == 1)
            {
                m_DurationPerInterpolation = m_Duration;
            }
            else
            {
                m_DurationPerInterpolation = m_Duration / 2f;
            }
        }

        public FadeEffect(float[] _opacityValues, float _duration, float _startTime = float.MinValue, uint _loopCount = 1)
            : base(ETerrainDecalEffectType.Fade, _duration, _startTime, _loopCount)
        {
            m_OpacityValues = _opacityValues;

            // With one loop, n values make n - 1 segments (3 values over 2 s give 1 s each); when
            // looping there are n segments, so the last one blends back to the first value (3
            // values over 3 s give 1 s each).
            if (_loopCount == 1)
            {
                m_DurationPerInterpolation = m_Duration / (float)(_opacityValues.Length - 1);
            }
            else
            {
                m_DurationPerInterpolation = m_Duration / _opacityValues.Length;
            }
        }

        public override void Init(TerrainDecal _decal)
        {
            base.Init(_decal);

            m_Decal.Opacity = m_OpacityValues[0];
        }

        protected override void UpdateInternal(float _diff)
        {
            // Times past the duration leave the opacity unchanged.
            if (_diff <= m_Duration)
            {
                // update opacity to interpolation between start and end
                int indexStart = Math.Min((int)(_diff / m_DurationPerInterpolation), m_OpacityValues.Length - 1);
                int indexEnd = (indexStart + 1) % m_OpacityValues.Length;
                float a = m_OpacityValues[indexStart];
                float b = m_OpacityValues[indexEnd];
                float factor = (_diff % m_DurationPerInterpolation) / m_DurationPerInterpolation;
                m_Decal.Opacity = a + factor * (b - a);
            }
        }

        protected override void SetFinished()
        {
            base.SetFinished();

            m_Decal.Opacity = m_OpacityValues[m_OpacityValues.Length - 1];
        }

        protected float m_DurationPerInterpolation;
        protected float[] m_OpacityValues;
    }
}
