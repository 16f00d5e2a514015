/*
 * Spatially indexes scene nodes in a quadtree over the X–Z extent of a fixed bounding box, with
 * every level stored back to back in one flat array of DAQNode cells. An element's volume is
 * scaled to integer coordinates on the finest grid, and the deepest level whose single cell still
 * holds both its min and max corner picks its cell. The cell index is kept on the element so
 * deletes and moves can find it again. Cells are created lazily, and adding or moving an element
 * also creates or raises every ancestor up to the root, which lets Query walk down from the root
 * and prune whole subtrees by frustum test.
 */
using System.Collections.Generic;
using System;

using Math = System.Math;

using SyraLin.Math;
using SyraLin.Geometry;

namespace SyraLin.Scene
{
    public class DAQ
    {

        /// <summary>
        /// Start index of each level in m_Level, indexed by level 1..depth; entry 0 is unused. For
        /// depth 4 it holds 0, 1, 5, 21.
        /// </summary>
        private int[] m_LevelPosition;
        /// <summary>
        /// All cells of all levels; level L holds 4^(L-1) cells laid out row by row with 2^(L-1)
        /// cells per row. Entries stay null until a cell is first needed.
        /// </summary>
        private DAQNode[] m_Level;
        private BoundingBox m_MaxBox;
        /// <summary>
        /// Number of levels; level 1 is the single root cell and level m_DepthLevel is the finest
        /// grid.
        /// </summary>
        private int m_DepthLevel;

        /// <summary>
        /// World width of one finest-grid cell along X and Z; the inverses below let ScaleX and
        /// ScaleZ multiply instead of divide.
        /// </summary>
        private float m_XScale;
        private float m_ZScale;

        private float m_InvXScale;
        private float m_InvZScale;

        public DAQ(int depth, BoundingBox maximalBox)
        {
            this.m_DepthLevel = depth;
            this.m_MaxBox = maximalBox;
            this.CalculateScaleing();
        }

        /// <summary>
        /// Derives cell sizes and the level layout from depth and the maximal box; every other
        /// member indexes through these values, so this runs in the constructor. Example with depth
        /// 3: resolution 4, levels of 1, 4 and 16 cells at offsets 0, 1 and 5, so m_Level gets 21
        /// entries.
        /// </summary>
        protected void CalculateScaleing()
        {
            var resolution = (1 << (m_DepthLevel - 1));
            m_XScale = (m_MaxBox.Max.X - m_MaxBox.Min.X) / resolution;
            m_ZScale = (m_MaxBox.Max.Z - m_MaxBox.Min.Z) / resolution;
            m_InvXScale = 1.0f / m_XScale;
            m_InvZScale = 1.0f / m_ZScale;

            //calculate cell numbers
            m_LevelPosition = new int[m_DepthLevel + 1];
            var leveltotalcells = 0;
            for (int i = 1; i < m_DepthLevel + 1; i++)
            {
                // Each level starts right after the previous one, whose size is 4^(i-2) cells.
                if (i != 1)
                    m_LevelPosition[i] = ((1 << (2 * (i - 2))) + m_LevelPosition[i - 1]);
                else
                    m_LevelPosition[i] = 0;

                // Adds 4^(i-1), the cell count of level i.
                leveltotalcells += (1 << (2 * (i - 1)));
            }
            m_Level = new DAQNode[leveltotalcells];
        }

        /// <summary>
        /// Files the element into the deepest cell that fully contains its X–Z footprint, creating
        /// that cell on demand, records the cell index on the element, then raises or creates its
        /// ancestors up to the element's top height.
        /// </summary>
        public void AddElement(Node element)
        {
            var box = element.Volume;
            var nodeData = GetNodeData(box);
            var cell = GetCell(nodeData);

            if (m_Level[cell] == null)
            {
                //calculate free boundingbox
                //range 0...(1 << level)
                var nl = m_DepthLevel - nodeData.m_NodeLevel;
                // The box spans the cell's extent at its level: shifting by nl turns the level
                // coordinate back into a finest-grid one. For depth 4, level 3 and X 1, nl is 1
                // and X runs from finest column 2 to 4. Y runs from 0 to the element's top, but
                // not below 0.
                var nodeBox = new BoundingBox(new Vector3(DescaleX((nodeData.m_X << nl)), 0, DescaleZ((nodeData.m_Z << nl))),
                    new Vector3(DescaleX(((nodeData.m_X + 1) << nl)), System.Math.Max(box.Max.Y, 0), DescaleZ(((nodeData.m_Z + 1) << nl))));

                //need to create a new cell
                var n = new DAQNode(nodeBox);
                n.Add(element);
                m_Level[cell] = n;
            }
            else
                m_Level[cell].Add(element);

            element.DAQIndex = cell;
            // Ancestors must exist for Query to reach this cell, because the tree walk stops at
            // the first null cell.
            this.UpdateParentHeight(nodeData, box.Max.Y);
        }

        /// <summary>
        /// Removes the element from the cell recorded on it and marks it unindexed with 0xffffffff;
        /// ancestor cells and their heights are left unchanged.
        /// </summary>
        public void DeleteElement(Node element)
        {
            var cell = element.DAQIndex;
            if (m_Level[cell] != null)
                m_Level[cell].Delete(element);
            element.DAQIndex = 0xffffffff;
        }

        /// <summary>
        /// Re-files an element after its volume changed, using the index stored by an earlier
        /// AddElement or MoveElement.
        /// </summary>
        public void MoveElement(Node element)
        {
            var box = element.Volume;
            var nodedata = GetNodeData(box);

            var ocell = element.DAQIndex;
            // When old and new cell match, only the cell's stored box is refreshed; ancestors are
            // raised only if UpdateBox returns true, and then to the element's top plus 5.
            var ncell = GetCell(nodedata);

            //remain in same cell?
            if (ocell == ncell)
            {
                //update height
                if (m_Level[ncell].UpdateBox(element))
                    UpdateParentHeight(nodedata, box.Max.Y + 5);
                return;
            }

            //delete from old cell (if exists)
            if (m_Level[ocell] != null)
                m_Level[ocell].Delete(element);

            //check if cell already exists
            if (m_Level[ncell] == null)
            {
                //calculate free boundingbox
                //range 0...(1 << level)

                var nl = m_DepthLevel - nodedata.m_NodeLevel;
                // Same cell box as in AddElement; the new cell is stored empty and filled by the
                // shared Add below.
                var nodeBox = new BoundingBox(new Vector3(DescaleX((nodedata.m_X << nl)), 0,
                    DescaleZ((nodedata.m_Z << nl))),
                    new Vector3(DescaleX(((nodedata.m_X + 1) << nl)), System.Math.Max(box.Max.Y, 0), DescaleZ(((nodedata.m_Z + 1) << nl))));

                //need to create a new cell
                var n = new DAQNode(nodeBox);
                m_Level[ncell] = n;
            }
            //add to next cell
            m_Level[ncell].Add(element);
            // Storing the new index keeps later deletes and moves pointed at the right cell.
            element.DAQIndex = ncell;
            this.UpdateParentHeight(nodedata, box.Max.Y);
        }

        /// <summary>
        /// Empties every existing cell but keeps the cell objects, so their boxes and heights
        /// remain for later adds.
        /// </summary>
        public void DeleteAll()
        {
            foreach (var n in m_Level)
            {
                if (n != null)
                    n.DeleteAll();
            }
        }

        protected DAQNodeData GetNodeData(BoundingBox box)
        {
            var mx = this.ScaleX(box.Min.X);
            var mz = this.ScaleZ(box.Min.Z);
            var xx = this.ScaleX(box.Max.X);
            var xz = this.ScaleZ(box.Max.Z);

            // If any scaled coordinate is at or beyond the grid resolution, or negative, bits
            // survive the shift by depth-1, and the box falls back to the root cell. With depth 4,
            // a coordinate of 8 shifts to 1.
            var quick = (mx | mz | xx | xz);
            quick >>= (m_DepthLevel - 1);
            if (quick != 0)
                return new DAQNodeData(1, 0, 0);

            // XOR marks the bits where the corners differ; each shift drops one finest-grid bit
            // and climbs one level until both corners share a cell. Example at depth 4: X 2..3
            // gives xm 1 and Z 5..5 gives zm 0, so one shift yields level 3 and cell (1, 2).
            var xm = mx ^ xx;
            var zm = mz ^ xz;
            var level = m_DepthLevel;
            var offset = 0;
            while ((xm + zm) != 0)
            {
                xm >>= 1;
                zm >>= 1;
                level--;
                offset++;
            }

            // Dropping the same number of bits from the min corner gives its cell coordinate at
            // the chosen level.
            mx >>= offset;
            mz >>= offset;

            var ret = new DAQNodeData(level, mx, mz);
            return ret;
        }

        /// <summary>
        /// Flattens level and coordinates into an array index: level offset plus Z times the level
        /// width 2^(level-1) plus X. For level 3, X 1, Z 2 that is 5 + 8 + 1 = 14.
        /// </summary>
        protected uint GetCell(DAQNodeData data)
        {
            return (uint)(m_LevelPosition[data.m_NodeLevel] + (data.m_Z << (data.m_NodeLevel - 1)) + (data.m_X));
        }

        /// <summary>
        /// Climbs from the parent of the given cell to the root. Missing ancestors are created with
        /// a box reaching the given height, and existing ones get UpdateHeight. The climb stops at
        /// the first existing ancestor whose UpdateHeight returns false; newly created ancestors
        /// never stop it.
        /// </summary>
        protected void UpdateParentHeight(DAQNodeData data, float height)
        {
            var parent = data;
            while (parent.m_NodeLevel > 1)
            {
                parent = this.GetParentData(parent);

                var cell = this.GetCell(parent);
                if (m_Level[cell] == null)
                {
                    //calculate free boundingbox
                    //range 0...(1 << level)
                    var nl = m_DepthLevel - parent.m_NodeLevel;
                    var nodeBox = new BoundingBox(new Vector3(DescaleX((parent.m_X << nl)), 0,
                        DescaleZ((parent.m_Z << nl))),
                        new Vector3(DescaleX(((parent.m_X + 1) << nl)), System.Math.Max(height, 0), DescaleZ(((parent.m_Z + 1) << nl))));

                    //need to create a new cell
                    m_Level[cell] = new DAQNode(nodeBox);
                } else if (!m_Level[cell].UpdateHeight(height))
                    return;
            }
        }

        /// <summary>
        /// Halving both coordinates gives the next coarser level, e.g. level 3 cell (1, 2) has
        /// parent level 2 cell (0, 1).
        /// </summary>
        protected DAQNodeData GetParentData(DAQNodeData data)
        {
            return new DAQNodeData(data.m_NodeLevel - 1, data.m_X >> 1, data.m_Z >> 1);
        }

        /// <summary>
        /// Scans the flat array and collects elements from every existing cell, with no tree walk.
        /// </summary>
        public void GetAll(List<Node> nodes)
        {
            for (int i = 0; i < m_Level.Length; ++i)
            {
                if (m_Level[i] != null)
                    m_Level[i].GetAll(nodes);
            }
        }

        /// <summary>
        /// Appends to nodes the elements that pass frustum culling, starting from the root cell.
        /// </summary>
        public void Query(BoundingFrustum frustum, List<Node> nodes)
        {
            this.TestAllChildMeshes(frustum, new DAQNodeData(1, 0, 0), nodes);
        }

        /// <summary>
        /// Appends the elements of a cell and, recursively, of all existing cells below it, without
        /// visibility tests. Children of (x, z) on the next level are (2x, 2z), (2x+1, 2z), (2x,
        /// 2z+1) and (2x+1, 2z+1).
        /// </summary>
        private void GetAllChildMeshes(DAQNodeData data, List<Node> nodes)
        {
            if (data.m_NodeLevel > m_DepthLevel)
                return;

            var node = this.GetNode(data);
            // A missing cell ends the branch; no element is skipped because adding an element
            // creates all of its ancestors.
            if (node == null)
                return;
            node.GetAll(nodes);

            if (data.m_NodeLevel + 1 > m_DepthLevel)
                return;
            var child = data;
            child.m_NodeLevel = (data.m_NodeLevel + 1);
            child.m_X = 2 * data.m_X;
            child.m_Z = 2 * data.m_Z;
            GetAllChildMeshes(child, nodes);
            child.m_X = 2 * data.m_X + 1;
            child.m_Z = 2 * data.m_Z;
            GetAllChildMeshes(child, nodes);
            child.m_X = 2 * data.m_X;
            child.m_Z = 2 * data.m_Z + 1;
            GetAllChildMeshes(child, nodes);
            child.m_X = 2 * data.m_X + 1;
            child.m_Z = 2 * data.m_Z + 1;
            GetAllChildMeshes(child, nodes);
        }

        /// <summary>
        /// A cell fully inside the frustum takes its whole subtree untested. A cell on the boundary
        /// tests its own elements one by one and recurses into its four children. Any other result
        /// drops the subtree.
        /// </summary>
        private void TestAllChildMeshes(BoundingFrustum frustum, DAQNodeData data, List<Node> nodes)
        {
            if (data.m_NodeLevel > m_DepthLevel)
                return;

            var node = this.GetNode(data);
            if (node == null)
                return;

            switch (FullIntersection.CheckIntersection(frustum, node.Box))
            {
                default:
                    return;
                case IntersectionType.In:
                    {
                        this.GetAllChildMeshes(data, nodes);
                        return;
                    }
                case IntersectionType.On:
                    {
                        node.TestNodes(frustum, nodes);

                        if (data.m_NodeLevel + 1 > m_DepthLevel)
                            return;
                        var child = new DAQNodeData(data.m_NodeLevel + 1, 2 * data.m_X, 2 * data.m_Z);
                        TestAllChildMeshes(frustum, child, nodes);
                        child.m_X = 2 * data.m_X + 1;
                        child.m_Z = 2 * data.m_Z;
                        TestAllChildMeshes(frustum, child, nodes);
                        child.m_X = 2 * data.m_X;
                        child.m_Z = 2 * data.m_Z + 1;
                        TestAllChildMeshes(frustum, child, nodes);
                        child.m_X = 2 * data.m_X + 1;
                        child.m_Z = 2 * data.m_Z + 1;
                        TestAllChildMeshes(frustum, child, nodes);
                        return;
                    }
            }
        }

        /// <summary>
        /// Truncates the offset from the box minimum to a finest-grid column; with Min.X 0 and cell
        /// width 10, X 25 gives 2.
        /// </summary>
        protected int ScaleX(float x)
        {
            return (int)((x - m_MaxBox.Min.X) * m_InvXScale);
        }

        protected int ScaleZ(float z)
        {
            return (int)((z - m_MaxBox.Min.Z) * m_InvZScale);
        }

        /// <summary>
        /// Inverse mapping that returns a column's lower edge in world units; column 2 with width
        /// 10 lies 20 above Min.X.
        /// </summary>
        protected float DescaleX(int x)
        {
            return x * m_XScale + m_MaxBox.Min.X;
        }

        protected float DescaleZ(int z)
        {
            return z * m_ZScale + m_MaxBox.Min.Z;
        }

        /// <summary>
        /// Turns any failure of the index computation or array access into an exception whose
        /// message carries the index, array length, level and coordinates.
        /// </summary>
        protected DAQNode GetNode(DAQNodeData data)
        {
            uint index = int.MaxValue;
            try
            {
                index = this.GetCell(data);
                return m_Level[index];
            }
            catch (Exception)
            {
                var msg = "index: {0} : nodecount: {1} nodelevel:{2} X:{3} Y:{4}";
                var s = String.Format(msg, index, m_Level.Length, data.m_NodeLevel, data.m_X, data.m_Z);

                throw new Exception(s);
            }
        }
    }
}
