using System;
using System.IO;
using System.Collections.Generic;
using SyraLin.Math;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;


namespace Magma.NUI.Animation
{
	/// <summary>
	/// A track used in an animation.
	/// </summary>
	/// <typeparam name="T">The type of values to animate.</typeparam>
	public class Track<T> : ITrack
		where T : struct
	{
		/// <summary>
		/// Creates a new Track.
		/// </summary>
		public Track()
		{
			// SortedDictionary keeps keys in ascending order, which the keyframe search below
			// depends on.
			Keyframes = new SortedDictionary<int, T>();
			InterpolationMode = SyraLin.Math.Interpolation.Mode.Linear;
			interpolator = Interpolation.Create<T>();
		}

		#region description of the track

		/// <summary>
		/// Gets or sets the state in which the track applies.
		/// </summary>
		[XmlAttribute]
		public AnimationState State { get; set; }

		/// <summary>
		/// Gets or sets the next state in which the track applies.
		/// </summary>
		[XmlAttribute]
		public AnimationState NextState { get; set; }

		#endregion

		private Interpolation.IInterpolator<T> interpolator;


		/// <summary>
		/// Gets the value for a certain point in time. It will be interpolated based on the key frames.
		/// </summary>
		/// <param name="seekTime">The point in time in milliseconds.</param>
		/// <returns>The value at the time.</returns>
		public T? GetValueAtPosition(int seekTime)
		{
			if (Keyframes.Count == 0)
				return null;

			KeyValuePair<int, T> keyframePrev = default(KeyValuePair<int, T>);
			KeyValuePair<int, T> keyframePrev2 = default(KeyValuePair<int, T>);
			KeyValuePair<int, T> keyframeNext = default(KeyValuePair<int, T>);
			KeyValuePair<int, T> keyframeNext2 = default(KeyValuePair<int, T>);
			bool found1 = false;
			bool found2 = false;
			// The scan collects prev2 and prev (keys <= seekTime), next (the first key > seekTime)
			// and next2 (the key after it) for cubic interpolation.
			foreach (KeyValuePair<int, T> keyframe in Keyframes)
			{
				// We have already found the 4 keyframes we need to be used for interpolation :)
				if (found2)
				{
					keyframeNext2 = keyframe;
					found1 = true;
					break;
				}
				else if (keyframe.Key <= seekTime)
				{
					keyframePrev2 = keyframePrev;
					keyframePrev = keyframe;
				}
				else if (keyframe.Key > seekTime)
				{
					keyframeNext = keyframe;
					found2 = true;
				}
			}
			// not found and seekTime is bigger than the biggest keyframeNext
			if (found2 == false)
				keyframeNext = keyframePrev;

			// not found and there isn't any after next keyframes. Any would do.
			if (found1 == false)
				keyframeNext2 = keyframeNext;

			// Mode None steps: it holds the previous keyframe's value.
			if (InterpolationMode == Interpolation.Mode.None)
				return keyframePrev.Value;

			float diff = keyframeNext.Key - keyframePrev.Key;
			// Example: prev 200, next 600, seek 300 gives ratio 0.25. Equal keys (past the last
			// frame) give ratio 0.
			float ratio = (diff == 0) ? 0.0f : (seekTime - keyframePrev.Key) / diff;
			switch (InterpolationMode)
			{
				case SyraLin.Math.Interpolation.Mode.Linear:
					return interpolator.Linear(keyframePrev.Value, keyframeNext.Value, ratio);
				case SyraLin.Math.Interpolation.Mode.Cubic:
					return interpolator.Cubic(keyframePrev2.Value, keyframePrev.Value, keyframeNext.Value, keyframeNext2.Value, ratio);
			}

			return keyframePrev.Value;
		}


		#region properties

		/// <summary>
		/// Gets a list of key frames. Keys are in milliseconds, values are the animated values.
		/// </summary>
		public SortedDictionary<int, T> Keyframes { get; private set; }

		/// <summary>
		/// Gets the length of the track in seconds.
		/// </summary>
		[XmlIgnore]
		public float Length
		{
			get
			{
				// Keys are in milliseconds, so a last key of 1500 gives a length of 1.5.
				return GetLastAnimationKeyFrame() / 1000.0f;
			}
		}

		/// <summary>
		/// Gets or sets the interpolation mode.
		/// </summary>
		[System.ComponentModel.DefaultValue(Interpolation.Mode.Linear)]
		[XmlAttribute]
		public SyraLin.Math.Interpolation.Mode InterpolationMode { get; set; }

		#endregion

		#region serialization

		/// <summary>
		/// Restores the track from a stream.
		/// </summary>
		/// <param name="reader">The stream to restore the track from.</param>
		/// <returns>The restored track.</returns>
		public static Track<T> Deserialize(BinaryReader reader)
		{
			int version = reader.ReadInt32();
			// Stream order: version, value type, state, next state, interpolation mode, then
			// key/value pairs.
			TrackType trackType = (TrackType)reader.ReadInt32();
			Track<T> track = new Track<T>();
			track.State = (AnimationState)reader.ReadInt32();
			track.NextState = (AnimationState)reader.ReadInt32();
			track.InterpolationMode = (SyraLin.Math.Interpolation.Mode)reader.ReadInt32();

			int keyframeCount = reader.ReadInt32();
			for (int i = 0; i < keyframeCount; i++)
			{
				int key = reader.ReadInt32();
				switch (trackType)
				{
					case TrackType.Boolean:
						// The cast goes through object, so T must match the stored track type or
						// the unboxing throws.
						track.Keyframes[key] = (T)(object)reader.ReadBoolean();
						break;
					case TrackType.Integer:
						track.Keyframes[key] = (T)(object)reader.ReadInt32();
						break;
					case TrackType.Float:
						track.Keyframes[key] = (T)(object)reader.ReadSingle();
						break;
					case TrackType.Vector2:
						track.Keyframes[key] = (T)(object)new Vector2(reader.ReadSingle(), reader.ReadSingle());
						break;
					case TrackType.Vector3:
						track.Keyframes[key] = (T)(object)new Vector3(reader.ReadSingle(), reader.ReadSingle(),
							reader.ReadSingle());
						break;
					case TrackType.Vector4:
						track.Keyframes[key] = (T)(object)new Vector4(reader.ReadSingle(), reader.ReadSingle(),
							reader.ReadSingle(), reader.ReadSingle());
						break;
					default:
						// An unknown track type aborts loading.
						throw new NotImplementedException("This type of animation has no deserialization code");
				}
			}

			return track;
		}
		#endregion

		/// <summary>
		/// Returns the last keyframe of the animation.
		/// </summary>
		/// <returns>The last keyframe.</returns>
		public int GetLastAnimationKeyFrame()
		{
			int maxKeyframe = Int32.MinValue;
			foreach (KeyValuePair<int, T> keyframe in Keyframes)
			{
				maxKeyframe = System.Math.Max(maxKeyframe, keyframe.Key);
			}
			return maxKeyframe;
		}

		/// <summary>
		/// Creates a deep copy of the track.
		/// </summary>
		/// <returns>The copy of the track.</returns>
		public Track<T> DeepCopy()
		{
			// The keyframe values are structs, so copying the entries makes them independent; the
			// interpolator is created new.
			Track<T> copy = new Track<T>();
			copy.State = State;
			copy.NextState = NextState;
			copy.InterpolationMode = InterpolationMode;
			foreach (KeyValuePair<int, T> keyframe in Keyframes)
			{
				copy.Keyframes[keyframe.Key] = keyframe.Value;
			}
			return copy;
		}
	}
}
