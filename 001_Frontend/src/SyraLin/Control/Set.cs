/*
 * Setter delegates that take one value and return nothing, one per type; they match the Request
 * getters type for type, plus a string setter that has no getter counterpart.
 */
using SyraLin.Math;
using SyraLin.Sound;

namespace SyraLin.Control
{
    public delegate void SetBoolean(bool value);

    public delegate void SetCoordinateSystem(CoordinateSystem value);

    public delegate void SetInt32(int value);

    public delegate void SetSingle(float value);

    public delegate void SetSoundIdentifier(Identifier value);

    public delegate void SetString(string value);

    public delegate void SetUInt32(uint value);

    public delegate void SetVector2(Vector2 value);

    public delegate void SetVector3(Vector3 value);

    public delegate void SetVector4(Vector4 value);
}
