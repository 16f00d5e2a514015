/*
 * Drives time-based animations on a terrain decal. An effect gets a duration, an optional start
 * time and a loop count, is bound to a decal by Init, and is advanced by Update, which measures
 * elapsed scene time, waits until the start, wraps time for looping, reports the end through
 * SetFinished and the Finished event, and otherwise passes the time within the current cycle to
 * UpdateInternal. ValueEffect interpolates between a start and an end value, RotationEffect writes
 * that value to the decal's rotation, and TextureEffect steps through a list of textures.
 */
using System;

using GameStaticData;

using SyraLin.Math;

namespace Frontend.View.TerrainDecalSystem.Effects
{
  public abstract class TerrainDecalEffect
  {
    public event Changed<TerrainDecalEffect> Finished;

    protected float m_StartTime;
    protected float m_Duration;
    protected uint m_LoopCount;

    protected TerrainDecal m_Decal;

    /// <summary>
    /// A start time of float.MinValue means the effect starts when Init is called.
    /// </summary>
    public TerrainDecalEffect(ETerrainDecalEffectType _type, float _duration, float _startTime = float.MinValue, uint _loopCount = 1)
    {
      Type = _type;

      m_Duration = _duration;
      m_StartTime = _startTime;
      m_LoopCount = _loopCount;

      IsFinished = false;
      DestroyDecal = false;
    }

    public virtual void Init(TerrainDecal _decal)
    {
      m_Decal = _decal;

      if (m_StartTime == float.MinValue)
      {
        // if no start time is given, we use current time
        m_StartTime = m_Decal.Scene.Timer.GetTime();
      }
    }

    public virtual void Dispose()
    {

    }

    public void Update()
    {
      float totalDiff = m_Decal.Scene.Timer.GetTime() - m_StartTime;
      if (totalDiff < 0)
      {
        return; // wait for start
      }
      // handle animation run more often than once
      if (totalDiff >= m_Duration)
      {
        // A loop count of 0 skips this check and repeats forever. Example with duration 2 and loop
        // count 3: at 5 seconds cycles is 2 and the effect runs 1 second into its cycle; at 6
        // seconds cycles is 3 and it finishes.
        if (m_LoopCount > 0)
        {
          int cycles = (int)(totalDiff / m_Duration);
          if (cycles >= m_LoopCount)
          {
            SetFinished();

            return; // animation is over, don't do any further diff computing (important for height diff)
          }
        }

        totalDiff %= m_Duration;
      }

      UpdateInternal(totalDiff);
    }

    protected abstract void UpdateInternal(float _diff);

    /// <summary>
    /// Update does not check IsFinished, so this runs again on each later Update past the last
    /// cycle.
    /// </summary>
    protected virtual void SetFinished()
    {
      IsFinished = true;

      if (Finished != null)
      {
        Finished(this);
      }
    }

    public bool IsFinished { get; private set; }
    public ETerrainDecalEffectType Type { get; protected set; }
    public bool DestroyDecal { get; set; }
  }

  public abstract class ValueEffect<T> : TerrainDecalEffect
  {
    protected float m_DurationPerInterpolation;
    protected T[] m_Values;

    public ValueEffect(ETerrainDecalEffectType _type, T _startValue, T _endValue, float _duration, float _startTime, uint _loopCount = 1)
      :
      base(_type, _duration, _startTime, _loopCount)
    {
      m_Values = new T[] { _startValue, _endValue };
      // With two values this equals the whole duration, so one cycle interpolates once from start
      // to end.
      m_DurationPerInterpolation = m_Duration / (m_Values.Length - 1);
    }

    public override void Init(TerrainDecal _decal)
    {
      base.Init(_decal);

      // set first time value immediately (so user doesn't need to wait until first time is coming)
      SetValue(m_Values[0]);
    }

    protected override void UpdateInternal(float _diff)
    {
      if (_diff <= m_Duration)
      {
        // Example: start 0, end 90, duration 2 and elapsed 0.5 give index1 0, index2 1 and ratio
        // 0.25, so the value is 22.5.
        var index1 = Math.Min((int)(_diff / m_DurationPerInterpolation), m_Values.Length - 1);
        var index2 = (index1 + 1) % m_Values.Length;

        var value1 = m_Values[index1];
        var value2 = m_Values[index2];

        var ratio = (_diff % m_DurationPerInterpolation) / m_DurationPerInterpolation;

        SetValue(Lerp(value1, value2, ratio));
      }
    }

    protected override void SetFinished()
    {
      base.SetFinished();

      // reset last time value
      SetValue(m_Values[m_Values.Length - 1]);
    }

    protected abstract T Lerp(T _value1, T _value2, float _ratio);
    protected abstract void SetValue(T _value);
  }

  public class RotationEffect : ValueEffect<float>
  {
    public event Changed<float> OnSetValue;

    public RotationEffect(float _startValue, float _endValue, float _duration, float _startTime, uint _loopCount = 1)
      :
      base(ETerrainDecalEffectType.Rotation, _startValue, _endValue, _duration, _startTime, _loopCount)
    {

    }

    protected override float Lerp(float _value1, float _value2, float _ratio)
    {
      return MathTools.Lerp(_value1, _value2, _ratio);
    }

    protected override void SetValue(float _value)
    {
      // The decal gets the value before listeners are told about it.
      m_Decal.Rotation = _value;

      if (OnSetValue != null)
      {
        OnSetValue(_value);
      }
    }
  }

  public class TextureEffect : TerrainDecalEffect
  {
    string[] m_Textures;
    float m_DurationPerInterpolation;

    public TextureEffect(string[] _textures, float _duration, float _startTime = float.MinValue, uint _loopCount = 1)
      :
      base(ETerrainDecalEffectType.Texture, _duration, _startTime, _loopCount)
    {
      m_Textures = _textures;
      // Each texture gets an equal slice: four textures over 2 seconds show for 0.5 seconds each,
      // so elapsed 1.2 selects index 2.
      m_DurationPerInterpolation = m_Duration / m_Textures.Length;
    }

    public override void Init(TerrainDecal _decal)
    {
      base.Init(_decal);

      // set first texture immediately (so user doesn't need to wait until first time is coming)
      m_Decal.Texture = m_Textures[0];
    }

    protected override void UpdateInternal(float _diff)
    {
      if (_diff <= m_Duration)
      {
        var index = Math.Min((int)(_diff / m_DurationPerInterpolation), m_Textures.Length - 1);

        m_Decal.Texture = m_Textures[index];
      }
    }

    protected override void SetFinished()
    {
      base.SetFinished();

      // set last texture immediately (so user doesn't need to wait until next round)
      m_Decal.Texture = m_Textures[m_Textures.Length - 1];
    }
  }
}
