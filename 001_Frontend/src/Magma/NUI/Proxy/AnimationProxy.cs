using System.ComponentModel;
using Magma.NUI.Animation;


namespace Magma.NUI.Proxy
{
    /// <summary>
    /// Proxy of animation node.
    /// </summary>
    public class AnimationProxy : GroupProxy
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationProxy"/> class.
        /// </summary>
        /// <param name="_proxyFactory">The ProxyFactory the returned instancec will reside.</param>
        /// <param name="nodePath">The HOT location of the proxy node.</param>
        internal AnimationProxy(ProxyFactory _proxyFactory, string nodePath) : base(_proxyFactory, nodePath, NodeType.AnimationNode)
        {
        }

        /// <summary>
        /// Sets the current animation state.
        /// </summary>
        /// <value>The current animation state.</value>
        [Browsable(false)]
        public State CurrentState
        {
            set
            {
                // The StartTrack field of State only affects the first state set on an animation,
                // so later sets only change NextTrack.
                this.SetProperty("CurrentState", value);
            }
        }

        /// <summary>
        /// State used in <see cref="CurrentState"/>
        /// </summary>
        public struct State
        {
            /// <summary>
            /// The next animation track
            /// </summary>
            public EAnimationTrack NextTrack;
            /// <summary>
            /// The start animation track. Has only an affect on the first setting of state for this animation.
            /// </summary>
            public EAnimationTrack? StartTrack;
        }
    }
}
