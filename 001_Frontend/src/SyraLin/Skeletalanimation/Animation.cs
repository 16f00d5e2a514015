using System.IO;

using SyraLin.Math;

namespace SyraLin.Skeletalanimation
{
    // Destructible structure containing all animation informations for a single
    // animation. Meaning, there's a single animation usually containing tracks for
    // all bones possibly influenced by this animatino. This animation contains
    // all key frames for all its bones. The overall animation structure resembles
    // something like a piano-roll.
    // Bone tracks themselves accumulate in an array of 
    public class Animation
    {
        public enum AddressMode
        {
            Clamp = 0,
            Repeat
        }

        public enum TangentMode
        {
            Step = 0,
            Linear,
            Hermite
        }

        public enum Completness
        {
            Full = 0,
            Partial,
            NoInformation
        }

        public enum TrackType
        {
            Translation = 1,
            Rotation = 2,
            Scale = 3,
        }

        public struct ControlPoint
        {
            public Vector4 Point;
            public Vector4 Tangent;
        }

        public struct TrackInfo
        {
            public int Address;
            public uint Length;
            public TrackType Type;
            public int Joint;
        }

        protected uint[] m_Tags;
        protected TrackInfo[] m_TrackInfos;
        protected float[] m_ControlPointsX;
        protected ControlPoint[] m_ControlPointsY;
        protected float m_Duration;
        protected AddressMode m_AddressMode;
        protected TangentMode m_TangentMode = TangentMode.Linear;
        protected Completness m_Completness = Completness.NoInformation;


        /// <summary>
        /// Reads one animation record. The reader must be positioned at it, and the record is
        /// consumed completely, so the next record can follow.
        /// </summary>
        public Animation(int joints, int version, BinaryReader reader)
        {
            // Retrieve bone tags, meaning all joints that could possibly and explicitly are influenced by this
            // animation.
            m_Tags = new uint[reader.ReadInt32()];
            int a;

            for (a = 0; a < m_Tags.Length; a++)
            {
                m_Tags[a] = reader.ReadUInt32();
            }

            int totalTracks = 0;


            // There is one track count per skeleton joint, and tracks are stored in joint order.
            // The counts are used to give each track its joint.
            int[] counts = new int[joints];


            //actually, there can be several tracks refering to the same joint.
            for (a = 0; a < counts.Length; a++)
            {
                counts[a] = reader.ReadInt32();
                totalTracks += counts[a];
            }

            //ignore unknown value
            reader.ReadUInt32();

            //read duration
            m_Duration = reader.ReadSingle();
            // A zero duration would turn every normalized key time into a division by zero, so it
            // is treated as 1.
            if (m_Duration == 0.0f)
            {
                m_Duration = 1.0f;
            }

            // Create track infos
            m_TrackInfos = new TrackInfo[totalTracks];

            var controlpointsX = new System.Collections.Generic.List<float>();
            var controlpointsY = new System.Collections.Generic.List<ControlPoint>();

            var jointNumber = 0;
            var jointNumberCount = 0;

            //fast forward until i reach the first joint with an assigned animation track
            //this is impossible for a valid animation dataset, but sadly happens quite often
            //we're still using a possibly broken model, cause we might still be able to
            //export it properly afterwards in the next generation of the pipeline.
            for (; jointNumber < counts.Length; jointNumber++)
            {
                if (counts[jointNumber] != 0)
                    break;
            }
            if (jointNumber < counts.Length)
            {
                jointNumberCount = counts[jointNumber];
            }

            // Tracks share two flat arrays. Each track keeps its start Address and Length within
            // them.
            for (var i = 0; i < m_TrackInfos.Length; i++)
            {
                var trackType = reader.ReadUInt32();

                // Codes 4-6 map to the same types as 1-3. Codes 7-9 are treated as translation.
                // Any other code leaves Type at its default of 0.
                switch (trackType)
                {
                    case 4: // Translation, inverted, local
                    case 1:

                        m_TrackInfos[i].Type = TrackType.Translation;
                        break;
                    case 5: // Rotation, inverted, local
                    case 2:
                        m_TrackInfos[i].Type = TrackType.Rotation;
                        break;
                    case 6: // Scale, inverted, local
                    case 3:
                        m_TrackInfos[i].Type = TrackType.Scale;
                        break; // Scale

                    case 7:
                    case 8:
                    case 9:
                        m_TrackInfos[i].Type = TrackType.Translation;
                        break;
                }

                m_TrackInfos[i].Address = controlpointsX.Count;
                m_TrackInfos[i].Length = reader.ReadUInt32();
                m_TrackInfos[i].Joint = jointNumber;

                for (int j = 0; j < m_TrackInfos[i].Length; j++)
                {
                    //set global time, might get scaled later.
                    var time = reader.ReadSingle();
                    // Key times are stored as a fraction of the duration. A key at 0.5s in a 2s
                    // clip is stored as 0.25.
                    controlpointsX.Add(time / m_Duration);

                    // Read vertex and tangents, all that needs to be done here. Track type has
                    // been massaged above.
                    var vertex = new ControlPoint();
                    vertex.Point = new Vector4 (
                        reader.ReadSingle(),
                        reader.ReadSingle(),
                        reader.ReadSingle(),
                        reader.ReadSingle()
                    );
                    vertex.Tangent = new Vector4(
                        reader.ReadSingle(),
                        reader.ReadSingle(),
                        reader.ReadSingle(),
                        reader.ReadSingle()
                    );
                    controlpointsY.Add(vertex);
                }

                // The track just read belongs to jointNumber. Once that joint's count runs out,
                // the reader moves to the next joint that has tracks.
                jointNumberCount--;
                if (jointNumberCount == 0)
                {
                    jointNumber++;
                    for (; jointNumber < counts.Length - 1; jointNumber++)
                    {
                        if (counts[jointNumber] != 0)
                            break;
                    }
                    if (jointNumber < counts.Length)
                    {
                        jointNumberCount = counts[jointNumber];
                    }
                }
            }

            m_ControlPointsX = controlpointsX.ToArray();
            m_ControlPointsY = controlpointsY.ToArray();
        }

        // Retrieves symbolic tags the animation has been created with. This aims at
        // describing the animation means for sake of selecting it at a given time.
        public uint[] Tags
        {
            get
            {
                return m_Tags;
            }
        }

        // Number of animation tracks. They are of different type and affect bones
        // in a unique way.
        public int NumTracks
        {
            get
            {
                return m_TrackInfos.Length;
            }
        }

        // Locates track in x-dimension, which is time.
        public int FindControlPoint(float time, uint track)
        {
            TrackInfo pInfo = m_TrackInfos[track];
            int startIndex = pInfo.Address;
            int l = 0, h = (int)pInfo.Length;

            while (l < h)
            {
                int m = (l + h) >> 1;

                if (time < m_ControlPointsX[startIndex + m])
                {
                    h = m;
                }
                else if ((m + 1 < h) && time >= m_ControlPointsX[startIndex + m + 1])
                {
                    l = m;
                }
                else
                {
                    return m;
                }
            }
            return -1; // Not found
        }

        public TrackInfo GetTrackInfo(uint track)
        {
            return m_TrackInfos[track];
        }

        // X-Component of control point. This is time.  
        public float[] ControlPointsX
        {
            get
            {
                return m_ControlPointsX;
            }
        }

        // Y-Component of control point. This is value and tangent.
        public ControlPoint[] ControlPointsY
        {
            get
            {
                return m_ControlPointsY;
            }
        }

        public float Duration
        {
            get
            {
                return m_Duration;
            }
        }

        public AddressMode AnimationAddressMode
        {
            get
            {
                return m_AddressMode;
            }
        }

        public TangentMode AnimationTangentMode
        {
            get
            {
                return m_TangentMode;
            }
        }

    }
}
