/*
 * Holds a node type and a dictionary that maps key names to pairs of a CLR type and a value, which
 * nodes such as ListBox read in SetData. Deserialize reads a header int, the node type and an
 * entry count. Each entry then gives a key, a type tag mapped through s_TypeMapping, a presence
 * flag and, when the flag is set, the value. The static constructor builds the type table and
 * ResetDataType rebuilds it, and every version-change hook calls ResetDataType. ResetReset sets
 * the table to null, so it must be rebuilt before Deserialize runs again.
 */
using SyraLin.Math;
using System;
using System.Collections.Generic;
using System.IO;


using Data = System.Collections.Generic.Dictionary<System.String, System.Collections.Generic.KeyValuePair<System.Type, System.Object>>;

namespace Magma.NUI
{ 
    public class NodeData
    {
        static NodeData()
        {
            s_TypeMapping = new Dictionary<ENodeDataType, Type>();
            s_TypeMapping[ENodeDataType.Bool]                   = typeof(Boolean);
            s_TypeMapping[ENodeDataType.Int]                    = typeof(Int32);
            s_TypeMapping[ENodeDataType.String]                 = typeof(String);
            s_TypeMapping[ENodeDataType.Float]                  = typeof(Single);
            s_TypeMapping[ENodeDataType.WindowStartupPosition]  = typeof(Window.WindowStartupPosition);
            s_TypeMapping[ENodeDataType.Vector2]                = typeof(SyraLin.Math.Vector2);
            s_TypeMapping[ENodeDataType.Measure]                = typeof(Measure);
            s_TypeMapping[ENodeDataType.TextAlignment]          = typeof(ETextAlignment);
            s_TypeMapping[ENodeDataType.NullableMeasure]        = typeof(Measure?);
        }

        public NodeData(NodeType _nodeType) : this(new Data(), _nodeType)
        {
        }

        public NodeData(Data _data, NodeType _nodeType)
        {
            Data        = _data;
            NodeType    = _nodeType;
        }

        public virtual NodeData DeepCopy()
        {
            // The dictionary is new, but its values are copied by reference, so a mutable object
            // stored as a value stays shared between the original and the clone.
            NodeData	clone	= (NodeData)MemberwiseClone();
            clone.Data = new Data();
            foreach(var keyvalue in Data)
            {
                clone.Data[keyvalue.Key] = keyvalue.Value;
            }

            return clone;
        }

        public Data Data { get; private set; }

        public NodeType NodeType { get; set; }

		/// <summary>
		/// Maps each serialized type tag to the CLR type stored next to the value. A tag missing
		/// from the table throws KeyNotFoundException before its value is read.
		/// </summary>
		internal static Dictionary<ENodeDataType, Type> s_TypeMapping;

        internal static NodeData Deserialize(BinaryReader reader)
        {
            // The leading int is read only to advance past it.
            reader.ReadInt32();

            NodeType nodeType = NodeType.Node;
            nodeType = (NodeType)reader.ReadInt32();

            NodeData nodeData = new NodeData(nodeType);

            int			iKeyCount	= reader.ReadInt32();
            for (int iKey = 0; iKey < iKeyCount; iKey++)
            {
                string			keyValue					= reader.ReadString();
                ENodeDataType	type						= (ENodeDataType)reader.ReadInt32();
                object			data						= null;
                Type			dataType					= s_TypeMapping[type];

                // When the flag is false, no value bytes follow; the entry is still stored, with
                // its mapped type and a null value, so readers see the key.
                bool			hasValue					= reader.ReadBoolean();

                if (hasValue == true)
                {
                    switch (type)
                    {
                        case ENodeDataType.Bool:                { data = reader.ReadBoolean();																			break;  }
                        case ENodeDataType.Int:                 { data = reader.ReadInt32();																			break;  }
                        case ENodeDataType.String:              { data = reader.ReadString();																			break;  }
                        case ENodeDataType.Float:               { data = reader.ReadSingle();																			break;  }
                        case ENodeDataType.WindowStartupPosition:{ data = (Window.WindowStartupPosition)reader.ReadInt32();												break;  }
                        case ENodeDataType.Vector2:             { data = new Vector2(reader.ReadSingle(), reader.ReadSingle());											break;  }
                        // Both measure tags read the unit as a four-byte int, whereas
                        // Measure.Deserialize reads a single byte, so the two layouts are not
                        // interchangeable.
                        case ENodeDataType.NullableMeasure:     { data = new Measure { Count = reader.ReadSingle(), Unit = (Unit)reader.ReadInt32() };							break;  }
                        case ENodeDataType.Measure:             { data = new Measure { Count = reader.ReadSingle(), Unit = (Unit)reader.ReadInt32() };							break;  }
                        case ENodeDataType.TextAlignment:       { data = (ETextAlignment)reader.ReadInt32();															break;  }

                        // A tag that has a table entry but no case above throws here, stopping the
                        // read partway through the stream.
                        default:
                            throw new NotImplementedException("You must do this. Artists will thank you for that.");
                    }
                }

                // If a key repeats in the stream, the later entry overwrites the earlier one.
                nodeData.Data[keyValue]	= new KeyValuePair<Type, object>(dataType, data);
            }

			return nodeData;
        }

        public static void ResetReset()
        {
            s_TypeMapping = null;
        }

        /// <summary>
        /// Builds the same table as the static constructor, and the two must stay in step because
        /// Deserialize depends on it.
        /// </summary>
        public static void ResetDataType()
        {
            s_TypeMapping = new Dictionary<ENodeDataType, Type>();
            s_TypeMapping[ENodeDataType.Bool]                   = typeof(Boolean);
            s_TypeMapping[ENodeDataType.Int]                    = typeof(Int32);
            s_TypeMapping[ENodeDataType.String]                 = typeof(String);
            s_TypeMapping[ENodeDataType.Float]                  = typeof(Single);
            s_TypeMapping[ENodeDataType.WindowStartupPosition]  = typeof(Window.WindowStartupPosition);
            s_TypeMapping[ENodeDataType.Vector2]                = typeof(SyraLin.Math.Vector2);
            s_TypeMapping[ENodeDataType.Measure]                = typeof(Measure);
            s_TypeMapping[ENodeDataType.TextAlignment]          = typeof(ETextAlignment);
            s_TypeMapping[ENodeDataType.NullableMeasure]        = typeof(Measure?);
        }

        /// <summary>
        /// Called by Frontend.VersionManager on a build switch: the type table as the static
        /// constructor builds it.
        /// </summary>
        internal static void VersionChangeReset()
        {
            ResetDataType();
        }

        /// <summary>
        /// Restart and init rebuild the type table in the same way as the reset hook above.
        /// </summary>
        internal static void VersionChangeRestart()
        {
            ResetDataType();
        }

        internal static void VersionChangeInit()
        {
            ResetDataType();
        }

        /// <summary>
        /// The attributes stop the JIT from inlining or optimizing this method, so the increment
        /// runs as its own separate call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining
            | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            Frontend.VersionManager.ResetCounter++;
        }
    }
}
