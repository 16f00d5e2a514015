/*
 * Reads a tree of value producers from a binary stream. Each node starts with an Int32 Type tag
 * followed by its payload or child nodes, and Load recurses into children in stream order. Leaves
 * are constants or entries from the caller's variables array. Inner nodes build vectors,
 * coordinate systems, products and keyframe lookups on top of their child producers. The result is
 * a delegate evaluated lazily, so child producers run again on every call. The stream must match
 * this layout exactly, and an unrecognised tag throws InvalidDataException.
 */
using System;
using System.IO;
using SyraLin.Math;

namespace SyraLin.Control
{
    public static class Control
    {
        public static object Load(BinaryReader reader, object[] variables = null)
        {
            // BinaryReader reads the tag as a little-endian Int32; any value outside the enum
            // falls to the default case.
            Type type = (Type)reader.ReadInt32();

            switch (type)
            {
                case Type.Null:
                    return null;
                case Type.UseVariable:
                    // The index is an Int32. variables must be non-null and contain that index,
                    // and the stored object must survive the cast its parent node applies.
                    return variables[reader.ReadInt32()];
                case Type.ConstantBoolean:
                    // Points at shared static methods, so the boolean constant carries no stored
                    // value of its own.
                    return reader.ReadBoolean() ? new RequestBoolean(Logic.ConstantBoolean.True) : new RequestBoolean(Logic.ConstantBoolean.False);
                case Type.ConstantSingle:
                    // The values 0 and 1 come back as shared cached producers.
                    return Math.ConstantSingle.CreateConstant(reader.ReadSingle());
                case Type.ConstantInt:
					return new RequestInt32(new Math.ConstantInt(reader.ReadInt32()).GetX);
				case Type.Vector2:
                    // C# evaluates arguments left to right, so children are read x first, then y.
                    // For example, tag 5, tag 3 with 1.5f, then tag 3 with 2f yields (1.5, 2).
                    return new RequestVector2(new Math.Vector2((RequestSingle)Load(reader, variables),
                                                              (RequestSingle)Load(reader, variables)).GetX);
                case Type.Vector3:
                    return new RequestVector3(new Math.Vector3((RequestSingle)Load(reader, variables),
                                                              (RequestSingle)Load(reader, variables),
                                                              (RequestSingle)Load(reader, variables)).GetX);
                case Type.Vector4:
                    return new RequestVector4(new Math.Vector4((RequestSingle)Load(reader, variables),
                                                              (RequestSingle)Load(reader, variables),
                                                              (RequestSingle)Load(reader, variables),
                                                              (RequestSingle)Load(reader, variables)).GetX);
                // Nine scalar children follow, in constructor order: three scales, three rotations
                // in radians, then three translations.
                case Type.CoordinateSystem:
                    return new RequestCoordinateSystem(new Math.CoordinateSystem((RequestSingle)Load(reader, variables),
                                                              (RequestSingle)Load(reader, variables),
                                                              (RequestSingle)Load(reader, variables),
                                                              (RequestSingle)Load(reader, variables),
                                                              (RequestSingle)Load(reader, variables),
                                                              (RequestSingle)Load(reader, variables),
                                                              (RequestSingle)Load(reader, variables),
                                                              (RequestSingle)Load(reader, variables),
                                                              (RequestSingle)Load(reader, variables)).GetSystem);
                case Type.Multiply:
                    return new RequestSingle(new Math.Multiply((RequestSingle)Load(reader, variables), (RequestSingle)Load(reader, variables)).GetX);
                // Layout is the input node, an Int32 count, then count pairs of Single X and
                // Single Y. GetY expects X ascending and at least one pair, a zero count fails on
                // the first evaluation, and a negative count throws when the array is allocated.
                case Type.LinearInterpolateSingle:
                    {
                        RequestSingle x = (RequestSingle)Load(reader, variables);
                        int length = reader.ReadInt32();
                        Math.InterpolateBase<Single>.Pair[] pairs = new Math.InterpolateBase<Single>.Pair[length];
                        for (int i = 0; i < length; ++i)
                        {
                            pairs[i].X = reader.ReadSingle();
                            pairs[i].Y = reader.ReadSingle();
                        }
                        return new RequestSingle(new Math.LinearSingleInterpolate(x, pairs).GetY);
                    }
                case Type.CubicInterpolateSingle:
                    {
                        RequestSingle x = (RequestSingle)Load(reader, variables);
                        int length = reader.ReadInt32();
                        Math.InterpolateBase<Single>.Pair[] pairs = new Math.InterpolateBase<Single>.Pair[length];
                        for (int i = 0; i < length; ++i)
                        {
                            pairs[i].X = reader.ReadSingle();
                            pairs[i].Y = reader.ReadSingle();
                        }
                        return new RequestSingle(new Math.CubicSingleInterpolate(x, pairs).GetY);
                    }
                // Same layout as the float case, but each Y is an Int32 while X stays Single.
                case Type.LinearInterpolateInt:
                    {
                        RequestSingle x = (RequestSingle)Load(reader, variables);
                        int length = reader.ReadInt32();
                        Math.InterpolateBase<Int32>.Pair[] pairs = new Math.InterpolateBase<Int32>.Pair[length];
                        for (int i = 0; i < length; ++i)
                        {
                            pairs[i].X = reader.ReadSingle();
                            pairs[i].Y = reader.ReadInt32();
                        }
                        return new RequestInt32(new Math.LinearInt32Interpolate(x, pairs).GetY);
                    }
                case Type.CubicInterpolateInt:
                    {
                        RequestSingle x = (RequestSingle)Load(reader, variables);
                        int length = reader.ReadInt32();
                        Math.InterpolateBase<Int32>.Pair[] pairs = new Math.InterpolateBase<Int32>.Pair[length];
                        for (int i = 0; i < length; ++i)
                        {
                            pairs[i].X = reader.ReadSingle();
                            pairs[i].Y = reader.ReadInt32();
                        }
                        return new RequestInt32(new Math.CubicInt32Interpolate(x, pairs).GetY);
                    }
                // Each Y is read as a one-byte Boolean.
                case Type.NoInterpolationBool:
                    {
                        RequestSingle x = (RequestSingle)Load(reader, variables);
                        int length = reader.ReadInt32();
                        Math.NoInterpolateBool.Pair[] pairs = new Math.NoInterpolateBool.Pair[length];
                        for (int i = 0; i < length; ++i)
                        {
                            pairs[i].X = reader.ReadSingle();
                            pairs[i].Y = reader.ReadBoolean();
                        }
                        return new RequestBoolean(new Math.NoInterpolateBool(x, pairs).GetY);
                    }
                default:
                    throw new InvalidDataException();
            }
        }


        /// <summary>
        /// These numeric values are the tags written in the stream, so changing one breaks existing
        /// data.
        /// </summary>
        public enum Type : int
        {
            Null = 0x0,
            UseVariable = 0x1,
            ConstantBoolean = 0x2,
            ConstantSingle = 0x3,
			ConstantInt = 0x4,
			Vector2 = 0x5,
            Vector3 = 0x6,
            Vector4 = 0x7,
            CoordinateSystem = 0x8,
            Multiply = 0x9,
            LinearInterpolateSingle = 0xA,
            LinearInterpolateInt = 0xB,
            NoInterpolationBool = 0xC,
            CubicInterpolateSingle = 0xD,
            CubicInterpolateInt = 0xE
        }
    }
}
