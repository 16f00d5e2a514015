/*
 * Disposable effect with a readiness flag, hashed parameter setting, and a destruction event.
 */
using System;

namespace Magma.NUI
{
    public interface IEffect :IDisposable
    {
        bool IsReady { get; }
        void SetParameter(uint _iNodeHash, uint _iPropertyHash, object _Value);
        event EventHandler OnDestroyed;
    }
}
