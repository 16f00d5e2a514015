/*
 * Provides display helpers for static game data (aspects, buildings, items), all read through the
 * MDMain.Instance singleton. The building helpers list which tactical weapons and movable units a
 * headquarters level unlocks, and compute per-aspect changes between two building levels for
 * upgrade displays. GetAspectDiff relies on the aspect classification helpers to decide which
 * aspects are skipped or shown as absolute values. The item helpers resolve an icon, display name
 * and description, falling back to the building, tactical weapon or unit that an auto-consume item
 * unlocks. When Version.UseOldVersion is set, the translated name and description calls are routed
 * to the _0_12_2 variants.
 */
using System.Linq;
using Frontend.View.Base;
using GameStaticData;
using SyraLin.Localization;
using SimulationShared;
using System.Collections.Generic;


namespace Frontend.MDExtensions
{
	/// <summary>
	/// Aspect classification used by GetAspectDiff: one aspect type counts as consumable, and the
	/// two production-per-hour types are excluded from client-side diffs.
	/// </summary>
	public static class MDAspectExtensions
	{
		public static bool IsConsumable(this MDAspect _mdAspect)
		{
			return _mdAspect.Id == EAspectType.FuelRodDoubleCharges;
		}

		public static bool ClientExclude(this MDAspect _mdAspect)
		{
			return _mdAspect.Id == EAspectType.SupportPointProductionPerHour || _mdAspect.Id == EAspectType.CommandPointProductionPerHour;
		}
	}

	public static class MDBuildingExtensions
	{
		/// <summary>
		/// Returns the tactical weapons whose Headquarters requirement is exactly the given level,
		/// so level 3 lists only weapons first needing HQ level 3, not those needing 1 or 2. For
		/// any building that is not a headquarters the list is empty.
		/// </summary>
		static public List<ETacticalWeapon> GetTacticalWeaponUnlocksOnLevel(this MDBuilding _mdBuilding, int _iBuildingLevel)
		{
			var retList = new List<ETacticalWeapon>();
			if (_mdBuilding.IsHeadquarters())
			{
				foreach (var mdTacticalWeapon in MDMain.Instance.TacticalWeapons)
				{
					var requirement = mdTacticalWeapon.BuildingRequirements.GetByKey(EAspectType.Headquarters);
					if (requirement != null && requirement.Level == _iBuildingLevel)
					{
						retList.Add(mdTacticalWeapon.Id);
					}
				}
			}

			return retList;
		}

		/// <summary>
		/// Same exact-level matching as the weapon unlocks, restricted to units with CanMove set.
		/// For a non-headquarters building requirement stays null for every unit, so the result is
		/// empty.
		/// </summary>
		public static List<EUnitType> GetMovableUnitUnlocksOnLevel(this MDBuilding _mdBuilding, int _iBuildingLevel)
		{
			var retList = new List<EUnitType>();
			foreach (var mdUnit in MDMain.Instance.Units.Where(q => q.CanMove == true))
			{
				MDBuildingRequirement requirement = null;
				if (_mdBuilding.IsHeadquarters())
				{
					requirement = mdUnit.BuildingRequirements.GetByKey(EAspectType.Headquarters);
				}

				if (requirement != null && requirement.Level == _iBuildingLevel)
				{
					retList.Add(mdUnit.Id);
				}
			}
			return retList;
		}

		/// <summary>
		/// Builds a map of aspect changes from level 1 to level 2, covering only aspects listed in
		/// level 2's own data. Consumables report their full level 2 value. Other aspects report
		/// level 2 minus level 1, or -1 as a "new" marker when _bNegativeIsNew is set and the old
		/// value was zero. Unchanged values are left out.
		/// </summary>
		public static Dictionary<EAspectType, double> GetAspectDiff(this MDBuilding _mdBuilding, int _iBuildingLevel1, int _iBuildingLevel2, bool _bNegativeIsNew, bool _bIgnoreZeroValue = false)
		{
			Dictionary<EAspectType, double> ret = new Dictionary<EAspectType, double>();
			// Diffs only run upward; equal levels or a downgrade give an empty map.
			if (_iBuildingLevel1 >= _iBuildingLevel2)
			{
				return ret;
			}
			// A level missing from LevelInformation is replaced with a default-constructed
			// MDBuildingLevelData, so the lookups below still have an object to read.
			var levelMd1 = _mdBuilding.LevelInformation.GetById(_iBuildingLevel1);
			if (levelMd1 == null)
			{
				levelMd1 = new MDBuildingLevelData();
			}
			var levelMd2 = _mdBuilding.LevelInformation.GetById(_iBuildingLevel2);
			if (levelMd2 == null)
			{
				levelMd2 = new MDBuildingLevelData();
			}

			if (_mdBuilding.Aspects != null)
			{
				var dictFrom = new Dictionary<EAspectType, double>();
				var dictTo = new Dictionary<EAspectType, double>();

				// Keys are seeded with zeros: the building's base aspects go into both maps, and
				// each level's own aspects go only into its side. An aspect listed only for level
				// 2 is therefore missing from dictFrom, which selects the "only in target" branch
				// below.
				foreach (var mdAspect in _mdBuilding.Aspects)
				{
					dictFrom.Add(mdAspect.Id, 0);
					dictTo.Add(mdAspect.Id, 0);
				}

				foreach (var mdAspect in levelMd1.Aspects)
				{
					dictFrom.Add(mdAspect.Id, 0);
				}

				foreach (var mdAspect in levelMd2.Aspects)
				{
					dictTo.Add(mdAspect.Id, 0);
				}

				{
					// Each calculator is fed the building's base aspects plus one level's aspects.
					// ComputeAdd then fills the matching dictionary, and the totals read below
					// come from those dictionaries.
					ValueCalculator vc1 = new ValueCalculator(dictFrom.Keys);
					ValueCalculator vc2 = new ValueCalculator(dictTo.Keys);

					vc1.AddAspect(_mdBuilding.Aspects);
					vc1.AddAspect(levelMd1.Aspects);
					vc2.AddAspect(_mdBuilding.Aspects);
					vc2.AddAspect(levelMd2.Aspects);

					vc1.ComputeAdd(dictFrom);
					vc2.ComputeAdd(dictTo);

					foreach (var pair in dictTo)
					{
						EAspectType eAspectType = pair.Key;
						double valueTo = pair.Value;

						// Aspects not listed in level 2's own data are never reported, even when
						// their totals differ through the base aspects.
						MDAspect mdAspectTo = levelMd2.Aspects.FirstOrDefault(q => q.Id == eAspectType);

						if (mdAspectTo != null && !mdAspectTo.ClientExclude())
						{
							if (mdAspectTo.IsConsumable())
							{
								// The value test reads "not zero", so a zero consumable is dropped
								// only when _bIgnoreZeroValue is set.
								if (valueTo < 0 || valueTo > 0 || !_bIgnoreZeroValue)
								{
									ret.Add(eAspectType, valueTo);
								}
							}
							else
							{
								double valueFrom;
								if (dictFrom.TryGetValue(eAspectType, out valueFrom))
								{
									if (valueTo != valueFrom)
									{
										// The test reads valueFrom == 0. For example, from 0 to 3
										// gives -1 with _bNegativeIsNew set and 3 without it; from
										// 2 to 5 always gives 3.
										if (_bNegativeIsNew && valueFrom >= 0 && valueFrom <= 0)
										{
											ret.Add(eAspectType, -1);
										}
										else
										{
											ret.Add(eAspectType, valueTo - valueFrom);
										}
									}
								}
								else
								{
									// Aspect present only at level 2, reported as its absolute
									// value. With _bNegativeIsNew set, only values above 1 are
									// kept as-is: 5 stays 5, while 1, 0 or a negative value become
									// -1.
									if (!_bIgnoreZeroValue || valueTo > 0 || valueTo < 0)
									{
										if (valueTo > 1 || _bNegativeIsNew == false) // dirty solution: new should not be negativ value, so we mark it as -1
										{
											ret.Add(eAspectType, valueTo);
										}
										else
										{
											ret.Add(eAspectType, -1);

										}
									}
								}
							}
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Unique buildings look up their unlocking building through their unique aspect, all
		/// others through their slot aspect. RequirementMapper turns that aspect into a building MD
		/// id.
		/// </summary>
		public static int GetUnlockedByBuildingMDId(this MDBuilding _mdBuilding)
		{
			EAspectType key = EAspectType.None;
			if (_mdBuilding.IsUnique())
			{
				key = _mdBuilding.GetUniqueAspect();
			}
			else
			{
				key = _mdBuilding.SlotAspect;
			}

			return RequirementMapper.GetUnlockBuildingMDIdForSlotAspect(key);
		}

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}

	public static class MDItemExtensions
	{
		/// <summary>
		/// Uses the item's own icon unless it is null or empty and the item is not a combat item.
		/// In that case only AutoConsume items borrow the icon of what they unlock; other
		/// categories return the empty value unchanged.
		/// </summary>
		public static string GetIconReference(this MDItem _mdItem)
		{
			string icon = _mdItem.Icon;
			if (string.IsNullOrEmpty(icon) && (_mdItem.IsCategoryCombat == false))
			{
				switch (_mdItem.Category)
				{
					case EItemCategory.AutoConsume:
						// Every matching effect overwrites icon, so with several unlock effects
						// the last one wins. Int ids are narrowed to short before the cast to
						// EUnitType.
						foreach (var itemEffect in _mdItem.Effects)
						{
							switch (itemEffect.ItemEffect)
							{
								case EItemEffect.UnlockBuilding:
									int idBuilding = (itemEffect as MDItemEffectUnlockBuilding).IdMDBuilding;
									var mdBuilding = MDMain.Instance.Buildings.GetById(idBuilding);
									icon = mdBuilding.Visuals.Icon;
									break;

								case EItemEffect.UnlockTacticalWeapon:
									int idTacticalWeapon = (itemEffect as MDItemEffectUnlockTacticalWeapon).IdMDTacticalWeapon;
									var mdTacticalWeapon = MDMain.Instance.TacticalWeapons.GetByKey((ETacticalWeapon)idTacticalWeapon);
									icon = mdTacticalWeapon.Visuals.Icon;
									break;

								case EItemEffect.UnlockUnitOffense:
									int idUnit = (itemEffect as MDItemEffectUnlockUnitOffense).IdMDUnit;
									var mdUnit = MDMain.Instance.Units.GetByKey((EUnitType)(short)idUnit);
									icon = mdUnit.Visuals.Icon;
									break;
							}
						}
						break;
					case EItemCategory.Combat:
					default:
						break;
				};
			}
			return icon;
		}

		public static string GetTranslatedDisplayName(this MDItem _mdItem)
		{
			// The old-version path is checked first, so nothing below runs while it is enabled.
			if ( Version.UseOldVersion )
			{
				return _mdItem.GetTranslatedDisplayName_0_12_2();
			}
			string displayName = _mdItem.DisplayName;
			// AutoConsume items replace their own DisplayName with the unlocked target's name,
			// even when the item has one; tactical weapons supply a loca tag field instead. The
			// chosen string then goes through Localization.DynamicTranslate.
			switch (_mdItem.Category)
			{
				case EItemCategory.AutoConsume:
					foreach (var itemEffect in _mdItem.Effects)
					{
						switch (itemEffect.ItemEffect)
						{
							case EItemEffect.UnlockBuilding:
								int idBuilding = (itemEffect as MDItemEffectUnlockBuilding).IdMDBuilding;
								var mdBuilding = MDMain.Instance.Buildings.GetById(idBuilding);
								displayName = mdBuilding.Visuals.DisplayName;
								break;

							case EItemEffect.UnlockTacticalWeapon:
								int idTacticalWeapon = (itemEffect as MDItemEffectUnlockTacticalWeapon).IdMDTacticalWeapon;
								var mdTacticalWeapon = MDMain.Instance.TacticalWeapons.GetByKey((ETacticalWeapon)idTacticalWeapon);
								displayName = mdTacticalWeapon.Visuals.DisplayNameLocaTag;
								break;

							case EItemEffect.UnlockUnitOffense:
								int idUnit = (itemEffect as MDItemEffectUnlockUnitOffense).IdMDUnit;
								var mdUnit = MDMain.Instance.Units.GetByKey((EUnitType)(short)idUnit);
								displayName = mdUnit.Visuals.DisplayName;
								break;
						}
					}
					break;

				case EItemCategory.Combat:
					displayName = _mdItem.DisplayName;
					break;

				default:
					break;
			};
			return Localization.DynamicTranslate(displayName);
		}

		public static string GetTranslatedDescription(this MDItem _mdItem)
		{
			if ( Version.UseOldVersion )
			{
				return _mdItem.GetTranslatedDescription_0_12_2();
			}
			string description = _mdItem.Description;
			switch (_mdItem.Category)
			{
				case EItemCategory.Combat:
					description = _mdItem.Description;
					break;
			}

			// The item's own description wins. Only when it is null or empty does an AutoConsume
			// item fall back to the unlocked target's description, the last matching effect
			// winning.
			if (string.IsNullOrEmpty(description))
			{
				switch (_mdItem.Category)
				{
					case EItemCategory.AutoConsume:
						foreach (var itemEffect in _mdItem.Effects)
						{
							switch (itemEffect.ItemEffect)
							{

								case EItemEffect.UnlockBuilding:
									int idBuilding = (itemEffect as MDItemEffectUnlockBuilding).IdMDBuilding;
									var mdBuilding = MDMain.Instance.Buildings.GetById(idBuilding);
									description = mdBuilding.Visuals.Description;
									break;

								case EItemEffect.UnlockTacticalWeapon:
									int idTacticalWeapon = (itemEffect as MDItemEffectUnlockTacticalWeapon).IdMDTacticalWeapon;
									var mdTacticalWeapon = MDMain.Instance.TacticalWeapons.GetByKey((ETacticalWeapon)idTacticalWeapon);
									description = mdTacticalWeapon.Visuals.DescriptionLocaTag;
									break;

								case EItemEffect.UnlockUnitOffense:
									int idUnit = (itemEffect as MDItemEffectUnlockUnitOffense).IdMDUnit;
									var mdUnit = MDMain.Instance.Units.GetByKey((EUnitType)(short)idUnit);
									description = mdUnit.Visuals.Description;
									break;
							}
						}
						break;
				}
			}

			return Localization.DynamicTranslate(description);
		}

		/// <summary>
		/// Same as GetTranslatedDisplayName, except combat items take the name of the unit placed
		/// by their CombatUnitPlacement effect.
		/// </summary>
		public static string GetTranslatedDisplayName_0_12_2(this MDItem _mdItem)
		{
			string displayName = _mdItem.DisplayName;
			switch (_mdItem.Category)
			{
				case EItemCategory.AutoConsume:
					foreach (var itemEffect in _mdItem.Effects)
					{
						switch (itemEffect.ItemEffect)
						{
							case EItemEffect.UnlockBuilding:
								int idBuilding = (itemEffect as MDItemEffectUnlockBuilding).IdMDBuilding;
								var mdBuilding = MDMain.Instance.Buildings.GetById(idBuilding);
								displayName = mdBuilding.Visuals.DisplayName;
								break;

							case EItemEffect.UnlockTacticalWeapon:
								int idTacticalWeapon = (itemEffect as MDItemEffectUnlockTacticalWeapon).IdMDTacticalWeapon;
								var mdTacticalWeapon = MDMain.Instance.TacticalWeapons.GetByKey((ETacticalWeapon)idTacticalWeapon);
								displayName = mdTacticalWeapon.Visuals.DisplayNameLocaTag;
								break;

							case EItemEffect.UnlockUnitOffense:
								int idUnit = (itemEffect as MDItemEffectUnlockUnitOffense).IdMDUnit;
								var mdUnit = MDMain.Instance.Units.GetByKey((EUnitType)(short)idUnit);
								displayName = mdUnit.Visuals.DisplayName;
								break;
						}
					}
					break;

				case EItemCategory.Combat:
					foreach (var itemEffect in _mdItem.Effects)
					{
						if (itemEffect.ItemEffect == EItemEffect.CombatUnitPlacement)
						{
							EUnitType unitType = (itemEffect as MDItemEffectCombatUnitPlacement).UnitType;
							var mdPlacedUnit = MDMain.Instance.Units.GetByKey(unitType);
							displayName = mdPlacedUnit.Visuals.DisplayName;
						}
					}
					break;

				default:
					break;
			}
			return Localization.DynamicTranslate(displayName);
		}

		public static string GetTranslatedDescription_0_12_2(this MDItem _mdItem)
		{
			string description = _mdItem.Description;
			// A combat item's own description is overwritten by the placed unit's description. The
			// empty-string fallback below only applies when that is still empty.
			if (_mdItem.Category == EItemCategory.Combat)
			{
				foreach (var itemEffect in _mdItem.Effects)
				{
					if (itemEffect.ItemEffect == EItemEffect.CombatUnitPlacement)
					{
						EUnitType unitType = (itemEffect as MDItemEffectCombatUnitPlacement).UnitType;
						var mdPlacedUnit = MDMain.Instance.Units.GetByKey(unitType);
						description = mdPlacedUnit.Visuals.Description;
					}
				}
			}

			if (string.IsNullOrEmpty(description))
			{
				switch (_mdItem.Category)
				{
					case EItemCategory.AutoConsume:
						foreach (var itemEffect in _mdItem.Effects)
						{
							switch (itemEffect.ItemEffect)
							{
								case EItemEffect.UnlockBuilding:
									int idBuilding = (itemEffect as MDItemEffectUnlockBuilding).IdMDBuilding;
									var mdBuilding = MDMain.Instance.Buildings.GetById(idBuilding);
									description = mdBuilding.Visuals.Description;
									break;

								case EItemEffect.UnlockTacticalWeapon:
									int idTacticalWeapon = (itemEffect as MDItemEffectUnlockTacticalWeapon).IdMDTacticalWeapon;
									var mdTacticalWeapon = MDMain.Instance.TacticalWeapons.GetByKey((ETacticalWeapon)idTacticalWeapon);
									description = mdTacticalWeapon.Visuals.DescriptionLocaTag;
									break;

								case EItemEffect.UnlockUnitOffense:
									int idUnit = (itemEffect as MDItemEffectUnlockUnitOffense).IdMDUnit;
									var mdUnit = MDMain.Instance.Units.GetByKey((EUnitType)(short)idUnit);
									description = mdUnit.Visuals.Description;
									break;
							}
						}
						break;
				}
			}

			return Localization.DynamicTranslate(description);
		}
	}
}
