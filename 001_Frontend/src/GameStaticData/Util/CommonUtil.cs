/*
 * Plain XML data holders for geometry, with floats stored as attributes, plus conversions into the
 * SyraLin.Math types used at runtime. Vectors, rectangles and boxes can be converted; MDQuaternion
 * and MDVector2 only carry values here.
 */
using System.Xml.Serialization;
using SyraLin.Math;

namespace GameStaticData.Util
{
    [XmlType("BoundingBox")]
    public class MDBoundingBox
    {
        public MDVector3 Min;
        public MDVector3 Max;

        /// <summary>
        /// Min and Max must both be set, since each is converted through MDVector3.ToVector3.
        /// </summary>
        public BoundingBox ToBoundingBox()
        {
            return new BoundingBox(Min.ToVector3(), Max.ToVector3());
        }
    }

    [XmlType("BoundingRect")]
    public class MDBoundingRect
    {
        [XmlAttribute()]
        public float X;
        [XmlAttribute()]
        public float Y;
        [XmlAttribute()]
        public float Width;
        [XmlAttribute()]
        public float Height;

        /// <summary>
        /// Passes X and Y as the rectangle's position vector, and Width and Height unchanged.
        /// </summary>
        public BoundingRect ToBoundingRect()
        {
            return new BoundingRect(new Vector2(X, Y), Width, Height);
        }
    }

    [XmlType("Quaternion")]
    public class MDQuaternion
    {
        [XmlAttribute()]
        public float X;
        [XmlAttribute()]
        public float Y;
        [XmlAttribute()]
        public float Z;
        [XmlAttribute()]
        public float W;
    }

    [XmlType("Vector2")]
    public class MDVector2
    {
        [XmlAttribute()]
        public float X;
        [XmlAttribute()]
        public float Y;
    }

    [XmlType("Vector3")]
    public class MDVector3
    {
        [XmlAttribute()]
        public float X;
        [XmlAttribute()]
        public float Y;
        [XmlAttribute()]
        public float Z;

        public Vector3 ToVector3()
        {
            return new Vector3(X, Y, Z);
        }
    }
}
