/*
 * Plays back a recorded camera track, moving the view camera along sampled positions, directions
 * and up vectors. The constructor asks the resource manager to load the track and passes
 * CameraTrackLoaded as the callback that fills the sample lists and the duration. InitInternal
 * puts the camera at the first samples and leaves playback unstarted. Start schedules playback
 * after a delay. Update then turns elapsed time into a 0..1 ratio that UpdateCamera applies to all
 * three lists by linear interpolation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Frontend.Data;
using SyraLin.Draw;
using SyraLin.Math;
using Math = System.Math;

namespace Frontend.View.Camera
{
    public class VisCameraDriverTrackingShot : VisCameraDriver
    {
        private Vector3 m_ReferencePosition = Vector3.Zero;
        private float m_StartTime;
        private float m_Duration;
        /// <summary>
        /// The lists start empty, so UpdateCamera leaves the camera untouched until the track has
        /// been loaded. Each list may hold a different number of samples.
        /// </summary>
        private List<Vector3> m_Positions = new List<Vector3>();
        private List<Vector3> m_Directions = new List<Vector3>();
        private List<Vector3> m_UpVectors = new List<Vector3>();

        public VisCameraDriverTrackingShot(string _cameraTrackFile, Vector3 _referencePosition)
        {
            m_ReferencePosition = _referencePosition;

            Application.Instance.ResManager.LoadCamera("DATA:" + _cameraTrackFile, CameraTrackLoaded, null);
        }

        void CameraTrackLoaded(byte[] _data, object _context)
        {
            // The layout is a version int, a crc uint, the fps as a double, then three blocks,
            // each a count followed by that many float triples.
            using (var br = new BinaryReader(new MemoryStream(_data)))
            {
                // skip version and crc
                br.ReadInt32();
                br.ReadUInt32();

                // read pos values
                var fps = br.ReadDouble();
                // Only the position count sets the length: 120 positions at 30 fps give m_Duration
                // = 4 seconds. Directions and up vectors are stretched over that same span.
                var numPos = br.ReadInt32();
                m_Positions = new List<Vector3>(numPos);
                for (int i = 0; i < numPos; ++i)
                    m_Positions.Add(new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle()));

                // read dir values
                var numDirs = br.ReadInt32();
                m_Directions = new List<Vector3>(numDirs);
                for (int i = 0; i < numDirs; ++i)
                    m_Directions.Add(new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle()));

                // read up vector
                var numUpVectors = br.ReadInt32();
                m_UpVectors = new List<Vector3>(numUpVectors);
                for (int i = 0; i < numUpVectors; ++i)
                    m_UpVectors.Add(new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle()));

                // figure out duration
                m_Duration = (float)(numPos / fps);
            }
        }

        protected override bool InitInternal()
        {
            // A negative start time marks playback as not started, so Update holds the camera
            // until Start is called.
            m_StartTime = -1;
            UpdateCamera(0);
            return true;
        }

        public void Start(float _delay)
        {
            m_StartTime = View.Scene.Timer.Time + _delay;
        }

        public override bool Update()
        {
            var time = View.Scene.Timer.Time;
            if (m_StartTime < 0 || 
                time < m_StartTime)
                return true;

            var t = time - m_StartTime;
            // Clamping to 1 holds the camera on the last samples once the duration has passed.
            var ratio = Math.Min(t / m_Duration, 1);

            UpdateCamera(ratio);

            // Returns true while waiting or playing, and false on the update where the track
            // reaches its end.
            return ratio != 1;
        }

        void UpdateCamera(float _ratio)
        {
            if(m_Positions.Count > 0)
                VisCamera.Position = m_ReferencePosition + GetNextValue(_ratio, m_Positions);
            
            if(m_Directions.Count > 0)
                VisCamera.Direction = GetNextValue(_ratio, m_Directions);
            
            if(m_UpVectors.Count > 0)
                VisCamera.Up = GetNextValue(_ratio, m_UpVectors);
        }

        /// <summary>
        /// Maps the ratio onto evenly spaced samples: with 5 samples the interval is 0.25, so ratio
        /// 0.6 gives index 2 and a local ratio of (0.6 - 0.5) / 0.25 = 0.4 between samples 2 and 3.
        /// </summary>
        Vector3 GetNextValue(float _ratio, List<Vector3> _positions)
        {
            // special case for closed
            if (_ratio == 1 || _positions.Count == 1)
                return _positions[_positions.Count - 1];

            // find prev value
            var interval = 1.0f / (_positions.Count - 1);
            // The clamp keeps nextIndex + 1 inside the list when float rounding pushes the
            // quotient up to the last index.
            var nextIndex = (Math.Min((int)(_ratio / interval), _positions.Count - 2));

            // interpolate
            var localRatio = (_ratio - nextIndex * interval) / interval;
            var from = _positions[nextIndex];
            var to = _positions[nextIndex + 1];

            return Vector3.Lerp(from, to, localRatio);
        }
    }
}
