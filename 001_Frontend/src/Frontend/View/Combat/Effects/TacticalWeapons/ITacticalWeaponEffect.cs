/*
 * Tactical weapon effect contract: a write-only Progress, an impact with an optional completion
 * callback, and disposal.
 */
using System;

namespace Frontend.View.Combat.Effects.TacticalWeapons
{
    public interface ITacticalWeaponEffect
    {
        void Dispose();
        void PlayImpact(string _sImpactEffect, Action _callback = null);

        float Progress { set; }
    }
}
