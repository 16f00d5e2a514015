/*
 * Groups bounding boxes into one picking volume that answers ray hits and plane-side tests and can
 * be moved as a whole. A ray hits the volume if any box is hit. The volume is behind or in front
 * of a plane only if every box is, which holds trivially for an empty volume.
 */
using System.Collections.Generic;
using SyraLin.Math;

namespace Frontend.View
{
	public class PickingBoxVolume
	{
		public PickingBoxVolume ()
		{
		}

		public void Add (BoundingBox _box)
		{
            m_Boxes.Add(_box);
		}

        public bool Intersects(Ray _ray)
        {
            foreach (SyraLin.Math.BoundingBox box in m_Boxes)
            {
                if (box.Intersects(_ray))
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsCompletelyBehind(Plane _plane)
        {
            foreach (SyraLin.Math.BoundingBox box in m_Boxes)
            {
                if (!box.IsCompletelyBehind(_plane))
	            {
		            return false;
	            }
            }

            return true;
        }

        public bool IsCompletelyInFront(Plane _plane)
        {
            foreach (SyraLin.Math.BoundingBox box in m_Boxes)
            {
                if (!box.IsCompletelyInFront(_plane))
	            {
		            return false;
	            }
            }

            return true;
        }

        public Vector3 Center
        {
            get
            {
                Vector3 vCenter = Vector3.Zero;
                foreach (SyraLin.Math.BoundingBox box in m_Boxes)
                {
                    // Average of the box centres, summed as each centre divided by the count; an
                    // empty volume gives zero.
                    vCenter += box.Center/m_Boxes.Count;
                }

                return vCenter;
            }
        }

        /// <summary>
        /// Boxes are taken as placed relative to the current world position, so setting a new one
        /// shifts every box by the difference. For example, moving from (0,0,0) to (5,0,0) turns a
        /// box min of (1,1,1) into (6,1,1).
        /// </summary>
        public Vector3 PositionWorld
	    {
		    set
            {
                if (m_PositionWorld == value)
                {
                    return;
                }
                
                List<SyraLin.Math.BoundingBox> boxes = new List<BoundingBox>();
                foreach (SyraLin.Math.BoundingBox box in m_Boxes)
                {
                    boxes.Add(new BoundingBox(box.Min - m_PositionWorld + value, box.Max - m_PositionWorld + value));
                }

                m_Boxes.Clear();
                m_Boxes.AddRange(boxes);

                m_PositionWorld = value;
		    }
	    }

        
	    private Vector3								m_PositionWorld = Vector3.Zero;
        private List<SyraLin.Math.BoundingBox> m_Boxes = new List<SyraLin.Math.BoundingBox>();
	}
}
