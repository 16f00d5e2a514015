/*
 * Holds a list of event-to-sound mappings, filled either through XML serialization or by
 * Deserialize from a binary stream, and answers which sound belongs to a given event and node
 * type. Load passes each non-null mapped sound name to NuiManager along with the caller's
 * callback, one request per mapping. TryGet scans the mappings in list order and stops at the
 * first match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
namespace Magma.NUI {
	[Serializable]
	public class Sound {
		public List<Mapping> Mappings {get; private set;}
		bool m_bFailedToLoad;
		[XmlIgnore]
		bool FailedToLoad
		{
			set { 
				m_bFailedToLoad = value; 
			}
		}
		public Sound() {
			Mappings = new List<Mapping>();
		}
		public void Load(Action<bool> _callback = null)
		{
			FailedToLoad = false;
			foreach(var mapping in Mappings)
			{
				if(mapping.Sound != null)
				{				
					NuiManager.Instance.RequestSoundLoad(mapping.Sound, _callback);
				}
			}
		}
		/// <summary>
		/// The first mapping with a matching event type wins, and an empty NodeTypes list matches
		/// any node type; for example, with [Click, {}] before [Click, {Button}], a Click on a
		/// Button yields the first mapping's sound. A matching mapping whose Sound is null still
		/// returns true.
		/// </summary>
		public bool TryGet(NUI.Events.EventType _eEventType, NodeType _eNodeType, out string _sSound)
		{
			_sSound = null;
			foreach(var mapping in Mappings)
			{
				if(mapping.EventType == _eEventType)
				{
					if(mapping.NodeTypes.Count == 0) {
						_sSound = mapping.Sound;
						return true;
					}
					foreach(var nodeType in mapping.NodeTypes) {
						if(nodeType == _eNodeType) {
							_sSound = mapping.Sound;
							return true;
						}
					}
				}
			}
			return false;
		}
		public class Mapping {
			public NUI.Events.EventType EventType;
			public string Sound;
			public List<NodeType> NodeTypes;
			public Mapping(NUI.Events.EventType _type, string _sound, List<NodeType> _nodeTypes) {
				EventType = _type;
				Sound = _sound;
				// Copies the given list, so later changes to the caller's list leave this mapping
				// unchanged.
				NodeTypes = new List<NodeType>(_nodeTypes);
			}
		}
		public void Deserialize(BinaryReader _reader) {
			int version = _reader.ReadInt32();
			int nMappingCount = _reader.ReadInt32();
			for(int i=0; i<nMappingCount; ++i) {
				NUI.Events.EventType eventType = (NUI.Events.EventType)_reader.ReadInt32();
				// A boolean flag precedes the name, and false stores null, which Load then skips.
				string sSoundName = _reader.ReadBoolean() ? _reader.ReadString() : null;
				int nodeCount = _reader.ReadInt32();
				List<NodeType> nodeTypes = new List<NodeType>();
				for(int j=0; j<nodeCount; ++j) {
					nodeTypes.Add((NodeType)_reader.ReadInt32());
				}
				Mappings.Add(new Mapping(eventType, sSoundName, nodeTypes));
			}
		}
	}
}
