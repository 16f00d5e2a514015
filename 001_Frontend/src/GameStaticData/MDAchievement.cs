/*
 * Describes one achievement loaded from XML and keyed by EAchievement: its kind, an optional
 * required achievement state, visibility and completion condition groups, reward, FtueData, store
 * ids and display data held in MDAchievementVisuals. Where an initializer matches the
 * DefaultValue, as with ProgressType Normal, an omitted element loads with that value.
 * XmlSerializer leaves out any value equal to its DefaultValue when writing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GameStaticData.Util;
using System.Xml.Serialization;

namespace GameStaticData
{
	[XmlType("Achievement")]
	public class MDAchievement : MDCollectionItem<EAchievement>
	{
		[DefaultValue(EAchievementType.None)]
		public EAchievementType AchievementType;
		[DefaultValue(null)]
		public MDAchievementConditionAchievementState RequiredAchievement;
		[DefaultValue(EProgressType.Normal)]
		public EProgressType ProgressType = EProgressType.Normal;
		/// <summary>
		/// XmlElement makes each group a repeated VisibleConditionGroup element directly inside
		/// Achievement, with no wrapper element; CompletionConditions works the same way.
		/// </summary>
		[XmlElement("VisibleConditionGroup")]
		public List<MDAchievementConditionGroup> VisibilityConditions = new List<MDAchievementConditionGroup>();
		[XmlElement("CompletionConditionGroup")]
		public List<MDAchievementConditionGroup> CompletionConditions = new List<MDAchievementConditionGroup>();
		[DefaultValue(null)]
		public MDResourceAmount Reward;
		[DefaultValue(null)]
		public MDAchievementFtueData FtueData;
		[DefaultValue(false)]
		public bool IsSetSolvedAllowed;
		[DefaultValue(false)]
		public bool IsHidden;
		[DefaultValue(0)]
		public int PlayerStoryEventOnCompleted;
		[DefaultValue(0)]
		public int PlayerStoryEventOnCollect;
		[DefaultValue(false)]
		public bool RateMyAppOnCollect = false;
		/// <summary>
		/// XmlIgnore keeps both store ids out of the XML in both directions, so they stay null
		/// after loading unless code sets them.
		/// </summary>
		[XmlIgnore]
		[DefaultValue(null)]
		public string GooglePlayGamesId;
		[XmlIgnore]
		[DefaultValue(null)]
		public string AppleGameCenterId;

		public MDAchievementVisuals Visuals = new MDAchievementVisuals();
		[DefaultValue(false)]
		public bool ReportProgress = false;
	}

	[XmlType("AchievementVisuals")]
	public class MDAchievementVisuals
	{
		[Localize]
		public string DisplayName;
		[Localize]
		public string Description;
		[Localize]
		[DefaultValue(null)]
		public string DescriptionLong;
		[Localize]
		[DefaultValue("")]
		public string Progress;

		public string Icon;
		[DefaultValue(EAchievementIconType.Icon)]
		public EAchievementIconType IconType = EAchievementIconType.Icon;
		public string IconCompleted;
		public string IconGuideActive;
		public string IconGuideInactive;

		[DefaultValue(0)]
		public int CompletionOffset;
	}
}
