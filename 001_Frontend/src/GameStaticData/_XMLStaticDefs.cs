/*
 * Holds the game's static master data, read from XML by XmlSerializer, and serves it through a
 * static MDMain instance that can be replaced, cleared or recreated. After the public fields are
 * filled, Validate must run once per instance. It checks story events and NPC base layouts,
 * throwing InvalidDataException on bad data, and fills the derived lookups that later reads use:
 * story events by offset, pre-started ids, localization tags and parsed layout grids. Preload
 * paths come separately from a binary stream through LoadPreload and are read back by block and
 * group. LoadContext keeps one static current context that collects references while loading.
 */
using Frontend;
using GameStaticData;
using SyraLin.Math;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace GameStaticData
{
	/// <summary>
	/// Root type whose XML element name is MasterData. XmlSerializer fills only the public fields
	/// and properties, so the private dictionaries below stay empty until Validate builds them.
	/// </summary>
	[XmlType("MasterData")]
	public class MDMain
	{

		public MDCollection<MDBuildingLevelInformationSet> BuildingLevelInformationSets;
		public MDCollection<MDUnitLevelInformationSet> UnitLevelInformationSets;
		public MDCollection<MDTacticalWeaponLevelInformationSet> TacticalWeaponLevelInformationSets;
		public MDCombat Combat;
		public MDCollection<EUnitType, MDUnit> Units;
		public MDCollection<ETacticalWeapon, MDTacticalWeapon> TacticalWeapons;
		public MDCollection<MDBuilding> Buildings;

		public MDCollection<EAllianceRole, MDAllianceRole> AllianceRoles;

		public MDGlobals Globals;
		public MDRegion Region;
		public MDBase Base;
		public MDFTUE FTUE;
		public MDCollection<MDPointOfInterest> PointsOfInterestsStatic;
		public MDCollection<MDPointOfInterestAdmin> PointsOfInterestsAdminStatic;
		public MDCollection<EPointOfInterestType, MDPointOfInterestTypeData> PointOfInterestTypes;
		public MDCollection<MDUnitBlockingDefinition> UnitBlockingDefinitions;
		public MDCommerce Commerce;
		public MDNPCBase NPCBaseData;
		public MDCollection<ENPCBaseLayout, MDNPCBaseLayout> NPCBaseLayouts;
		public MDCollection<string, MDNPCBaseLayoutTranslation> NPCBaseLayoutTranslations;
		/// <summary>
		/// Parsed grid cells per layout, filled only by NPCBaseLayoutParse during Validate, in Rows
		/// order then character order.
		/// </summary>
		Dictionary<ENPCBaseLayout, List<NPCBaseLayoutData>> m_dNPCBaseLayoutData = new Dictionary<ENPCBaseLayout, List<NPCBaseLayoutData>>();

		public MDCollection<MDPlayerTechLevel> PlayerTechLevels;
		public MDCounterAttack CounterAttack;
		public MDCollection<MDItem> Items;

		public MDCollection<MDBossTableData> BossData;

		public MDCollection<MDStoryEvent> StoryEvents;
		public MDCollection<ENewsroom, MDNewsRoom> NewsRooms;
		/// <summary>
		/// Maps each localization tag used by a story event or its news clips to that event's Id;
		/// filled during Validate.
		/// </summary>
		Dictionary<string, int> m_dLocaTagStoryEvent = new Dictionary<string, int>();

		public MDCollection<EAchievement, MDAchievement> Achievements;
		public MDCollection<EAchievement, MDGuidedAchievement> GuidedAchievements;
		public MDCollection<MDMission> Missions;
		public MDCollection<EMissionLine, MDMissionLine> MissionLines;

		public MDExchange Exchange;
		public MDColors Colors;

		public MDCollection<EUnitFormationType, MDUnitFormation> UnitFormations;
		public MDCollection<ESuperWeaponType, MDSuperWeapon> SuperWeapons;

		public MDCollection<EResourceType, MDResourceType> ResourceTypes;

		Dictionary<EAchievement, List<MDAchievement>> m_dTriggeredAchievements;

		/// <summary>
		/// Non-player story events keyed by their OffsetDays, so two such events with the same
		/// offset make Validate throw ArgumentException.
		/// </summary>
		Dictionary<double, MDStoryEvent> m_dStoryEventByTime = new Dictionary<double, MDStoryEvent>();
		/// <summary>
		/// The initial capacity of 3 is only a starting size; the list grows as more pre-started
		/// events are added.
		/// </summary>
		List<int> m_lStoryEventPreStarted = new List<int>(3);

		/// <summary>
		/// Created when the type initializes, so Instance is usable before any CreateInstance call;
		/// ResetStatics sets it to null.
		/// </summary>
		private static MDMain s_Instance = new MDMain();
		MDSuperWeaponNuke m_MDSuperWeaponNuke;

		/// <summary>
		/// Runs when the garbage collector finalizes an instance and only writes a console line.
		/// </summary>
		~MDMain()
		{
			System.Console.WriteLine("->> MDMain Destructor called <<-");

		}

		/// <summary>
		/// Reads a three-level jagged array from the stream. Each level starts with an Int32 count:
		/// first blocks, then groups per block, then entries per group. Each entry is one byte cast
		/// to EPreloadType, followed by a length-prefixed string read by BinaryReader.ReadString.
		/// The stream must follow exactly this layout, or later reads go out of step.
		/// </summary>
		public void LoadPreload(BinaryReader reader)
		{
			
			int len1 = reader.ReadInt32();
			m_Preload = new MDPreload[len1][][];
			for (int i = 0; i < m_Preload.Length; i++)
			{
				int len2 = reader.ReadInt32();
				m_Preload[i] = new MDPreload[len2][];
				for (int j = 0; j < m_Preload[i].Length; j++)
				{
					int len = reader.ReadInt32();
					m_Preload[i][j] = new MDPreload[len];
					for (int k = 0; k < m_Preload[i][j].Length; k++)
					{
						// Entries are written in place into the freshly allocated array slot,
						// without constructing a new value first.
						m_Preload[i][j][k].LoadType = (EPreloadType)reader.ReadByte();
						m_Preload[i][j][k].Path = reader.ReadString();
					}
				}
			}
		}

		public static MDMain Instance
		{
			get
			{
				return s_Instance;
			}
			set
			{
				s_Instance = value;
			}
		}

		/// <summary>
		/// Turns one layout's text rows into unit cells. Each character is a single-character key
		/// into NPCBaseLayoutTranslations, and a character with no translation throws. A cell
		/// becomes NPCBaseLayoutData at Coord (column, row), so x is the character index and y is
		/// the row index.
		/// </summary>
		void NPCBaseLayoutParse(MDNPCBaseLayout _mdNPCBaseLayout)
		{
			List<NPCBaseLayoutData> lNPCBaseLayoutData = new List<NPCBaseLayoutData>(8);
			for (int row = 0; row < _mdNPCBaseLayout.Rows.Count; row++)
			{
				string strRow = _mdNPCBaseLayout.Rows[row];
				for (int column = 0; column < strRow.Length; column++)
				{
					string strCharacter = strRow[column].ToString();
					MDNPCBaseLayoutTranslation mdNPCBaseLayoutTranslation = NPCBaseLayoutTranslations.GetByKey(strCharacter);

					if (mdNPCBaseLayoutTranslation == null)
						throw new System.IO.InvalidDataException(string.Format("MDMain.NPCBaseLayoutParse: Can't parse data (Id: {0} / Row: {1} / Column: {2} / Char: '{3}')", _mdNPCBaseLayout.Id.ToString(), row, column, strCharacter));

					bool bIsMultiSelection = false;
					switch (mdNPCBaseLayoutTranslation.UnitType)
					{
						case EUnitType.None:
							// In C#, continue inside a switch moves on to the next column, so
							// cells translated to None produce no entry.
							continue;
						case EUnitType.DEFStrVsInfBasic:
						case EUnitType.DEFStrVsVehBasic:
						case EUnitType.DEFInfVsInfStationaryBasic:
						case EUnitType.DEFInfVsInfMobileBasic:
						case EUnitType.DEFStrVsAir1:
							// These five defensive unit types are flagged for multi-selection;
							// every other type leaves the flag false.
							bIsMultiSelection = true;
							break;
					}

					if (mdNPCBaseLayoutTranslation.UnitType != EUnitType.None)
					{
						MDUnit mdUnitType = Units.GetByKey(mdNPCBaseLayoutTranslation.UnitType);

						// Filter not allowed multiple buildings 	
						if (mdUnitType.IsNPCUniqueBuilding && lNPCBaseLayoutData.Any(d => d.eUnitType == mdNPCBaseLayoutTranslation.UnitType))
							continue;

						lNPCBaseLayoutData.Add(new NPCBaseLayoutData()
						{
							Coord = new IntVector2(column, row),
							eUnitType = mdNPCBaseLayoutTranslation.UnitType,
							IsMultiSelection = bIsMultiSelection
						});
					}
				}
			}

			// Dictionary.Add throws if a layout Id was already parsed, so parsing must happen once
			// per layout per instance.
			m_dNPCBaseLayoutData.Add(_mdNPCBaseLayout.Id, lNPCBaseLayoutData);
		}

		/// <summary>
		/// Checks each layout's shape, then parses it, and only then checks that camp variations
		/// refer to layouts correctly. Since parsing happens layout by layout, a bad layout throws
		/// after earlier layouts are already stored.
		/// </summary>
		void NPCBaseLayoutsValidate()
		{
			// Validate Data-Dimensions
			foreach (MDNPCBaseLayout mdNPCBaseLayout in NPCBaseLayouts)
			{
				// Rows must exist and their count must equal Height. For example, Height 6 with 5
				// rows throws here.
				if (mdNPCBaseLayout.Rows == null || mdNPCBaseLayout.Height != mdNPCBaseLayout.Rows.Count)
					throw new System.IO.InvalidDataException(string.Format("MDMain.NPCBaseLayoutsValidate: Layout.Height != Rows.Length (Id: {0} / Height: {1} / Rows.Length: {2})", mdNPCBaseLayout.Id.ToString(), mdNPCBaseLayout.Height, mdNPCBaseLayout.Rows != null ? mdNPCBaseLayout.Rows.Count.ToString() : "null"));

				for (int row = 0; row < mdNPCBaseLayout.Rows.Count; row++)
				{
					string strRow = mdNPCBaseLayout.Rows[row];
					// Every row must be non-blank and exactly Width characters long, which keeps
					// all parsed column indices inside 0..Width-1.
					if (string.IsNullOrWhiteSpace(strRow) || strRow.Length != mdNPCBaseLayout.Width)
						throw new System.IO.InvalidDataException(string.Format("MDMain.NPCBaseLayoutsValidate: Layout.Width != Row.Length (Id: {0} / Width: {1} / Row.Length: {2} / Row: {3})", mdNPCBaseLayout.Id.ToString(), mdNPCBaseLayout.Width, strRow != null ? strRow.Length.ToString() : null, row));
					
				}

				NPCBaseLayoutParse(mdNPCBaseLayout);
			}

			// Validate Camp->Variation-Layouts exist
			foreach (MDNPCBaseTypeData mdNPCBaseTypeData in NPCBaseData.TypeData)
			{
				foreach (MDNPCLevelData mdNPCLevelData in mdNPCBaseTypeData.Levels)
				{
					foreach (MDNPCLevelDataUnitVariation mdNPCUnitVariation in mdNPCLevelData.UnitVariations)
					{
						// A variation uses either a named layout or an explicit Units list; None
						// means it relies on Units alone.
						if (mdNPCUnitVariation.BaseLayout != ENPCBaseLayout.None)
						{
							// If camp has layout and units-> xml-error!
							if (mdNPCUnitVariation.Units.Count > 0)
								throw new System.IO.InvalidDataException(string.Format("MDMain.NPCBaseLayoutsValidate: NPC camp has layout _AND_ units! (Id: {0} / Level: {1} / Variation: {2})", mdNPCBaseTypeData.Id.ToString(), mdNPCLevelData.Id.ToString(), mdNPCUnitVariation.Id.ToString()));

							if (NPCBaseLayouts.GetByKey(mdNPCUnitVariation.BaseLayout) == null)
								throw new System.IO.InvalidDataException(string.Format("MDMain.NPCBaseLayoutsValidate: layout not found in data! (Id: {0} / Level: {1} / Variation: {2} / Layout: {3})", mdNPCBaseTypeData.Id, mdNPCLevelData.Id, mdNPCUnitVariation.Id, mdNPCUnitVariation.BaseLayout));
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks story events in ascending OffsetDays order and fills StoryEventByTime,
		/// StoryEventPreStarted and LocaTagStoryEvent while validating them. Dictionary.Add throws
		/// on any tag string repeated across events or clips, and on a null tag.
		/// </summary>
		void StoryEventsValidate()
		{
			if (Frontend.Version.UseOldVersion == true)
			{
				StoryEventsValidateOld();
				return;
			}

			// Holds the latest possible end of the previous event that is neither a player story
			// nor pre-started. It is overwritten on each such event, not kept as a running
			// maximum.
			double dMinOffsetDayslOfCollectionItem = 0f;
			foreach (var mdStoryEvent in StoryEvents.Values.OrderBy(e => e.OffsetDays))
			{
				if (!mdStoryEvent.IsPlayerStory)
					StoryEventByTime.Add(mdStoryEvent.OffsetDays, mdStoryEvent);

				if (mdStoryEvent.IsPreStarted)
					StoryEventPreStarted.Add(mdStoryEvent.Id);

				// Must insert all tags which will be lookuped in xml-file!
				LocaTagStoryEvent.Add(mdStoryEvent.EventName, mdStoryEvent.Id);
				LocaTagStoryEvent.Add(mdStoryEvent.EventStartedNotification, mdStoryEvent.Id);
				LocaTagStoryEvent.Add(mdStoryEvent.EventEndedNotification, mdStoryEvent.Id);

				if (mdStoryEvent.IsPlayerStory == false && mdStoryEvent.IsPreStarted == false)
				{
					// The latest possible start of this event, OffsetDays plus RandomDelayDaysMax,
					// must not come before the previous event's latest end. For example, a
					// previous event with 10 + 2 + 5 gives a bound of 17, and a next event with 14
					// + 2 = 16 throws.
					if (mdStoryEvent.OffsetDays + mdStoryEvent.RandomDelayDaysMax < dMinOffsetDayslOfCollectionItem)
						throw new System.IO.InvalidDataException(string.Format("StoryEvents: overlapping (IdMDStoryEvent: {0} / CurrentStartMax: {1} / LastEndMax: {2})", mdStoryEvent.Id, mdStoryEvent.OffsetDays + mdStoryEvent.RandomDelayDaysMax, dMinOffsetDayslOfCollectionItem));

					dMinOffsetDayslOfCollectionItem = mdStoryEvent.OffsetDays + mdStoryEvent.RandomDelayDaysMax + mdStoryEvent.DurationDays;
				}

				if (mdStoryEvent.NewsClips != null && mdStoryEvent.NewsClips.Count > 0)
				{
					// Hours are converted to days. A latest clip at 60 hours is 2.5 days, which
					// throws when DurationDays is 2.
					var iLastStartOffsetDays = (mdStoryEvent.NewsClips.Max(c => c.OffsetHours)) / 24.0;
					if (iLastStartOffsetDays > mdStoryEvent.DurationDays)
						throw new System.IO.InvalidDataException(string.Format("StoryEvents.NewsClip: sum(OffsetHours) > DurationDays (IdMDStoryEvent: {0} / Duration: {1} / Max(): {2})", mdStoryEvent.Id, mdStoryEvent.DurationDays, iLastStartOffsetDays));

					foreach (var mdNewsClip in mdStoryEvent.NewsClips)
					{
						// Must insert all tags which will be lookuped in xml-file!
						LocaTagStoryEvent.Add(mdNewsClip.HeadlineText, mdStoryEvent.Id);
						foreach (var mdNewsClipText in mdNewsClip.NewsClipTexts)
						{
							LocaTagStoryEvent.Add(mdNewsClipText.Text, mdStoryEvent.Id);
						}

						// Each clip text needs one teaser image, so the two counts must match.
						if (mdNewsClip.Visuals.NewsClipTeaserImageTextures.Count != mdNewsClip.NewsClipTexts.Count)
							throw new System.IO.InvalidDataException(string.Format("StoryEvents: Number of clip texts must be equal to number of teaser images (IdMDStoryEvent: {0} / Number of images: {1} / Number of clip texts(): {2})", mdStoryEvent.Id, mdNewsClip.Visuals.NewsClipTeaserImageTextures.Count, mdNewsClip.NewsClipTexts.Count));

						// A text with Id 0 must exist, so a clip with no texts at all also throws
						// here.
						if (mdNewsClip.NewsClipTexts.FirstOrDefault(el => el.Id == 0) == null)
							throw new System.IO.InvalidDataException(string.Format("StoryEvents: News Clip texts must be zero-indexed! (IdMDStoryEvent: {0})", mdStoryEvent.Id));

						// Images get the same zero-Id check, applied only when there are any
						// images.
						if (mdNewsClip.Visuals.NewsClipTeaserImageTextures.Count > 0 && mdNewsClip.Visuals.NewsClipTeaserImageTextures.FirstOrDefault(el => el.Id == 0) == null)
							throw new System.IO.InvalidDataException(string.Format("StoryEvents: News Clip images must be zero-indexed! (IdMDStoryEvent: {0})", mdStoryEvent.Id));

					}
				}
			}
		}

		/// <summary>
		/// Same walk as StoryEventsValidate, used when Frontend.Version.UseOldVersion is true. It
		/// fills the same lookups and runs the same news clip checks, but it has no overlap check
		/// between events.
		/// </summary>
		void StoryEventsValidateOld()
		{
			foreach (var mdStoryEvent in StoryEvents.Values.OrderBy(e => e.OffsetDays))
			{
				if (!mdStoryEvent.IsPlayerStory)
					StoryEventByTime.Add(mdStoryEvent.OffsetDays, mdStoryEvent);

				if(mdStoryEvent.IsPreStarted)
					StoryEventPreStarted.Add(mdStoryEvent.Id);

				// Must insert all tags which will be lookuped in xml-file!
				LocaTagStoryEvent.Add(mdStoryEvent.EventName, mdStoryEvent.Id);
				LocaTagStoryEvent.Add(mdStoryEvent.EventStartedNotification, mdStoryEvent.Id);
				LocaTagStoryEvent.Add(mdStoryEvent.EventEndedNotification, mdStoryEvent.Id);

				if (mdStoryEvent.NewsClips != null && mdStoryEvent.NewsClips.Count > 0)
				{
					var iLastStartOffsetDays = (mdStoryEvent.NewsClips.Max(c => c.OffsetHours)) / 24.0;
					if (iLastStartOffsetDays > mdStoryEvent.DurationDays)
						throw new System.IO.InvalidDataException(string.Format("StoryEvents.NewsClip: sum(OffsetHours) > DurationDays (IdMDStoryEvent: {0} / Duration: {1} / Max(): {2})", mdStoryEvent.Id, mdStoryEvent.DurationDays, iLastStartOffsetDays));

					foreach (var mdNewsClip in mdStoryEvent.NewsClips)
					{
						// Must insert all tags which will be lookuped in xml-file!
						LocaTagStoryEvent.Add(mdNewsClip.HeadlineText, mdStoryEvent.Id);
						foreach (var mdNewsClipText in mdNewsClip.NewsClipTexts)
						{
							LocaTagStoryEvent.Add(mdNewsClipText.Text, mdStoryEvent.Id);
						}

						if (mdNewsClip.Visuals.NewsClipTeaserImageTextures.Count != mdNewsClip.NewsClipTexts.Count)
							throw new System.IO.InvalidDataException(string.Format("StoryEvents: Number of clip texts must be equal to number of teaser images (IdMDStoryEvent: {0} / Number of images: {1} / Number of clip texts(): {2})", mdStoryEvent.Id, mdNewsClip.Visuals.NewsClipTeaserImageTextures.Count, mdNewsClip.NewsClipTexts.Count));

						if (mdNewsClip.NewsClipTexts.FirstOrDefault(el => el.Id == 0) == null)
							throw new System.IO.InvalidDataException(string.Format("StoryEvents: News Clip texts must be zero-indexed! (IdMDStoryEvent: {0})", mdStoryEvent.Id));

						if (mdNewsClip.Visuals.NewsClipTeaserImageTextures.Count > 0 && mdNewsClip.Visuals.NewsClipTeaserImageTextures.FirstOrDefault(el => el.Id == 0) == null)
							throw new System.IO.InvalidDataException(string.Format("StoryEvents: News Clip images must be zero-indexed! (IdMDStoryEvent: {0})", mdStoryEvent.Id));
						
					}
				}
			}
		}

		/// <summary>
		/// The order of calls matters only for the lookups each step fills. A second call on the
		/// same instance throws ArgumentException, because the lookups are filled with
		/// Dictionary.Add.
		/// </summary>
		public void Validate()
		{
			StoryEventsValidate();
			NPCBaseLayoutsValidate();

			// BaseMoveCostReduction must be sorted by FromDistance - descending
			Array.Sort(this.Base.MoveCostReductions, (a, b) => b.FromDistance.CompareTo(a.FromDistance));
		}

		Dictionary<double, MDStoryEvent> StoryEventByTime
		{
			get
			{
				return m_dStoryEventByTime;
			}
		}

		public List<int> StoryEventPreStarted
		{ 
			get
			{
				return m_lStoryEventPreStarted;
			}
		}

		[XmlIgnore]
		MDPreload[][][] m_Preload;

		/// <summary>
		/// The enums are cast to array indices in the same block-then-group order LoadPreload read
		/// them. This throws if LoadPreload has not run or an index is outside what the stream
		/// contained.
		/// </summary>
		public MDPreload[] GetPreload(EPreloadBlock block, EPreloadGroup group)
		{
			
			return m_Preload[(int)block][(int)group];
		}

        [XmlIgnore]
        public Dictionary<string, int> LocaTagStoryEvent
        {
            get { return m_dLocaTagStoryEvent; }
        }

		/// <summary>
		/// Looks up the Nuke entry once and caches it. The as cast yields null when the entry is
		/// not an MDSuperWeaponNuke, and then the lookup repeats on every call. Debug.Assert only
		/// fires in builds that define DEBUG.
		/// </summary>
		public MDSuperWeaponNuke Nuke {
			get {
				if (m_MDSuperWeaponNuke == null) {
					m_MDSuperWeaponNuke = SuperWeapons.GetByKey (ESuperWeaponType.Nuke) as MDSuperWeaponNuke;
				}
				System.Diagnostics.Debug.Assert (m_MDSuperWeaponNuke != null);
				return m_MDSuperWeaponNuke;
			}
		}

        public MDPointOfInterest Washington
        {
            get
            {
                // Returns the static point of interest whose Id is 1, or whatever GetById gives
                // when no such entry exists.
                return PointsOfInterestsStatic.GetById(1);
            }
        }

		/// <summary>
		/// After this, Instance returns null until CreateInstance or the setter assigns a new
		/// object.
		/// </summary>
		public static void ResetStatics()
		{
			s_Instance = null;
		}

		public static void CreateInstance()
		{
			s_Instance = new MDMain();
		}

		/// <summary>
		/// Reset clears the instance, while Restart and Init each create a fresh, empty MDMain that
		/// still needs its data loaded and Validate called.
		/// </summary>
		internal static void VersionChangeReset()
		{
			ResetStatics();
		}

		internal static void VersionChangeRestart()
		{
			CreateInstance();
		}

		internal static void VersionChangeInit()
		{
			CreateInstance();
		}

		/// <summary>
		/// NoInlining and NoOptimization keep this call as its own method that the JIT neither
		/// inlines nor optimizes.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		public static void IncrementResetCounter()
		{
			Frontend.VersionManager.ResetCounter++;
		}
	}

	/// <summary>
	/// Carries state for one load operation, reachable through the static Current. Disposing clears
	/// Current but leaves the collected lists as they are.
	/// </summary>
	class LoadContext : IDisposable
	{
		private List<IReference> m_References;
		private List<MDAssetReferenceBase> m_AssetReferences;
		private static LoadContext s_Current;
		private bool m_resolveAssetReferences;

		public void Dispose()
		{
			s_Current = null;
		}

		public void AddReference(IReference reference)
		{
			// Locks on the list itself, so concurrent AddReference calls on the same context are
			// serialized.
			lock (m_References)
			{
				m_References.Add(reference);
			}
		}

		/// <summary>
		/// A null reference is not stored; it only writes a console message, so callers get no
		/// exception for it.
		/// </summary>
		public void AddAssetReference(MDAssetReferenceBase reference)
		{
            if (reference != null)
            {
                lock (m_AssetReferences)
                {
                    m_AssetReferences.Add(reference);
                }
            }
            else
            {
                Console.WriteLine("Tried to add null to AssetReferences.");
            }
			
		}

		public bool ResolveAssetReferences
		{
			get
			{
				return m_resolveAssetReferences;
			}
		}

		internal static LoadContext Current
		{
			get { return s_Current; }
		}

		public static void ResetCurrent()
		{
			s_Current = null;
		}

		internal static void VersionChangeReset()
		{
			ResetCurrent();
		}
	}

	[XmlType("NPCArea")]
	public class MDNPCBaseArea : MDIntCollectionItem
	{
		[XmlAttribute]
		public int Width;
		[XmlAttribute]
		public int Height;
	}

	[XmlType("UnitPlacement")]
	public class MDUnitPlacement : MDCollectionItem<EUnitType>
	{
		[XmlAttribute]
		public int PercentMin;
		[XmlAttribute]
		public int PercentMax;
	}

	/// <summary>
	/// Validation allows a variation to use BaseLayout or Units, never both. A layout that is not
	/// None must also exist in NPCBaseLayouts.
	/// </summary>
	[XmlType("UnitVariation")]
	public class MDNPCLevelDataUnitVariation : MDCollectionItem<ENPCCampUnitVariation>
	{
		public int Version;
		public int Chance;
		[DefaultValue(ENPCBaseLayout.None)]
		public ENPCBaseLayout BaseLayout;
		[DefaultValue(false)]
		public bool IsSupportNoSwap;

		public MDCollection<EUnitType, MDUnitPlacement> Units = new MDCollection<EUnitType, MDUnitPlacement>();
	}

	[XmlType("LevelData")]
	public class MDNPCLevelData : MDIntCollectionItem
	{
		public int BaseAreaWidth;
		public int BaseAreaHeight;
		public int RandomHotspotAmountPercentMin;
		public int RandomHotspotAmountPercentMax;
		[DefaultValue(0)]
		public int FuelRodValue;
		public MDCollection<ENPCCampUnitVariation, MDNPCLevelDataUnitVariation> UnitVariations = new MDCollection<ENPCCampUnitVariation, MDNPCLevelDataUnitVariation>();
	}

	[XmlType("Hotspot")]
	public class MDHotspot : MDCollectionItem<EHotspotType>
	{
		public int HotspotPriorityPercentMin;
		public int HotspotPriorityPercentMax;
		public int UpperThirdPlacementPercent;
		public int LowerThirdPlacementPercent;
	}

	[XmlType("NPCBase")]
	public class MDNPCBase
	{
		public MDCollection<ENPCBaseType, MDNPCBaseTypeData> TypeData = new MDCollection<ENPCBaseType, MDNPCBaseTypeData>();
	}

	[XmlType("ResourceRecoveryValue")]
	public class MDPlayerTechLevelResourceRecoveryValue : MDCollectionItem<EResourceType>
	{
		/// <summary>
		/// XmlSerializer leaves out values equal to DefaultValue when writing, and reading leaves
		/// missing fields at their initializer. Each DefaultValue here therefore matches its field
		/// initializer, so omitted values come back the same.
		/// </summary>
		[DefaultValue(1)]
		public int Threshold = 1;
		[DefaultValue(1)]
		public int PacketSize = 1;
	}

	[XmlType("PlayerTechLevel")]
	public class MDPlayerTechLevel : MDIntCollectionItem
	{
		internal static void VersionChangeReset()
		{
		}

		[DefaultValue(1)]
		public long TechPowerNeeded = 1;
		[DefaultValue(1d)]
		public double BaseMoveSpeedUpCostPerField = 1d;
		[DefaultValue(1)]
		public double AttackSpeedUpCostPerField = 1;
		[DefaultValue(1d)]
		public double SupportFuelCostsPerField = 1d;
		[DefaultValue(0.5)]
		public double AdditionalCampsPlayerBase = 0.5;
		[DefaultValue(0.5)]
		public double AdditionalCampsFort = 0.5;

		[DefaultValue(5.5)]
		public double CampSpawnRange = 5.5;
		[DefaultValue(4.5)]
		public double CampTypeCheckRange = 4.5;
		[DefaultValue(1.0)]
		public double CampLevelModifierMax = 1.0;
		[DefaultValue(-1.0)]
		public double CampLevelModifierMin = -1.0;

		public double LootContingentGrind;
		public double LootContingentSpeedup;

		public MDCollection<EResourceType, MDPlayerTechLevelResourceRecoveryValue> ResourceRecoveryValues;


        /// <summary>
        /// Picks the level with the highest TechPowerNeeded that is still no greater than the given
        /// power, and returns its Id cast to short, or 0 if none qualifies. For example, levels
        /// needing 1, 100 and 500 with power 250 select the level needing 100.
        /// </summary>
        public static short TechLevelByTechPower(long _iTechPower)
        {

            MDPlayerTechLevel mdPlayerTechLevel = MDMain.Instance.PlayerTechLevels
                .OrderByDescending(t => t.TechPowerNeeded)
                .FirstOrDefault(l => l.TechPowerNeeded <= _iTechPower);

            return (short)(mdPlayerTechLevel != null ? mdPlayerTechLevel.Id : 0);
        }
	}

	[XmlType("PointOfInterest")]
	public class MDPointOfInterest : MDIntCollectionItem
	{

		[Localize]
		public string Name;
		public int X;
		public int Y;
		public byte Relevance;
		public byte Admin1Id;
	}

	[XmlType("PointOfInterestAdmin")]
	public class MDPointOfInterestAdmin : MDIntCollectionItem
	{
		[Localize]
		public string Name;
		public string ISOCode;
	}

	[XmlType("SuperWeaponProductionTime")]
	public class MDSuperWeaponProductionTime : MDIntCollectionItem
	{
		public int DefaultProductionTimeMinutes;
		public int MinProductionTimeMinutes;
		public int BonusBelowLevel2Minutes;
		public int BonusBelowLevelMinutes;
		public int BonusSameLevelMinutes;

		/// <summary>
		/// Returns null for an unknown type. Otherwise it looks up the exact level Id. When that
		/// level is missing and the level is above 0, it falls back to the last entry in collection
		/// order, so level 7 with entries for Ids 1 to 5 gets the last entry. A missing level 0 or
		/// a negative level stays null.
		/// </summary>
		public static MDSuperWeaponProductionTime GetSuperWeaponProductionTime(EPointOfInterestType _eSuperWeaponType, int _iLevel)
		{
			MDPointOfInterestTypeData mdPOI = MDMain.Instance.PointOfInterestTypes.GetByKey(_eSuperWeaponType);

			if (mdPOI != null)
			{
				MDSuperWeaponProductionTime mdSWPT = mdPOI.SuperWeaponProductionTimes.GetById(_iLevel);
				if (mdSWPT == null && _iLevel > 0)
					mdSWPT = mdPOI.SuperWeaponProductionTimes.LastOrDefault();
				return mdSWPT;
			}

			return null;
		}
	}

	[XmlType("PointOfInterestTypeData")]
	public class MDPointOfInterestTypeData : MDCollectionItem<EPointOfInterestType>
	{
		[DefaultValue(GameStaticData.ESuperWeaponType.None)]
		public ESuperWeaponType SuperWeaponType;
		public double PlacementWeight;
		public double MinTerrainLevel;
		public double MaxTerrainLevel;

		public MDPointOfInterestTypeVisuals Visuals;
		/// <summary>
		/// Initialized here so that a type with no production time entries in the XML still has an
		/// empty collection instead of null.
		/// </summary>
		public MDCollection<MDSuperWeaponProductionTime> SuperWeaponProductionTimes = new MDCollection<MDSuperWeaponProductionTime>();
	}

	public class MDPointOfInterestTypeVisuals
	{
		[Localize]
		public string Name;
		[Localize]
		public string Description;
		[Localize]
		public string DescriptionShort;
		public int SortOrder;

		public string Icon;
	}
}
