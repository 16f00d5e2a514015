/*
 * Caches vertex input layouts for one shader input signature, keyed by the data signature ids
 * bound in the device's vertex buffer slots. Device.CalculateInputLayout picks a storage by the
 * shader input signature id and passes its slot array to CalculateInputLayout. A lookup fills a
 * shared static int array wrapped by a static Key, so a cache hit allocates nothing. A miss builds
 * one mapping per shader input by matching element names against the slots' signatures, then
 * stores the result under a fresh copy of the ids. The static key must exist before any lookup:
 * ReinitializeStaticFields nulls it and InitializeStaticFields recreates it.
 */
using System;
using System.Collections.Generic;
using OpenTK.Graphics.ES20;
using System.Linq;

namespace SyraLin.Display.OpenGLES2
{
    public abstract partial class Device : IDevice
    {
        /// <summary>
        /// A shader specific storage for inputs.
        /// </summary>
        public class VertexShaderInputStorage
        {
            /// <summary>
            /// Nulls the shared compare array and key; CalculateInputLayout cannot run again until
            /// InitializeStaticFields has recreated them.
            /// </summary>
            [SyraLin.Base.MergerCustomReset]
            internal static void VersionChangeReset()
            {
                ReinitializeStaticFields();
            }

            internal static void VersionChangeRestart()
            {
                InitializeStaticFields();
            }

            /// <summary>
            /// Bumps the reset counter first, then recreates the shared compare array and key.
            /// </summary>
            internal static void VersionChangeInit()
            {
                ResetStaticFields();
                InitializeStaticFields();
            }

            /// <summary>Stores a compare slot array for the CalculateInputLayout method.</summary>
            private static int[] s_CompareSlots = new int[16];
            /// <summary>Stores a compare slot for the CalculateInputLayout method.</summary>
            private static Key s_CompareKey = new Key(s_CompareSlots);

            /// <summary>
            /// The compare key wraps s_CompareSlots itself, so writing into the array changes what
            /// the key compares; the two are always replaced together, as in both methods here.
            /// </summary>
            public static void ReinitializeStaticFields()
			{
				s_CompareKey = null;
				s_CompareSlots = null;
			}
			public static void InitializeStaticFields()
			{
				s_CompareSlots = new int[16];
				s_CompareKey = new Key(s_CompareSlots);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
			public static void ResetStaticFields()
			{
			    Frontend.VersionManager.ResetCounter++;
			}
            /// <summary>
            /// Holds the int array by reference without copying it, so a key stored in a dictionary
            /// must own an array that nothing writes to afterwards.
            /// </summary>
            public class Key
            {
                protected int[] m_VertexSignatures;

                public Key(int[] vertexSignatures)
                {
                    m_VertexSignatures = vertexSignatures;
                }
                /// <summary>
                /// Each id is shifted in 4 bits at a time and ORed: ids 1 and 2 in a two-entry key
                /// give (1 &lt;&lt; 4) | 2 = 18. Earlier entries are shifted past bit 31 and drop
                /// out, so with 16 entries only the last eight ids shape the hash; the Dictionary
                /// still tells keys apart through Equals.
                /// </summary>
                public override int GetHashCode()
                {
                    int value = 0;
                    for (int i = 0; i < m_VertexSignatures.Length; ++i)
                    {
                        value <<= 4;
                        value |= m_VertexSignatures[i];
                    }
                    return value;
                }
                /// <summary>
                /// Keys are equal when both arrays have the same length and the same id at every
                /// index.
                /// </summary>
                public override bool Equals(object obj)
                {
                    var key = ((Key)obj);
                    int[] slots = key.m_VertexSignatures;

                    if (m_VertexSignatures.Length != slots.Length)
                        return false;

                    for (int i = 0; i < m_VertexSignatures.Length; ++i)
                    {
                        if (m_VertexSignatures[i] != slots[i])
                            return false;
                    }
                    return true;
                }
            }
            /// <summary>The signature of the shader input.</summary>
            protected DataSignature m_Signature;
            /// <summary>Stores all created layouts.</summary>
            private Dictionary<Key, InputLayout> m_Layouts = new Dictionary<Key, InputLayout>();

            /// <summary>Initializes this input storage.</summary>
            public VertexShaderInputStorage(DataSignature signature)
            {
                m_Signature = signature;
            }

            /// <summary>
            /// Calculates the input layout based on the given vertex buffer slots.
            /// </summary>
            internal InputLayout CalculateInputLayout(VertexBufferSlot[] slots)
            {
                // slots.Length must be at most 16, the length of s_CompareSlots; Device passes its
                // 16-entry slot array, so every entry is overwritten on each call. Example: slot 0
                // holding signature 3 and all other slots empty give {3, 0, 0, ...}, where 0
                // stands for no signature because signature ids start at 1.
                for (int i = 0; i < slots.Length; ++i)
                    s_CompareSlots[i] = slots[i].m_Signature != null ? slots[i].m_Signature.Id : 0;

                InputLayout layout;
                // A hit returns the cached layout without any allocation.
                if (m_Layouts.TryGetValue(s_CompareKey, out layout))
                    return layout;

                // Mappings are indexed by each input element's Offset, which
                // Device.GetProgramInputSignature fills with the attribute location, so the array
                // covers locations 0..max. Example: inputs at locations 0 and 2 give three
                // entries, and entry 1 keeps its zeroed default.
                int max = 0;
                foreach (DataSignatureElement element in m_Signature.Elements)
                    max = System.Math.Max(max, element.Offset);

                InputLayout.InputMapping[] mappings = new InputLayout.InputMapping[max + 1];
                foreach (DataSignatureElement element in m_Signature.Elements)
                {
                    // Slots are searched in order and the first one with an element of the same
                    // name wins. Example: if slots 0 and 1 both carry a TEXCOORD element, the
                    // mapping takes buffer slot 0 and that slot's element offset.
                    for (int i = 0; i < slots.Length; ++i)
                    {
                        var signature = slots[i].m_Signature;
                        if (signature != null)
                        {
                            for (int j = 0; j < signature.Elements.Length; ++j)
                            {
                                if (signature.Elements[j].Name == element.Name)
                                {
                                    mappings[element.Offset].m_BufferSlot = i;
                                    mappings[element.Offset].m_Offset = signature.Elements[j].Offset;
                                    ConvertVertexFormat(signature.Elements[j].Format, out mappings[element.Offset].m_DataType, out mappings[element.Offset].m_Normalized, out mappings[element.Offset].m_Size);
                                    break;
                                }
                            }
                            // A name match with an unsupported format leaves m_Size at 0, so the
                            // search goes on into later slots; an input that no slot provides
                            // keeps its default mapping.
                            if (mappings[element.Offset].m_Size != 0)
                                break;
                        }
                    }
                }

                layout = new InputLayout(mappings);
                // A separate copy becomes the stored key, because s_CompareSlots is overwritten by
                // the next lookup and would otherwise change a stored key in place.
                int[] tempslots = new int[slots.Length];
                for (int i = 0; i < tempslots.Length; ++i)
                    tempslots[i] = slots[i].m_Signature != null ? slots[i].m_Signature.Id : 0;

                Key key = new Key(tempslots);

                m_Layouts.Add(key, layout);
                return layout;
            }

            /// <summary>
            /// Conerts a format to an opengl format type.
            /// </summary>
            protected void ConvertVertexFormat(Format format, out All dataType, out bool normalized, out int size)
            {
                // Yields the GL component type, whether integer data is normalized to 0..1, and
                // the component count. Example: R8G8B8A8_UNorm gives UnsignedByte, normalized, 4
                // components; R32G32_Float gives Float, not normalized, 2.
                switch (format)
                {
                    case Format.R32_Float:
                        dataType = All.Float;
                        normalized = false;
                        size = 1;
                        return;
                    case Format.R32G32_Float:
                        dataType = All.Float;
                        normalized = false;
                        size = 2;
                        return;
                    case Format.R32G32B32_Float:
                        dataType = All.Float;
                        normalized = false;
                        size = 3;
                        return;
                    case Format.R32G32B32A32_Float:
                        dataType = All.Float;
                        normalized = false;
                        size = 4;
                        return;
                    case Format.R32_UInt:
                        dataType = All.UnsignedInt;
                        normalized = false;
                        size = 1;
                        return;
                    case Format.R32G32_UInt:
                        dataType = All.UnsignedInt;
                        normalized = false;
                        size = 2;
                        return;
                    case Format.R32G32B32_UInt:
                        dataType = All.UnsignedInt;
                        normalized = false;
                        size = 3;
                        return;
                    case Format.R32G32B32A32_UInt:
                        dataType = All.UnsignedInt;
                        normalized = false;
                        size = 4;
                        return;
                    case Format.R8_UInt:
                        dataType = All.UnsignedByte;
                        normalized = false;
                        size = 1;
                        return;
                    case Format.R8G8_UInt:
                        dataType = All.UnsignedByte;
                        normalized = false;
                        size = 2;
                        return;
                    case Format.R8G8B8_UInt:
                        dataType = All.UnsignedByte;
                        normalized = false;
                        size = 3;
                        return;
                    case Format.R8G8B8A8_UInt:
                        dataType = All.UnsignedByte;
                        normalized = false;
                        size = 4;
                        return;
                    case Format.R8G8B8_UNorm:
                        dataType = All.UnsignedByte;
                        normalized = true;
                        size = 3;
                        return;
                    case Format.R8G8B8A8_UNorm:
                        dataType = All.UnsignedByte;
                        normalized = true;
                        size = 4;
                        return;
                    default:
                        // Unsupported formats report size 0, which CalculateInputLayout treats as
                        // not found.
                        dataType = 0;
                        normalized = false;
                        size = 0;
                        return;
                }
            }
        }
    }
}
