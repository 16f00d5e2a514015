/*
 * Carries an effect and its scheduled phase, positions, loop count and phase-end callback into 3D
 * drawing.
 */
using System;
using Magma.Shared;
using SyraLin.Math;

namespace Magma.NUI
{
    public class EffectJob: Job3D
    {
        public IEffect Effect;
        public string ScheduledPhase;
        public Vector2? SourcePosition, TargetPosition;
        public int PhaseLoopCount;
        public Action<string> PhaseEndedAction;
    }

}
