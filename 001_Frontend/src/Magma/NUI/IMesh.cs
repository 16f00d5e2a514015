/*
 * Disposable mesh whose only member beyond Dispose is an IsReady flag.
 */
using System;

using SyraLin.Draw;
using SyraLin.Math;

namespace Magma.NUI
{
    public interface IMesh : IDisposable
    {
        bool IsReady { get; }
    }
}
