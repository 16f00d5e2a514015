/*
 * Builds a transform from nine scalar producers, reading them all again on each GetSystem call.
 * The rotation angles go through Sin and Cos, so they are radians. The method assembles a 4x4
 * matrix whose first three rows are the rotated axes scaled per axis, with the translation in the
 * last row.
 */
using System;
using SyraLin.Math;

namespace SyraLin.Control.Math
{
    public class CoordinateSystem
    {
		#region Fields
        protected RequestSingle m_Sx;
        protected RequestSingle m_Sy;
        protected RequestSingle m_Sz;
        protected RequestSingle m_Rx;
        protected RequestSingle m_Ry;
        protected RequestSingle m_Rz;
        protected RequestSingle m_Tx;
        protected RequestSingle m_Ty;
        protected RequestSingle m_Tz;
		#endregion
		#region Constructors
        public CoordinateSystem(RequestSingle sx, RequestSingle sy, RequestSingle sz, RequestSingle rx, RequestSingle ry, RequestSingle rz, RequestSingle tx, RequestSingle ty, RequestSingle tz)
        {
            m_Sx = sx;
            m_Sy = sy;
            m_Sz = sz;
            m_Rx = rx;
            m_Ry = ry;
            m_Rz = rz;
            m_Tx = tx;
            m_Ty = ty;
            m_Tz = tz;
        }
		#endregion
		#region Methods
        public SyraLin.Math.CoordinateSystem GetSystem()
        {
            float rx = m_Rx();
            float ry = m_Ry();
            float rz = m_Rz();
            float sx = (float)System.Math.Sin(rx);
            float cx = (float)System.Math.Cos(rx);
            float sy = (float)System.Math.Sin(ry);
            float cy = (float)System.Math.Cos(ry);
            float sz = (float)System.Math.Sin(rz);
            float cz = (float)System.Math.Cos(rz);
            float sx_ = m_Sx();
            float sy_ = m_Sy();
            float sz_ = m_Sz();
            // The locals sx, sy and sz hold sines, while sx_, sy_ and sz_ hold the scales. For
            // example, angles 0, scales (2,3,4) and translation (5,6,7) give rows (2,0,0,0),
            // (0,3,0,0), (0,0,4,0) and (5,6,7,1).
            Matrix mat = new Matrix(cz * cy * sx_, sz * cy * sx_, -sy * sx_, 0.0f,
                                    (cz * sy * sx - sz * cx) * sy_, (sz * sy * sx + cz * cx) * sy_, cy * sx * sy_, 0.0f,
                                    (cz * sy * cx + sz * sx) * sz_, (sz * sy * cx - cz * sx) * sz_, cy * cx * sz_, 0.0f,
                                    m_Tx(), m_Ty(), m_Tz(), 1.0f);
            return new SyraLin.Math.CoordinateSystem(mat);
        }
		#endregion
    }
}
