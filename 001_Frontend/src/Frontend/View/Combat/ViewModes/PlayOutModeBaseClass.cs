/*
 * Shared base for combat view modes that place something by pointer input. Down marks the pointer
 * as pressed and records where and when, and Up hands the release position to the
 * HandleItemPlacement hook. Subclasses override that hook plus SetIsDragging and
 * HandleFreeModeMove. The fields hold placement mode, who started free mode, the last input
 * position and its time, the item id and the pressed flag, all shared with subclasses.
 * CheckAutoScroll lets a drag near the screen edges pan the camera through one scrolling driver
 * that the mode creates, updates and stops.
 */
using Frontend.Data;
using SyraLin.Math;
using SyraLin.Input;
using GameStaticData;
using Frontend.View.Combat;
using Frontend.View.Combat.ViewModes;
using Frontend.View.Combat.Effects;

namespace Frontend.View.Combat.ViewModes
{
	public class PlayOutModeBaseClass : ViewMode<EModeType, CombatView>
	{
		public enum EPlacementMode
		{
			None,
			NormalMode,
			FreeMode
		}

		public enum EFreeModeInitiator
		{
			None,
			UnitBarDragOut,
			GameWorldLongTap
		}

		/// <summary>
		/// Camera driver owned by this mode while edge scrolling is active; it is stopped before
		/// being set back to null.
		/// </summary>
		protected Frontend.View.Camera.VisCameraDriverScrolling	m_CameraDriverPanning;

		protected EPlacementMode m_ePlacementMode;
		protected EFreeModeInitiator m_eFreeModeInitiator;
		protected Vector2 m_LastRegisteredInputPos;
		protected Vector2 m_DownInputPos;
		/// <summary>
		/// Scene time of the last registered move, compared with the current time to spot a press
		/// held still.
		/// </summary>
		protected float m_fTimeLastRegisteredMovementEvent;
		protected int m_iItemId;
		protected bool m_bDown;

		public PlayOutModeBaseClass(EModeType _eModeType)
			:base(_eModeType)
		{
			m_ePlacementMode = EPlacementMode.NormalMode;
			m_LastRegisteredInputPos = new Vector2();
			m_DownInputPos = new Vector2();
		}

		public override void Cancel()
		{
			if(m_CameraDriverPanning != null)
			{
				m_CameraDriverPanning.Stop();
				m_CameraDriverPanning = null;
			}
			
			// Stops edge scrolling first so no camera driver keeps running after the mode is
			// popped.
			View.PopViewMode( this, false );
		}
		public override void Resume()
		{
			// reset flags, to prevent input after pause or player leave 
			m_bDown = false;
		}
		public override bool Down(Event _e)
		{
			m_bDown = true;
			m_DownInputPos.X = _e.X;
			m_DownInputPos.Y = _e.Y;
			// Registering the press as a move restarts the stillness timer from the moment of the
			// press.
			RegisterMove(new Vector2(_e.X, _e.Y));
			return true;
		}
		public override bool Up( Event _e )
		{
			HandleItemPlacement( new Vector2( _e.X, _e.Y ) );
			return true;
		}
		public override bool Move( Event _e )
		{
			// The base mode ignores moves; PlayOutUnit overrides this.
			return false;
		}

		public override void Update( float _fDeltaTime )
		{
			/* can be used to do things after resource load completion */
		}

		public override void UpdateTick()
		{
			/* can be used to do things during simulation time steps */
		}

		public void RegisterMove (Vector2 _inputPos)
		{
			m_fTimeLastRegisteredMovementEvent = View.Scene.Timer.Time;
			m_LastRegisteredInputPos = _inputPos;
		}

		/// <summary>
		/// Pans the camera when the point is within 80 pixels of the left, right or top edge, or
		/// within 32 of the bottom. The speed scale ramps linearly over the outer strip: on the
		/// left, x = 60 gives 1 - (60 - 40) / 40 = 0.5, and x at or below 40 gives full speed. When
		/// both axes are near an edge, the vertical scale overrides the horizontal one.
		/// </summary>
		protected void CheckAutoScroll(Vector2 _e)
		{		
			float width = Application.Instance.ViewportWidth;
			float height = Application.Instance.ViewportHeight;
			float fScrollScale = 1;
			Vector3 direction = Vector3.Zero;
			
			if(_e.X<80)
			{
				fScrollScale = 1-CalculateAutoScrollScale(_e.X,40,80);
				direction.X = -1 ;
			}
			else if(_e.X>width-80)
			{
				fScrollScale = CalculateAutoScrollScale(_e.X,width-80,width-40);
				direction.X = 1;
			}
			else 
			{
				direction.X = 0;
			}
			
			// The top edge scrolls toward +Z and the bottom toward -Z.
			if(_e.Y<80)
			{
				fScrollScale = 1-CalculateAutoScrollScale(_e.Y,40,80);
				direction.Z = 1;
			}
			else if(_e.Y>height-32)
			{
				fScrollScale = CalculateAutoScrollScale(_e.Y,height-32,height-8);
				direction.Z = -1;
			}
			else 
			{
				direction.Z = 0;
			}

			// Creates the driver once and afterwards only updates its speed and direction; leaving
			// all edge zones stops and drops it.
			if(direction.Z != 0 || direction.X != 0 )
			{
				if(m_CameraDriverPanning==null)
				{
					m_CameraDriverPanning = new Frontend.View.Camera.VisCameraDriverScrolling( 
						direction, //direction
						new Vector3(0.95f, 0f, 0.95f)*fScrollScale);  //speed
			            
					View.Camera.AddDriver( m_CameraDriverPanning, float.MinValue );
				}
				else
				{
					m_CameraDriverPanning.Velocity = new Vector3(0.95f, 0, 0.95f)*fScrollScale;
					m_CameraDriverPanning.Direction = direction;
				}
			}
			else if(m_CameraDriverPanning != null)
			{
				m_CameraDriverPanning.Stop();
				m_CameraDriverPanning = null;
			}
		}
		
		private float CalculateAutoScrollScale(float value , float min , float max)
		{
			// Maps value to 0..1 across [min, max], clamping outside values; min and max must
			// differ.
			return (MathTools.Clamp(value , min , max) - min)/(max-min);
		}

		public virtual void SetIsDragging(bool _bIsDragging)
		{
		}
		public virtual void HandleItemPlacement( Vector2 _inputPos )
		{
		}
		public virtual void HandleFreeModeMove(Vector2 _inputPos)
		{
		}
		

		public EPlacementMode GetPlacementMode()
		{
			return m_ePlacementMode;
		}
		public EFreeModeInitiator GetFreeModeInitiator()
		{
			return m_eFreeModeInitiator;
		}

		public Vector2	InputPos						{ get { return m_LastRegisteredInputPos; } }
		public int		ItemId							{ set { m_iItemId = value; } }
	}

}
