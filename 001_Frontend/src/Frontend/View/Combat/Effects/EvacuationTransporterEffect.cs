/*
 * Runs a transporter through four timed states on the scene timer. In Approach it descends toward
 * a point two cells above the target. Landing decides at once whether to wait or leave. Waiting
 * holds until passengers are gone and the lane is clear. Departure flies back out and then
 * disposes the effect. Passengers added through AddPassenger are tracked through their Disposed
 * events. Leaving stops the sound and calls View.EvacuationFinished with the lane, and Dispose
 * releases the transporter, the sound node and the event subscriptions.
 */
using System;
using System.Collections.Generic;
using GameStaticData;
using SyraLin.Math;
using Frontend.View.Combat.VisEntities;
using SyraLin.Scene;

namespace Frontend.View.Combat.Effects
{
	public class EvacuationTransporterEffect : ViewEffect<CombatView>
	{
		private enum EState
		{
			Approach,
			Landing,
			Waiting,
			Departure
		}
		
		private EState m_State;
		
		private float m_DurationApproach;
		private float m_DurationLanding;
		private float m_DurationWaiting;
		private float m_DurationDeparture;
		
		private float m_StartTime;
		
		private Vector3 m_StartPosition;
		private Vector3 m_LandingPosition;
		private Vector3 m_UnitPosition;
		private Vector3 m_EndPosition;
		
		private VisTransporter m_Transporter;
		
		private int m_Lane;
		/// <summary>
		/// Holds passengers that have not yet been disposed; OnEntityDisposed removes each one. The
		/// list is set to null in Dispose.
		/// </summary>
		private List<VisObject> m_WaitingPassengers = new List<VisObject>();
		
		private SyraLin.Sound.Node m_SoundNode;
		
		public EvacuationTransporterEffect(CombatView _view, Vector3 _positionWorld, int _lane)
			: base(_view)
		{
			m_Lane = _lane;
			Init(_positionWorld);
		}


		public override void Dispose ()
		{
			if (m_Transporter != null)
			{
				m_Transporter.Dispose();
				m_Transporter = null;
			}
			
			if (m_SoundNode != null)
			{
				m_SoundNode.Dispose(false);
				m_SoundNode = null;
			}
			
			if (m_WaitingPassengers != null)
			{
				foreach (var passenger in m_WaitingPassengers)
				{
					passenger.Disposed -= OnEntityDisposed;
				}
				m_WaitingPassengers = null;
			}
			
			base.Dispose ();
		}
		
		private void Init(Vector3 _worldPosition)
		{
			// The approach lasts EvacuationDuration steps converted to seconds. For example, 4
			// steps × 0.5 s gives a 2 s approach and a 4 s departure, while waiting lasts a fixed
			// 3 s.
			m_DurationApproach = MDMain.Instance.Combat.EvacuationDuration * (float)MDMain.Instance.Combat.SecondsPerStep;
			m_DurationLanding = m_DurationApproach;
			m_DurationWaiting = 3;
			m_DurationDeparture = m_DurationApproach * 2;

			// The start and end positions are equal, so the transporter leaves along the line it
			// came in on.
			m_StartPosition = _worldPosition + new Vector3(0, 2, 10) * View.GridResolution;
			m_LandingPosition = _worldPosition + new Vector3(0, 2, 0) * View.GridResolution;
			m_UnitPosition = _worldPosition;
			m_EndPosition = _worldPosition + new Vector3(0, 2, 10) * View.GridResolution;
			
			m_Transporter = new VisTransporter(View, m_StartPosition);
			m_SoundNode = new SyraLin.Sound.Node(View.SoundScene, new DefaultNodeLink(m_Transporter.MeshNode), SyraLin.Sound.Node.EStopMode.KeyOff, SyraLin.Sound.Node.EStoppedBehavior.Release);
			// The sound is started once loading completes, through the callback.
			m_SoundNode.Load(Sound.AudioEvents.veh_heli_pickup, node => node.Start(SyraLin.Sound.Node.EStartMode.RestartIfStarted), SyraLin.Sound.Node.ELoadBehavior.Replace);
			
			// m_StartTime is reset on every state change, so each state times itself from zero.
			m_StartTime = View.Scene.Timer.Time;
			m_State = EState.Approach;
		}
		
		public override void OnNextFrame(float _delta)
		{
			base.OnNextFrame (_delta);
			
			switch (m_State)
			{
			case EState.Approach:
				Approach();
				break;
			case EState.Landing:
				Landing();
				break;
			case EState.Waiting:
				Waiting();
				break;
			case EState.Departure:
				Departure();
				break;
			}
		}
		
		private void Approach()
		{
			float deltaTime = View.Scene.Timer.Time - m_StartTime;
			float ratio = Math.Min(deltaTime / m_DurationApproach, 1);
			
			m_Transporter.PositionWorld = Vector3.Lerp(m_StartPosition, m_LandingPosition, ratio);
			// The pickup animation follows the same 0–1 progress as the descent.
			m_Transporter.AnimationPickupProgress = ratio;
			
			if (ratio >= 1)
			{
				m_StartTime = View.Scene.Timer.Time;
				m_State = EState.Landing;
			}
		}
		
		private void Landing()
		{
			float deltaTime = View.Scene.Timer.Time - m_StartTime;
			float ratio = Math.Min(deltaTime / m_DurationLanding, 1);
			
			// Landing takes a single frame: it resets the timer and moves straight on to Waiting
			// or Departure.
			m_StartTime = View.Scene.Timer.Time;
			
			if (NeedToWait())
			{
				m_State = EState.Waiting;
			}
			else
			{
				m_State = EState.Departure;
				m_SoundNode.Stop();
				View.EvacuationFinished(m_Lane);
			}
		}
		
		private void Waiting()
		{
			float deltaTime = View.Scene.Timer.Time - m_StartTime;
			float ratio = Math.Min(deltaTime / m_DurationWaiting, 1);
			
			// Both the minimum wait and an empty passenger list are needed. If a unit is still
			// close, the timer restarts and another 3 s window begins.
			if (ratio >= 1 && m_WaitingPassengers.Count == 0)
			{
				m_StartTime = View.Scene.Timer.Time;
				
				if (!NeedToWait())
				{
					m_State = EState.Departure;
					m_SoundNode.Stop();
					View.EvacuationFinished(m_Lane);
				}
			}
		}
		
		private void Departure()
		{
			float deltaTime = View.Scene.Timer.Time - m_StartTime;
			float ratio = Math.Min(deltaTime / m_DurationDeparture, 1);
			
			m_Transporter.PositionWorld = Vector3.Lerp(m_LandingPosition, m_EndPosition, ratio);
			
			if (ratio >= 1)
			{
				Dispose();
			}
		}
		
		public void AddPassenger(VisEntity _entity)
		{
			m_WaitingPassengers.Add(_entity);
			_entity.Disposed += OnEntityDisposed;
		}
		
		private void OnEntityDisposed(VisObject _visObject)
		{
			// Unsubscribes first; the null check covers events raised after Dispose has cleared
			// the list.
			_visObject.Disposed -= OnEntityDisposed;
			if (m_WaitingPassengers != null)
			{
				m_WaitingPassengers.Remove(_visObject);
			}
		}
		
		/// <summary>
		/// Finds the offense unit on the lane with the smallest distance and turns that distance
		/// into a travel time by dividing by MovementSpeed × GridResolution.Z. For example,
		/// distance 4 with speed 1 and grid Z 2 gives 2 s, which is below 3, so it waits. An empty
		/// lane leaves float.MaxValue and returns false.
		/// </summary>
		private bool NeedToWait()
		{
			var units = View.GetOffenseUnitsOnLane(m_Lane);
			
			float shortest = float.MaxValue;
			float min = float.MaxValue;
			
			foreach (var visunit in units)
			{
				// Distance is measured along -Z from the base offset.
				float distance = -visunit.PositionWorld.Z - View.BaseOffset.Z;
				if (distance < min)
				{
					min = distance;
					shortest = (float)(min / (visunit.CombatEntity.MDUnit.MovementSpeed * View.GridResolution.Z));
				}
			}
			
			if (shortest < m_DurationWaiting) {
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
