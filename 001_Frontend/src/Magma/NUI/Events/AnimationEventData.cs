/*
 * Holds the from and to animation states and a position for an animation event.
 */
using Magma.NUI.Animation;
using SyraLin.Math;

namespace Magma.NUI.Events
{
    public struct AnimationEventData
    {
        public AnimationState FromState;
        public AnimationState ToState;
        public double Position;
    }
}
