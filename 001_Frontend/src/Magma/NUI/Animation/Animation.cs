using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using SyraLin.Math;


namespace Magma.NUI.Animation
{
	/// <summary>
	/// Animation that contains a bunch of track.
	/// Each track determines how a property of an object will be animated.
	/// </summary>
	/// <typeparam name="T">A type of value value to animate</typeparam>
	public class Animation<T> : IAnimation where T : struct
	{
		/// <summary>
		/// The minimal duration of an animation cross fade.
		/// </summary>
		public static readonly float CrossFadeDuration = 0.05f;

		/// <summary>
		/// Owner is the node the values apply to. It is replaced in DeepCopy and ReferenceClone.
		/// </summary>
		internal Node Owner;
		private AnimationState nextState;
		private T previousValue;
		private float crossFadeTime;
		private bool crossFading;
		private int? seekTime;
		private Interpolation.IInterpolator<T> interpolator;


		/// <summary>
		/// Creates a new Animation
		/// </summary>
		/// <param name="owner">The owner of the animation</param>
		public Animation(Node owner)
		{
			Owner = owner;
			Tracks = new List<Track<T>>();
			nextState = AnimationState.None;
			// The interpolator is picked once per value type T.
			interpolator = Interpolation.Create<T>();
		}

		/// <summary>
		/// Seeks the animation time manually.
		/// No time update should be done by the NuiManager anymore.
		/// </summary>
		/// <param name="milliseconds">The time to seek to in milliseconds.</param>
		public void Seek(int milliseconds)
		{
			// While a seek time is set, tracks are sampled at that time and the automatic move to
			// nextState is held back.
			seekTime = milliseconds;
		}

		/// <summary>
		/// Plays a different track.
		/// </summary>
		/// <param name="fromState">The state transition from.</param>
		/// <param name="toState">The state transition to.</param>
		public void PlayTrack(AnimationState fromState, AnimationState toState)
		{
			Track<T> trackFrom = null;
			Track<T> trackTo = null;
			// If several tracks match, the last one in the list wins.
			foreach (Track<T> track in Tracks)
			{
				if (track.State == fromState && track.NextState == toState)
					trackFrom = track;
				if (track.State == toState && track.NextState == toState)
					trackTo = track;
			}

			// stop animations
			if (fromState == AnimationState.None && toState == AnimationState.CustomNone && CurrentTrack != null &&
				CurrentTrack.State >= AnimationState.Custom0Begin && CurrentTrack.State <= AnimationState.Custom3End)
			{
				// This stops a custom track so the default value (or a new track) takes over.
				CurrentTrack = null;
			}
			// play the transition track between the two states
			else if (fromState != toState && trackFrom != null)
			{
				// cross fade from the current track
				if (CurrentTrack != null && CurrentTrack != trackFrom)
				{
					// The cross-fade starts from the value the old track has right now.
					crossFadeTime = NuiManager.Instance.Timer;
					crossFading = true;
					previousValue = GetValue(CurrentTrack);
				}

				CurrentTrack = trackFrom;
				// The transition plays first; GetValue switches to toState once it has run past
				// its length.
				nextState = toState;
			}
			// play animation with current state
			else if (trackTo != null)
			{
				// cross fade from the current track
				if (CurrentTrack != null && CurrentTrack != trackTo)
				{
					crossFadeTime = NuiManager.Instance.Timer;
					crossFading = true;
					previousValue = GetValue(CurrentTrack);
				}

				CurrentTrack = trackTo;
				nextState = AnimationState.None;
			}
			// no gradual transition, return the default value if no animation track is defined
			else
			{
				// If no track fits, the current track keeps playing. A pending state is cleared
				// only when nothing is playing.
				if (CurrentTrack == null)
					nextState = AnimationState.None;
				return;
			}

			// do it only for other changes than default track reset
			if (CurrentTrack != null)
			{
				// Any manual seek ends here, and timing restarts from the manager clock.
				seekTime = null; // reset seek time
				StartTime = NuiManager.Instance.Timer;
				EndTime = StartTime + CurrentTrack.Length;
			}
		}

		#region properties

		[XmlIgnore]
		IList IAnimation.Tracks { get { return Tracks; } }

		/// <summary>
		/// A list of all animation tracks.
		/// </summary>
		[XmlIgnore]
		public List<Track<T>> Tracks { get; private set; }

		/// <summary>
		/// The default animated value.
		/// </summary>
		[XmlIgnore]
		public T? DefaultValue { get; set; }


		#endregion


		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <returns>Returns the value.</returns>
		public T GetValue()
		{
			T value = (CurrentTrack != null) ? GetValue(CurrentTrack) :
				((DefaultValue == null) ? default(T) : DefaultValue.Value);

			if (crossFading)
			{
				// The blend ratio is clamped to [0,1]. Example: 0.025 s into a 0.05 s fade gives
				// 0.5.
				float ratio = System.Math.Max(0f, System.Math.Min(1f, (NuiManager.Instance.Timer - crossFadeTime) / CrossFadeDuration));
				if (ratio < 1f)
					value = this.interpolator.Linear(previousValue, value, ratio);
				else
					crossFading = false;
			}

			if (nextState != AnimationState.None && CurrentTrack != null)
			{
				float length = CurrentTrack.Length;
				// The follow-up track starts once the transition has run past its length, unless a
				// seek is holding the time.
				if (seekTime == null && NuiManager.Instance.Timer - StartTime > length)
					PlayTrack(AnimationState.None, nextState);
			}

			// The last returned value is kept.
			previousValue = value;
			return value;
		}

		private T GetValue(Track<T> track)
		{
			T? value;
			value = default(T?);

			if (seekTime != null)
			{
				value = track.GetValueAtPosition(seekTime.Value);
			}
			else if (track.Keyframes.Count > 0)
			{
				float time = NuiManager.Instance.Timer;
				// Seconds are turned into milliseconds. Example: 1.25 s after start gives 1250.
				int timeMilliseconds = (int)((time - StartTime) * 1000.0f);

				int lastKeyframe = track.GetLastAnimationKeyFrame();
				// A looping track (State == NextState) wraps modulo its last key. Example: last
				// key 1000 at 2500 ms samples 500. The > 0 check avoids a modulo by zero.
				if (track.State == track.NextState && lastKeyframe > 0)
				{
					value = track.GetValueAtPosition(timeMilliseconds % lastKeyframe);
				}
				else
				{
					// We don't have to use exact equality, since the timer doesn't have millisecond precision.
					if (time >= EndTime)
						value = track.Keyframes[lastKeyframe];
					else
						value = track.GetValueAtPosition(timeMilliseconds);
				}
			}

			if (value == null)
				return (DefaultValue == null) ? default(T) : DefaultValue.Value;

			return value.Value;
		}

		/// <summary>
		/// Restores the animation from a stream.
		/// </summary>
		/// <param name="reader">The stream.</param>
		public void Deserialize(BinaryReader reader)
		{
			int version = reader.ReadInt32();

			int trackCount = reader.ReadInt32();
			for (int i = 0; i < trackCount; i++)
			{
				Track<T> track = Track<T>.Deserialize(reader);
				// Tracks with no keyframes are dropped while loading.
				if (track.Keyframes != null && track.Keyframes.Count > 0)
					Tracks.Add(track);
			}
		}

		#region cloneable

		/// <summary>
		/// Creates a deep copy of the animation.
		/// </summary>
		/// <param name="newOwner">The new owner of the animation.</param>
		/// <returns>Returns the copy.</returns>
		public Animation<T> DeepCopy(Node newOwner)
		{
			// Only the tracks are copied. Playback state starts fresh on the new owner.
			Animation<T> copy = new Animation<T>(newOwner);
			foreach (Track<T> track in Tracks)
			{
				copy.Tracks.Add(track.DeepCopy());
			}
			return copy;
		}

		/// <summary>
		/// References all resources and clone whatever else needs cloning. Does not load anything new.
		/// </summary>
		/// <param name="newOwner">The new owner of the animation.</param>
		/// <returns>Returns the copy of the animation.</returns>
		public Animation<T> ReferenceClone(Node newOwner)
		{
			// MemberwiseClone shares the Tracks list with the source. Only the playback state is
			// reset.
			Animation<T> copy = (Animation<T>)MemberwiseClone();
			copy.Owner = newOwner;
			copy.CurrentTrack = null;
			copy.nextState = AnimationState.None;
			copy.crossFading = false;
			copy.seekTime = null;

			return copy;
		}

		#endregion


		#region description of the animation

		[XmlIgnore]
		ITrack IAnimation.CurrentTrack { get { return CurrentTrack; } }

		/// <summary>
		/// The current track in use.
		/// </summary>
		[XmlIgnore]
		public Track<T> CurrentTrack { get; internal set; }

		/// <summary>
		/// The starting time of the current track in seconds. Used to know the animation progress.
		/// </summary>
		[XmlIgnore]
		public float StartTime { get; private set; }

		/// <summary>
		/// The end time of the current track in seconds. Used to know the animation progress.
		/// </summary>
		[XmlIgnore]
		public float EndTime { get; private set; }

		#endregion
	}   // Animation
}
