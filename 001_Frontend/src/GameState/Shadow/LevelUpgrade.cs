/*
 * Keeps a shadow copy of a level upgrade's id, upgrade value, level, start step and a flag, read
 * from a binary update stream. ParseUpdateData reads tagged fields until a zero tag and stores
 * each one here. It passes values that differ from the stored ones to the paired
 * GameState.LevelUpgrade while that client's CanSync allows it. At the end, the client goes into
 * changedObjects only if some setter returned true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SyraLin.Network;

namespace GameState.Shadow
{
	public class LevelUpgrade : ILevelUpgrade
	{
		private long m_Id;
		private int m_UpgradeIdAndType;
		private short m_UpgradeLevel;
		private long m_ResearchStartStep;
		private bool m_SparklingNew;

        public LevelUpgrade()
        {
            m_ClientObject = new GameState.LevelUpgrade(this);
        }

        private GameState.LevelUpgrade m_ClientObject;
        public GameState.LevelUpgrade ClientObject
        {
            get { return m_ClientObject; }
        }

		/// <summary>
		/// Example: the UpgradeLevel id, then Int16 3, then id 0, sets m_UpgradeLevel to 3; the
		/// client is reported only if SetUpgradeLevel returned true. An id not handled here
		/// consumes no value bytes, so the following bytes would be read as the next id.
		/// </summary>
		internal void ParseUpdateData(BinaryReader reader, HashSet<ISync> changedObjects)
		{
			bool changes = false;
			while (true)
			{
				uint fieldId = reader.ReadUInt32();
				switch (fieldId)
				{
					case 0:
						if (changes && changedObjects != null)
						{
							changedObjects.Add(m_ClientObject);
						}
						return;

					case 717046770:
					{
						// Int64 values are read as eight little-endian bytes, the format
						// BinaryReader uses.
						long value = reader.ReadInt64();
						if (m_Id != value)
						{
							m_Id = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetId(value);
							}
						}
						break;
					}

					case 2556665656:
					{
						int value = reader.ReadInt32();
						if (m_UpgradeIdAndType != value)
						{
							m_UpgradeIdAndType = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetUpgradeIdAndType(value);
							}
						}
						break;
					}

					case 1791561706:
					{
						// Only two bytes are read here, so the value is limited to the Int16
						// range, −32768 to 32767.
						short value = reader.ReadInt16();
						if (m_UpgradeLevel != value)
						{
							m_UpgradeLevel = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetUpgradeLevel(value);
							}
						}
						break;
					}

					case 3722638765:
					{
						long value = reader.ReadInt64();
						if (m_ResearchStartStep != value)
						{
							m_ResearchStartStep = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetResearchStartStep(value);
							}
						}
						break;
					}

					case 3960635826:
					{
						// ReadBoolean consumes one byte, and any nonzero byte reads as true.
						bool value = reader.ReadBoolean();
						if (m_SparklingNew != value)
						{
							m_SparklingNew = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetSparklingNew(value);
							}
						}
						break;
					}
				}
			}
		}

		#region Implementation of ILevelUpgrade


	  #region Implementation of ILevelUpgrade

	  long ILevelUpgrade.Id
	  {
	    get { return m_Id; }
	  }

	  int ILevelUpgrade.UpgradeIdAndType
	  {
	    get { return m_UpgradeIdAndType; }
	  }

	  short ILevelUpgrade.UpgradeLevel
	  {
	    get { return m_UpgradeLevel; }
	  }

	  long ILevelUpgrade.ResearchStartStep
	  {
	    get { return m_ResearchStartStep; }
	  }

	  bool ILevelUpgrade.SparklingNew
	  {
	    get { return m_SparklingNew; }
	  }
	  #endregion
		#endregion


	  #region Implementation of IChangeable<out ILevelUpgradeChangeable>

	  public ILevelUpgradeChangeable Changeable
	  {
	    get { throw new NotSupportedException(); }
	  }

	  #endregion

	  #region Implementation of IChangeable

	  public event Change OnChange;

	  #endregion
	}
}
