using SyraLin.Math;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Magma.NUI.Animation;
using Magma.Shared.Attributes;

namespace Magma.NUI
{
    /// <summary>
    /// The "Pie" is a coloured circle that can span through a specified angle from <see cref="StartAngle"/> to <see cref="EndAngle"/>.
    /// </summary>
    [Toolbox(@"pack://application:,,,/Magma.NUI;component/Images/Pie.png", "Pie", "NUI")]
    public class Pie : Bitmap
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Pie"/> class.
        /// </summary>
        public Pie()
        {
            // The node type is set before any data is applied so the pie is handled as a pie
            // rather than a plain bitmap.
            Type = NodeType.Pie;

            StartAngle = 0;
            // Both animations are created up front because Deserialize reads into them without a
            // null check.
            StartAngleAnimation = new Animation<float>(this);
            // A fresh pie spans 0 to 270 degrees, drawing three quarters of a circle.
            EndAngle = 270;
            EndAngleAnimation = new Animation<float>(this);
        }

        /// <summary>
        /// Sets the data from a given <see cref="NodeData"/> object to this node
        /// </summary>
        /// <param name="nodeData">The <see cref="NodeData"/> object to copy the data from.</param>
        public override void SetData(NodeData nodeData)
        {
            // The base data is applied first, so only the angle keys are handled here and all
            // other keys are left to the base class.
            base.SetData(nodeData);

            foreach(var dataEntry in nodeData.Data)
            {
                switch(dataEntry.Key)
                {
                    case "StartAngle":
                        StartAngle = GetNodeData<float>(dataEntry.Value);
                        break;
                    case "EndAngle":
                        EndAngle = GetNodeData<float>(dataEntry.Value);
                        break;
                    default:
                        break;
                }
            }
        }

        public float StartAngle { get; set; }

        /// <summary>
        /// The animation value is an offset added to the base angle. For example, a StartAngle of 0
        /// with an animation value of 45 draws from 45 degrees.
        /// </summary>
        private float StartAngleAnimated
        {
            get
            {
                // The animation can be null once InternalInitialize drops an empty one in static
                // mode, so the bare angle is used then.
                return this.StartAngleAnimation != null ? this.StartAngle + this.StartAngleAnimation.GetValue() : this.StartAngle;
            }
        }

        public Animation<float> StartAngleAnimation { get; private set; }

        private float EndAngleAnimated
        {
            get
            {
                return this.EndAngleAnimation != null ? this.EndAngle + this.EndAngleAnimation.GetValue() : this.EndAngle;
            }
        }

        public float EndAngle { get; set; }

        public Animation<float> EndAngleAnimation { get; private set; }

        /// <summary>
        /// Only animations that still exist are reported, so an empty one dropped in static mode is
        /// no longer driven.
        /// </summary>
        internal override List<IAnimation> GetAnimations()
        {
            List<IAnimation> animations = base.GetAnimations();
            if (StartAngleAnimation != null)
            {
                animations.Add(StartAngleAnimation);
            }

            if (EndAngleAnimation != null)
            {
                animations.Add(EndAngleAnimation);
            }
            return animations;
        }

        protected override void DrawInternal(Vector4 _color, Vector4 _colorAdditive, IDrawContext _context, Matrix _location)
        {
            // The angles are read once so that the drawn values and the values in any error
            // message are the same.
            float startAngle = this.StartAngleAnimated;
            float endAngle = this.EndAngleAnimated;

            try
            {
                // Angles are kept in degrees on the node and converted to radians only when
                // drawing.
                _context.DrawPie(m_Brush, _location, _color, _colorAdditive, LayoutedRect.TopLeft.X, LayoutedRect.TopLeft.Y, LayoutedRect.Width, LayoutedRect.Height, ConvertToRadians(startAngle), ConvertToRadians(endAngle));
            }catch(Exception e)
            {
                // The failure is rethrown with the geometry, angles, flags and node path so a bad
                // pie can be found. The original exception is kept only as text.
                throw new ArgumentException(string.Format("Pie rendering problem. x={0}, y={1}, width={2}, height={3}, startAngle={4}, endAngle={5}, flags={6}, NodePath={7}. Reason: {8}",LayoutedRect.TopLeft.X,  LayoutedRect.TopLeft.Y, LayoutedRect.Width, LayoutedRect.Height, startAngle, endAngle, (short)m_eNodeFlags, NuiManager.Instance.GetNodePath(this), e.ToString()));
            }
        }

        protected override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);

            // The version number is read to keep the stream position, but its value does not
            // change what follows.
            reader.ReadInt32(); // Version

            // Each angle is immediately followed by its animation in the stream, so this read
            // order must match the writer.
            StartAngle = reader.ReadSingle();
            // This relies on the constructor having created the animation. A null animation would
            // throw here.
            this.StartAngleAnimation.Deserialize(reader);

            EndAngle = reader.ReadSingle();
            this.EndAngleAnimation.Deserialize(reader);
        }

        #region Copy
        /// <summary>
        /// Creates a copy of this node but only adds images and positions reference. No dynamic state informations (for example: child nodes) are added
        /// </summary>
        public override Node ShallowCopy()
        {
            Pie copy = new Pie();
            // A shallow copy carries only the base angles. The copy keeps the fresh, unbound
            // animations from its constructor.
            CopyFields(copy);

            return copy;
        }

        /// <summary>
        /// Copies the fields of this instance to the given target.
        /// </summary>
        /// <param name="target">The target to copy the fields to.</param>
        protected void CopyFields(Pie target)
        {
            base.CopyFields(target);

            target.StartAngle = StartAngle;
            target.EndAngle = EndAngle;
        }

        /// <summary>
        /// Creates a deep copy of this <see cref="Node"/> instance. Including all its children.
        /// </summary>
        public override Node DeepCopy()
        {
            // Animations are deep-copied with the copy as their owner so that animating the copy
            // does not move the original.
            Pie copy = (Pie)base.DeepCopy();
            copy.StartAngleAnimation = this.StartAngleAnimation != null ? this.StartAngleAnimation.DeepCopy(copy) : null;
            copy.EndAngleAnimation = this.EndAngleAnimation != null ? this.EndAngleAnimation.DeepCopy(copy) : null;

            return copy;
        }

        /// <summary>
        /// Enforce a reference clone of animations on deserialized instance
        /// </summary>
        public override void CloneConstructor()
        {
            base.CloneConstructor();

            if (StartAngleAnimation != null)
            {
                // A deserialized instance shares its animation objects, so each one is rebound to
                // this node through a reference clone.
                StartAngleAnimation = StartAngleAnimation.ReferenceClone(this);
            }

            if (EndAngleAnimation != null)
            {
                EndAngleAnimation = EndAngleAnimation.ReferenceClone(this);
            }
        }
        #endregion

        protected override void InternalInitialize()
        {
            base.InternalInitialize();

            // In static mode an animation with no tracks can never change, so it is detached and
            // dropped to avoid evaluating it every frame.
            if (NuiManager.s_eMode == NuiManager.EMode.Game)
            {
                if (this.StartAngleAnimation != null && this.StartAngleAnimation.Tracks.Count == 0)
                {
                    // The owner is cleared before the reference is dropped so the animation no
                    // longer points back at this node.
                    this.StartAngleAnimation.Owner = null;
                    this.StartAngleAnimation = null;
                }
                if (this.EndAngleAnimation != null && this.EndAngleAnimation.Tracks.Count == 0)
                {
                    this.EndAngleAnimation.Owner = null;
                    this.EndAngleAnimation = null;
                }
            }
        }
    }
}
