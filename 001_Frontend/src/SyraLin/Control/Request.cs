/*
 * Declares parameterless getter delegates, one per value type, from bool and numbers to vectors,
 * coordinate systems and sound identifiers; each returns its value when invoked.
 */
using SyraLin.Math;
using SyraLin.Sound;

namespace SyraLin.Control
{
    public delegate bool RequestBoolean();

    public delegate CoordinateSystem RequestCoordinateSystem();

    public delegate int RequestInt32();

    public delegate float RequestSingle();

    public delegate Identifier RequestSoundIdentifier();

    public delegate uint RequestUInt32();

    public delegate Vector2 RequestVector2();

    public delegate Vector3 RequestVector3();

    public delegate Vector4 RequestVector4();
}
