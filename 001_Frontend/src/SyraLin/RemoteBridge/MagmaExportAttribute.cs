/*
 * Declares an empty, internal attribute class that carries no data and serves only as a marker.
 */
using System;

namespace SyraLin.RemoteBridge
{
    class MagmaExportAttribute : Attribute { }
}
