using System;
using System.Collections.Generic;
using SyraLin.Camera;
using SyraLin.Math;
using Frontend.ExtensionMethods;

namespace Frontend.View.Camera
{
    /// <summary>
    /// Class for the camera in battle.
    /// </summary>
    public class VisCamera : BaseCamera
    {
		/// <summary>
		/// Per-side distances, in world units, that the ground point may drift past the movement
		/// border before movement outward is damped to nothing.
		/// </summary>
		public struct RectMargin
		{
			public float	Top;
			public float	Left;
			public float	Bottom;
			public float	Right;
		}

		public event Changed	ZoomFactorChanged;
        private View m_View;
        /// <summary>
        /// Flag that determines, if this camera can be controlled by user input.
        /// </summary>
        private bool m_bIsControlled;
		/// <summary>
		/// Flag which causes us to be able to move out of the movement boundaries.
		/// </summary>
		private bool m_FreeMode;
        /// <summary>
        /// Delayed camera drivers. These will be issued to the camera after 
        /// a defined delay.
        /// </summary>
        private List<KeyValuePair<float, VisCameraDriver>> m_CameraDriverDelayed;
        /// <summary>
        /// List of active camera drivers for this camera. Drivers are used
        /// to initiate demands on this camera and let the camera fulfill
        /// this demand. Please see the detailed documentation in 
        /// <see cref="VisCameraDriver"/> for further information.
        /// </summary>
        private List<VisCameraDriver> m_CameraDriver;
		/// <summary>
		/// Camera border
		/// </summary>
		private BoundingBox	m_MovementBorder;
		/// <summary>
		/// ClampPosition divides by each side, so every side should be positive.
		/// </summary>
		private RectMargin	m_MaxOverSizeDistance;
        private bool m_bClampXTopScreen;
		protected Matrix m_RotationMatrix;

		private Vector3 m_GroundOffsetMin;
		private Vector3 m_GroundOffsetMax;	// depends on the height value of the camera

		/// <summary>
		/// Bezier control points: only Z (a pitch angle) is ever read; Y carries a height but the
		/// curve is sampled only for Z.
		/// </summary>
		private Vector3 m_PitchPoint1; // depends on the zoom factor of the camera
		private Vector3 m_PitchPoint2; // depends on the zoom factor of the camera
		private Vector3 m_PitchPoint3; // depends on the zoom factor of the camera

		private double	m_Pitch;
		private double	m_PitchMin;
		private double	m_PitchMax;



		private float m_HeightDefault;
		private float m_HeightMin;		// minimum height of the camera
		private float m_HeightMax;		// maximum height of the camera
		private float m_HeightOld;
		private float m_Scale;
		/// <summary>
		/// 0 puts the camera at m_HeightMin, 1 at m_HeightMax.
		/// </summary>
		private float m_ZoomFactor;		// zoom factor of the camera: value in the interval[0,1]
		private bool m_PitchEnabled;
        /// The value of the top border ratio.
        private float m_TopBorderRatio; // 0 .. 1 .. 2 (for optimized top border rendering)
        private Vector3 m_TopBorderPitchDirection;
        private float m_TopBorderHeight;
		private Vector3 m_LookAt;


		/// <summary>
		/// Driver that moved the camera back to the movement border.
		/// </summary>
		private VisCameraDriverMoveToMovementBorder	m_DriverMoveToMovementBorder;

		// ------------------------------------------------------------------------
		public VisCamera(View _view, BoundingBox _movementBorder, RectMargin _maxOverSizeDistance, float _minPitch, float _maxPitch, float _topBorderPitch, float _defaultHeight, float _minHeigth, float _maxHeight, float _topBorderHeight, bool _bClampXTopScreen = false)
		{
			m_View					= _view;
			m_CameraDriver			= new List<VisCameraDriver>();
			m_CameraDriverDelayed	= new List<KeyValuePair<float, VisCameraDriver>>();
			m_RotationMatrix		= Matrix.Identity;
			DirectionChanged		+= OnDirectionChanged;
			// A camera built with pitch limits looks down at its pitch: SetZoomFactor applies it
			// (nothing else ever sets this flag, and Init already places the camera by the pitch).
			m_PitchEnabled			= true;
			Init(_movementBorder, _maxOverSizeDistance, _minPitch, _maxPitch, _topBorderPitch, _defaultHeight, _minHeigth, _maxHeight, _topBorderHeight, _bClampXTopScreen);
		}

		// ------------------------------------------------------------------------
		public void Init(BoundingBox _movementBorder, RectMargin _maxOverSizeDistance, float _minPitch, float _maxPitch, float _topBorderPitch, float _defaultHeight, float _minHeigth, float _maxHeight, float _topBorderHeight, bool _bClampXTopScreen = false)
		{
			m_Scale						= 1.0f;

			m_MovementBorder			= _movementBorder;
			m_MaxOverSizeDistance		= _maxOverSizeDistance;

			m_HeightDefault				= _defaultHeight;
			m_HeightMin					= _minHeigth;
			m_HeightMax					= _maxHeight;
			m_PitchMin					= _minPitch;
			m_PitchMax					= _maxPitch;

            // Fixed top-border look direction, pitched about X; it is turned by m_RotationMatrix
            // when used.
            m_TopBorderPitchDirection = Vector3.Transform(Vector3.UnitZ, Matrix.FromRotationX(_topBorderPitch));
            m_TopBorderHeight = _topBorderHeight;

			// Point2 is passed twice to a cubic Bezier, so the curve bends toward the middle
			// pitch. Zoom 0 samples t = 1 and gives PitchMin; zoom 1 gives PitchMax.
			m_PitchPoint1 = new Vector3(0, m_HeightMax, (float)m_PitchMax);
			m_PitchPoint2 = new Vector3(0, m_HeightMin, (float)(m_PitchMin + (m_PitchMax - m_PitchMin)/2.0f));
			m_PitchPoint3 = new Vector3(0, m_HeightMin, (float)m_PitchMin);

            m_bClampXTopScreen          = _bClampXTopScreen;

			m_ZoomFactor				= 0.0f;
			// With zoom 0 the curve parameter is 1, so this yields PitchMin.
			m_Pitch						= MathTools.CalculateBezierPoint(1.0f - m_ZoomFactor, m_PitchPoint1, m_PitchPoint2, m_PitchPoint2, m_PitchPoint3).Z;
			m_HeightOld					= m_HeightMin;

			// Puts the camera back by h * tan(pitch), so the point it looks at on the ground sits
			// near the origin.
			m_Position					= new Vector3(0, m_HeightMin, -(m_HeightMin * (float)System.Math.Tan(m_Pitch)));

			// Must run before SetDefaultZoom: the zoom change moves Position, and clamping reads
			// GroundOffset.
			CalculateGroundOffset();

			m_TopBorderRatio			= 0.0f;

			SetDefaultZoom();
		}

		public override Vector3 GetCameraDirection()
        {
            if (m_TopBorderRatio == 0.0f)
            {
                return Direction;
            }

			// Ratios above 1 extrapolate past the top-border direction rather than stopping at it.
			return Vector3.Lerp(Direction, Vector3.Transform(m_TopBorderPitchDirection, m_RotationMatrix), m_TopBorderRatio);
		}

		public override Vector3 GetCameraPosition()
        {
            if (m_TopBorderRatio == 0.0f)
            {
                return m_Position;
            }

            Vector3 vResult = m_Position;
            vResult.Y = MathTools.Lerp(m_Position.Y, m_TopBorderHeight, m_TopBorderRatio);
            return vResult;
		}

		/// <summary>
		/// Scales the movement of the camera so that it fits the maximum movement border.
		/// This is used to shrink the movement area to a "cheese" like structure.
		/// </summary>
		/// <param name="_positionWorld">Desired camera position.</param>
		/// <returns>Camera position whose movement fits the camera movement border.</returns>
		protected virtual Vector3 ClampPosition(Vector3 _positionWorld)
		{
			// The clamp works on the step from the current position, so only the step is damped
			// and the camera never jumps back to the border.
			Vector3 vScaledPosition			= _positionWorld - Position;
			Vector3 vCurrentViewPosition	= _positionWorld + this.GroundOffset;

			// clamp x
			if (vCurrentViewPosition.X <= m_MovementBorder.Min.X)
			{
				// Only movement further outward is damped; moving back toward the map passes
				// unchanged.
				if (vScaledPosition.X < 0)
				{
					float fBoundRelativeDistance		= Math.Abs(m_MovementBorder.Min.X - this.PositionGround.X);
					// Example: Left = 10 and the ground point 5 units past the border gives factor
					// 0.5, so the step is halved; at 10 or more the step becomes 0.
					float fScaleFactor					= MathTools.Clamp(fBoundRelativeDistance / m_MaxOverSizeDistance.Left, 0, 1);
					vScaledPosition.X					= vScaledPosition.X * (1 - fScaleFactor);
				}
			} 
			else if (vCurrentViewPosition.X >= m_MovementBorder.Max.X)
			{
				if (vScaledPosition.X > 0)
				{
					float fBoundRelativeDistance		= Math.Abs(this.PositionGround.X - m_MovementBorder.Max.X);
                    vScaledPosition.X                   = vScaledPosition.X * Math.Max(0, (1 - Math.Min(fBoundRelativeDistance / m_MaxOverSizeDistance.Right, 1)));
				}
			}

			// clamp z
			if (vCurrentViewPosition.Z <= m_MovementBorder.Min.Z)
			{
				if (vScaledPosition.Z < 0)
				{
					float fBoundRelativeDistance		= Math.Abs(m_MovementBorder.Min.Z - this.PositionGround.Z);
                    vScaledPosition.Z                   = vScaledPosition.Z * Math.Max(0, (1 - Math.Min(fBoundRelativeDistance / m_MaxOverSizeDistance.Bottom, 1)));
				}
			} 
			else if (vCurrentViewPosition.Z >= m_MovementBorder.Max.Z)
			{
                // Unlike the other sides, the distance is computed before the direction test, but
                // it is only applied to outward steps.
                float fBoundRelativeDistance = Math.Abs(this.PositionGround.Z - m_MovementBorder.Max.Z);
                float fScaleFactor = Math.Min(fBoundRelativeDistance / m_MaxOverSizeDistance.Top, 1);
                
                if(vScaledPosition.Z > 0)
                {
					vScaledPosition.Z					= vScaledPosition.Z * Math.Max(0, (1 - fScaleFactor));
				}
			}

			return Position + vScaledPosition;
		}

		private void CalculateGroundOffset()
		{
			// Fixed 40 degrees, independent of m_Pitch. Example: height 10 gives a ground offset
			// of (0, -10, about 8.39).
			float fPhi = MathTools.DegreesToRadians(40.0f);
			m_GroundOffsetMin = new Vector3(0.0f, -m_HeightMin, m_HeightMin * (float)System.Math.Tan(fPhi));
			m_GroundOffsetMax = new Vector3(0.0f, -m_HeightMax, m_HeightMax * (float)System.Math.Tan(fPhi));
		}

		private void OnDirectionChanged()
		{
			// Keep world Y as up unless the view direction is parallel to it. In that case up is
			// derived from the direction instead, so up never equals the direction.
			if (m_Up != Vector3.UnitY && m_Direction != Vector3.UnitY && -m_Direction != Vector3.UnitY)
			{
				this.Up = Vector3.UnitY;
			}
			else if (m_Direction == m_Up || -m_Direction == m_Up)
			{
				Quaternion rot = Quaternion.FromTwoNormalizedVectors(Vector3.UnitZ, m_Direction);
				this.Up = Vector3.Transform(Vector3.UnitY, rot).Normalized;
			}
		}

        public override Vector3 Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                // Equal positions return before clamping, and again after it, so the base setter
                // only runs on a real change.
                if (base.Position == value)
                    return;

				Vector3 vNewPosition	= value;

				if (!this.FreeMode)
				{
					vNewPosition		= ClampPosition(vNewPosition);
				}

				if (base.Position == vNewPosition)
					return;

                base.Position = vNewPosition;
            }
        }

		/// <summary>
		/// Gets the camera's movement border
		/// </summary>
		public BoundingBox MovementBorder
		{
			get { return m_MovementBorder; }
			set
			{
				if(m_MovementBorder == value)
					return;

				m_MovementBorder = value;
			}
		}

		/// <summary>
		/// Gets the camera's movement border max relaxed distance in each dimension
		/// </summary>
		public RectMargin MaxOverSizeDistance
		{
			get { return m_MaxOverSizeDistance; }
		}

		/// <summary>
		/// Gets a value containing the offset to the position of the camera that hits the ground.
		/// </summary>
		public Vector3 GroundOffset
		{
			// Interpolated linearly with the zoom factor, so the offset follows the current
			// height.
			get { return Vector3.Lerp(m_GroundOffsetMin, m_GroundOffsetMax, ZoomFactor); }
		}

		/// <summary>
		/// Gets / sets a value indicating whether we are allowed to move out of the movement boundaries.
		/// </summary>
		public bool FreeMode
		{
			get { return m_FreeMode; }

			set
			{
				if(m_FreeMode == value)
				{
					return;
				}

				m_FreeMode = value;

				if(!m_FreeMode)
				{
					// Leaving free mode snaps the current position back within the damped area at
					// once.
					this.Position = ClampPosition(this.Position);

					// A return driver is only started when the user is not steering. An existing
					// live driver is reused, so drivers are never stacked.
					if (!m_bIsControlled)
					{
						if (m_DriverMoveToMovementBorder == null ||
							m_DriverMoveToMovementBorder.IsDisposed)
						{
							m_DriverMoveToMovementBorder = new VisCameraDriverMoveToMovementBorder(5f);
							AddDriver(m_DriverMoveToMovementBorder);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets whether the camera pitch is in use.
		/// </summary>
		public bool	PitchEnabled
		{
			get
			{
				return m_PitchEnabled;
			}
		}

		/// <summary>
		/// Gets / sets the zoom factor of the camera.
		/// Value in the interval [0;1].
		/// </summary>
		public float ZoomFactor
		{
			get
			{
				return m_ZoomFactor;
			}
			set
			{
				SetZoomFactor(value);
			}
		}

		/// <summary>
		/// Maximum pitch.
		/// </summary>
		public float PitchMax
		{
			get
			{
				return (float)m_PitchMax;
			}
		}

		/// <summary>
		/// Minimum pitch.
		/// </summary>
		public float PitchMin
		{
			get
			{
				return (float)m_PitchMin;
			}
		}

		/// <summary>
		/// Maximum height.
		/// </summary>
		public float HeightMax
		{
			get
			{
				return m_HeightMax;
			}
		}

		/// <summary>
		/// Minimum height.
		/// </summary>
		public float HeightMin
		{
			get
			{
				return m_HeightMin;
			}
		}

		/// <summary>
		/// The scale applied to the HeightMin/HeightMax values.
		/// </summary>
		public float ScaleFactor
		{
			get
			{
				return m_Scale;
			}
		}

		/// <summary>
		/// Matrix used for the camera direction.
		/// </summary>
		public Matrix RotationMatrix
		{
			get
			{
				return m_RotationMatrix;
			}
		}

		// ------------------------------------------------------------------------
		/// <summary>
		/// Sets the current zoom factor of the camera. This results in increasing or
		/// decreasing the camera's height and adjusting the camera pitch so that at
		/// the end outside the playing field it is nearly top-down.
		/// </summary>
		/// <param name="_newZoomFactor">Current zoom factor of the camera [0-1].</param>
		private void SetZoomFactor(float _newZoomFactor, bool _force = false)
		{
			// Values outside [0,1] are clamped. _force recomputes even when the zoom is unchanged,
			// which is needed after heights, pitch or rotation change.
			if(Version.UseOldVersion)
			{
				SetZoomFactor_OLD(_newZoomFactor, _force);
				return;
			}
			float fZoomFactor				= MathTools.Clamp(_newZoomFactor, 0.0f, 1.0f);

			if((m_ZoomFactor == fZoomFactor) && !_force)
				return;

			m_ZoomFactor					= fZoomFactor;			

			float fNewHeight				= MathTools.Lerp(m_HeightMin, m_HeightMax, m_ZoomFactor);

			if(PitchEnabled)
			{
				// calculate old distance-projection
				float distanceOld = m_HeightOld * (float)System.Math.Tan(m_Pitch);

				// calculate new pitch
				Vector3 vPitchPoint = MathTools.CalculateBezierPoint(1 - m_ZoomFactor, m_PitchPoint1, m_PitchPoint2, m_PitchPoint2, m_PitchPoint3);
				m_Pitch = vPitchPoint.Z;

				// calculate new position
				float distance = fNewHeight * (float)System.Math.Tan(m_Pitch);

				// Y changes by the height delta instead of being set outright, so any extra height
				// offset already in Position survives zooming.
				Position		= new Vector3(Position.X, Position.Y - m_HeightOld + fNewHeight, Position.Z + distanceOld - distance);

				// calculate new direction    
				m_LookAt		= new Vector3(Position.X, Position.Y - fNewHeight, Position.Z + distance) - Position;
				Direction		= Vector3.Transform(m_LookAt, m_RotationMatrix).Normalized;
			}
			else
			{
				Position		= new Vector3(Position.X, fNewHeight, Position.Z);
			}

			// update height
			m_HeightOld			= fNewHeight;

			if(ZoomFactorChanged != null)
			{
				ZoomFactorChanged();
			}
		}

		/// <summary>
		/// Sets the zoom factor that matches the default height of the camera.
		/// </summary>
		public void SetDefaultZoom()
		{
			// Requires HeightMax != HeightMin. Example: min 10, max 30 and default 20 give zoom
			// 0.5.
			SetZoomFactor((m_HeightDefault - m_HeightMin) / (m_HeightMax - m_HeightMin), false);
		}

		/// <summary>
		/// Multiplies the current heights, so scaling is cumulative: two calls with 2 give 4 times
		/// the heights. m_Scale keeps only the last value.
		/// </summary>
		public void SetScaleRatio(float _scale)
		{
			m_Scale = _scale;

			m_HeightDefault *= _scale;
			m_HeightMin *= _scale;
			m_HeightMax *= _scale;

			CalculateGroundOffset();

			SetZoomFactor(m_ZoomFactor, true);
		}

		public void SetPitch(float _minPitch, float _maxPitch)
		{
			m_PitchMin = _minPitch;
			m_PitchMax = _maxPitch;

			m_PitchPoint1 = new Vector3(0, m_HeightMax, (float)m_PitchMax);
			m_PitchPoint2 = new Vector3(0, m_HeightMin, (float)(m_PitchMin + (m_PitchMax - m_PitchMin)/2.0f));
			m_PitchPoint3 = new Vector3(0, m_HeightMin, (float)m_PitchMin);

			// calculate new pitch
			m_Pitch				= MathTools.Clamp((m_PitchMin * (1.0f - m_ZoomFactor)) + (m_PitchMax * m_ZoomFactor), m_PitchMin, m_PitchMax);

			SetZoomFactor(m_ZoomFactor, true);
		}

		public void SetHeight(float _minHeight, float _maxHeight)
		{
			// Inputs are unscaled; the last value from SetScaleRatio is applied.
			m_HeightMin = _minHeight * m_Scale;
			m_HeightMax = _maxHeight * m_Scale;

			CalculateGroundOffset();

			SetZoomFactor(m_ZoomFactor, true);
		}

		/// <summary>
		/// Sets the rotation of the camera.
		/// </summary>
		public void SetRotationMatrix(Matrix _m)
		{
			if(Version.UseOldVersion)
			{
				SetRotationMatrix_OLD(_m);
				return;
			}

			m_RotationMatrix							= _m;

			if(!FreeMode)
			{
				// Outside free mode, a rotation also resets the zoom to the default height.
				SetZoomFactor((m_HeightDefault - m_HeightMin) / (m_HeightMax - m_HeightMin), true);
			}
			else
			{
				Direction							= Vector3.Transform(m_LookAt, m_RotationMatrix).Normalized;
			}
		}

		public bool IsControlled
		{
			set
			{
				if(m_bIsControlled == value)
				{
					return;
				}

				m_bIsControlled = value;

				if(!this.FreeMode)
				{
					if (!m_bIsControlled)
					{
						if (m_DriverMoveToMovementBorder == null ||
							m_DriverMoveToMovementBorder.IsDisposed)
						{
							m_DriverMoveToMovementBorder = new VisCameraDriverMoveToMovementBorder(5f);
							AddDriver(m_DriverMoveToMovementBorder);
						}
					}
					else
					{
						if (m_DriverMoveToMovementBorder != null)
						{
							RemoveDriver(m_DriverMoveToMovementBorder);
							m_DriverMoveToMovementBorder	= null;
						}
					}
				}
			}
		}

		public Vector3 PositionGround
		{
			get
			{
				return Position + this.GroundOffset;
			}
		}

        public float TopBorderRatio
        {
            get { return this.m_TopBorderRatio; }
            set { m_TopBorderRatio = value; }
        }

        /// <summary>
        /// Adds a camera driver to the camera. The newly added driver
        /// will be initiated after the given <paramref name="_startTime"/>.
        /// </summary>
        /// <param name="_driver">Cam driver to be added./</param>
        /// <param name="_startTime">Start time of this camera driver.</param>
        public void AddDriver(VisCameraDriver _driver, float _startTime = float.MinValue)
        {
            // float.MinValue or a time already reached starts the driver immediately; later times
            // queue it.
            if (_startTime != float.MinValue &&
                _startTime > m_View.Scene.Timer.Time)
            {
                m_CameraDriverDelayed.Add(new KeyValuePair<float, VisCameraDriver>(_startTime, _driver));
                return;
            }

            // A driver whose Init fails is disposed at once and never added.
            if (_driver.Init(m_View, this) == true)
            {
                m_CameraDriver.Add(_driver);
            }
            else
            {
                _driver.Dispose();
            }
        }

        /// <summary>
        /// Removes the given driver from the camera.
        /// </summary>
        /// <param name="_driver">Driver to be removed.</param>
        public void RemoveDriver(VisCameraDriver _driver)
        {
            if (m_CameraDriver.Remove(_driver) == true)
            {
                _driver.Dispose();
            }
        }

        public void ClearDrivers()
        {
            foreach (VisCameraDriver cam in m_CameraDriver)
            {
                cam.Dispose();
            }
            m_CameraDriver.Clear();
        }

        /// <summary>
        /// Updates all camera drivers and removes all which returned 
        /// false or were disposed.
        /// </summary>
        public void UpdateDriver()
        {
            int i = 0;

            // Iterates backwards so RemoveAt does not skip entries.
            for (i = m_CameraDriverDelayed.Count - 1; i >= 0; --i)
            {
                KeyValuePair<float, VisCameraDriver> kvp = m_CameraDriverDelayed[i];
                if (kvp.Key <= m_View.Scene.Timer.Time)
                {
                    // float.MinValue forces immediate start instead of queuing again.
                    AddDriver(m_CameraDriverDelayed[i].Value, float.MinValue);
                    m_CameraDriverDelayed.RemoveAt(i);
                }
            }

            for (i = m_CameraDriver.Count - 1; i >= 0; --i)
            {
                // IsDisposed is tested first, so Update is never called on a disposed driver;
                // either case disposes and removes it.
                if (m_CameraDriver[i].IsDisposed ||
                    m_CameraDriver[i].Update() == false)
                {
                    m_CameraDriver[i].Dispose();
                    m_CameraDriver.RemoveAt(i);
                }
            }
        }

		private void SetZoomFactor_OLD(float _newZoomFactor, bool _force = false)
		{
			float fZoomFactor				= MathTools.Clamp(_newZoomFactor, 0.0f, 1.0f);

			if((m_ZoomFactor == fZoomFactor) && !_force)
				return;

			m_ZoomFactor					= fZoomFactor;			

			float fNewHeight				= MathTools.Lerp(m_HeightMin, m_HeightMax, m_ZoomFactor);

			if(PitchEnabled)
			{
				// calculate old distance-projection
				float distanceOld = m_HeightOld * (float)System.Math.Tan(m_Pitch);

				// calculate new pitch
				Vector3 vPitchPoint = MathTools.CalculateBezierPoint(1 - m_ZoomFactor, m_PitchPoint1, m_PitchPoint2, m_PitchPoint2, m_PitchPoint3);
				m_Pitch = vPitchPoint.Z;

				// calculate new position
				float distance		= fNewHeight * (float)System.Math.Tan(m_Pitch);

				Position			= new Vector3(Position.X, Position.Y - m_HeightOld + fNewHeight, Position.Z + distanceOld - distance);

				// calculate new direction    
				Vector3 fLookAt = new Vector3(Position.X, Position.Y - fNewHeight, Position.Z + distance) - Position;
				Direction		= Vector3.Transform(fLookAt.Normalized, m_RotationMatrix);
			}
			else
			{
				Position		= new Vector3(Position.X, fNewHeight, Position.Z);
			}

			// update height
			m_HeightOld			= fNewHeight;

			if (ZoomFactorChanged != null)
			{
				ZoomFactorChanged();
			}
		}

		public void SetRotationMatrix_OLD(Matrix _m)
		{
			m_RotationMatrix							= _m;
			SetZoomFactor((m_HeightDefault - m_HeightMin) / (m_HeightMax - m_HeightMin), true);
		}
    }
}
