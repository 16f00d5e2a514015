/*
 * Shows details for one base building, or a preview of its next level, by pushing widget updates
 * through NuiManager.SendUpdate batches. The window can be opened from a placed building's scene
 * entity or from a static building id. Open fills the shared fields (selected building, static
 * building data, display flags) and then calls Update. Update sets the title, the mesh or icon,
 * the upgrade-cost area, sections for each building kind and the unlock list, and ends by calling
 * UpdateLabels. UpdateLabels runs again on every UI tick to fill the lower section: production,
 * storage, damage per second and hitpoints. ListenForEvents and Close attach and detach the input
 * handlers, the achievement provider and the building change subscription, while size-change
 * events store the screen rectangles used to place tooltips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameStaticData;
using SyraLin.Math;
using SyraLin.Localization;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Helper;
using Frontend.MDExtensions;
using Frontend.UI.Util;
using Frontend.UI.Windows.Main;
using GameState;
using SimulationShared;
using System.Resources;
using Frontend.View.Base.VisEntities;
using System.IO;

using Time = Frontend.UI.Util.Time;

namespace Frontend.UI.Windows.Base
{
	/// <summary>
	/// Implements IBtnBackBehaviour so the back button closes the window, and
	/// IAchievementDataProviderUIWindowOpen so guided achievements can ask which building window is
	/// open and in which mode.
	/// </summary>
	public class BuildingInformationWindow : Window<BaseUI>, IAchievementDataProviderUIWindowOpen, IBtnBackBehaviour
	{
		/// <summary>
		/// The placed building being shown. It is set only from a VisBuilding in
		/// OnBeforeVisEntityWindowOpen and cleared in Close. When it is null, the code shows
		/// generic data for the building type, with the HQ level used as the displayed level.
		/// </summary>
		IBuilding m_SelectedBuildingObject;
		IBuilding SelectedBuildingObject
		{
			get { return m_SelectedBuildingObject; }
			set { m_SelectedBuildingObject = value; }
		}

		/// <summary>
		/// Non-null only when the window was opened from a scene entity. OnBuildingChanged
		/// refreshes the window only in that case.
		/// </summary>
		VisEntity m_VisEntity;

		/// <summary>
		/// Static data for the building type. Every building-specific section in Update and
		/// UpdateLabels is skipped while this is null.
		/// </summary>
		MDBuilding m_MDBuilding;

		/// <summary>
		/// Screen-space bounds of the whole window, recorded in OnSizeChanged. Tooltip coordinates
		/// are offsets from its center.
		/// </summary>
		BoundingRect m_Rect;

		/// <summary>
		/// Screen bounds of the HQ unlock list. UnlockedItemsToolTipsAnchor uses its top edge as
		/// the vertical position for unlock-item tooltips.
		/// </summary>
		BoundingRect m_RectHQBuildingsToolTipsAnchor;
		/// <summary>
		/// Screen bounds of the research unlock list, chosen as the tooltip anchor for offense and
		/// defense research buildings.
		/// </summary>
		BoundingRect m_RectResearchUnlocksToolTipsAnchor;
		/// <summary>
		/// Screen bounds of the nuclear power plant unlock list, chosen as the tooltip anchor for
		/// that building type.
		/// </summary>
		BoundingRect m_RectNuclearPowerPlantUnlocksToolTipsAnchor;

		/// <summary>
		/// Unlock entries grouped by type for the upgrade preview. UpdateUnlockItems rebuilds it,
		/// and GetUnlockedItemFromElementId reads from it to find the entry behind a clicked icon.
		/// </summary>
		Dictionary<UnlockedItemEntry.EUnlockedType, List<UnlockedItemEntry>>	m_LookupUnlockItems = new Dictionary<UnlockedItemEntry.EUnlockedType, List<UnlockedItemEntry>>();

		/// <summary>
		/// Resource shortfalls for the pending upgrade. It is created in
		/// OnBeforeVisEntityWindowOpen only in upgrade mode and filled by Update with any grind
		/// resource deficit. HandleUpgradeButton then reads it to decide whether a confirmation
		/// that covers missing resources is needed.
		/// </summary>
		MDCollection<EResourceType, MDResourceAmount> m_MissingResources;

		/// <summary>
		/// True shows the next-level preview with costs and deltas. False shows plain information
		/// for the displayed level.
		/// </summary>
		bool m_bShowUpgrade = false;

		/// <summary>
		/// Records whether the building had a build running when the window state was last read.
		/// OnBuildingChanged uses it to announce when that build completes.
		/// </summary>
		bool m_bSelectedBuildingWasUpgradingOnWindowOpen = false;

		/// <summary>
		/// Asset set of the selected VisBuilding, passed to GetMeshUI so the preview mesh matches
		/// the building's look. It is reset to 0 when no building entity is given.
		/// </summary>
		int m_iAssetSetIndex;

		/// <summary>
		/// Loads the window layout on the InformationWindow layer. Only the size-change handler is
		/// attached here; the input handlers are attached on each Open through ListenForEvents, so
		/// tooltip anchor rectangles can be recorded whether or not the window is open.
		/// </summary>
		public BuildingInformationWindow(BaseUI _baseUI)
			: base(_baseUI, "GUI/Base/BuildingInformationWindow.raw.nui", EWindowLayer.InformationWindow, "", true)
		{
			EventHandlers[Magma.NUI.Events.EventType.SizeChanged] = OnSizeChanged;
		}

		/// <summary>
		/// Registers the same layout path the constructor uses, so the template is loaded ahead of
		/// the first Open. The two paths must stay identical.
		/// </summary>
		public static void PreloadElements(SyraLin.Util.PreloadTracker _tracker)
		{
			Window<BaseUI>.AddTemplate(_tracker, "GUI/Base/BuildingInformationWindow.raw.nui", false);
		}

		/// <summary>
		/// Opens the window for a scene entity. A null entity is ignored completely: no back-button
		/// registration, no event hooks and nothing shown. _bShowUpgrade selects the next-level
		/// preview instead of the information view.
		/// </summary>
		public void Open(VisEntity _visEntity, bool _bShowUpgrade)
		{
            if (_visEntity != null)
            {
                BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

                this.m_VisEntity = _visEntity;
                this.m_bShowUpgrade = _bShowUpgrade;
                // Must run before ListenForEvents. It sets SelectedBuildingObject, and
                // ListenForEvents subscribes to that object's OnChange; in the other order the
                // window would not hear about changes to this building.
                OnBeforeVisEntityWindowOpen();

                ListenForEvents(true);

                // Fills all widget content before the base Open shows the window.
                Update();

                Open(false);

                // Refreshes the current achievement after opening, so GetUIWindowOpen can report
                // this window to any step that waits for it.
                AchievementController.Instance.UpdateCurrentAchievement(false);
            }
		}

		/// <summary>
		/// Opens generic information for a building type looked up by static id. Upgrade mode is
		/// forced off, so no costs or unlock list are built. SelectedBuildingObject is not set
		/// here; with it null (as Close leaves it), the displayed level falls back to the HQ level.
		/// </summary>
		public void Open(int _iMDBuildingId)
		{
			BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

			// Runs before m_MDBuilding is assigned. ListenForEvents hooks OnChange only when a
			// selected building exists, which does not happen on this path once Close has run.
			ListenForEvents(true);

			m_MDBuilding = MDMain.Instance.Buildings.GetById(_iMDBuildingId);
			m_bShowUpgrade = false;
			m_bSelectedBuildingWasUpgradingOnWindowOpen = false;
			Update();

			Open(false);

			AchievementController.Instance.UpdateCurrentAchievement(false);
		}

		/// <summary>
		/// Reverses Open. The back-button registration, the input handlers, the achievement
		/// provider and the building subscription are all removed before the fields are cleared.
		/// </summary>
		public void Close()
		{
			BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

            // Must come before SelectedBuildingObject is set to null. ListenForEvents(false)
            // unsubscribes OnChange from that same object, and clearing the field first would
            // leave the handler attached to the building.
            ListenForEvents(false);

			m_MDBuilding = null;
			m_VisEntity = null;
			SelectedBuildingObject = null;
			m_bSelectedBuildingWasUpgradingOnWindowOpen = false;

            Close(true);

			AchievementController.Instance.UpdateCurrentAchievement(false);
		}

		/// <summary>
		/// Every UI tick re-runs UpdateLabels so hitpoints, construction state and production
		/// figures stay current. The heavier Update runs only on open and when the building
		/// changes.
		/// </summary>
		public override void OnUIUpdateTick()
		{
			base.OnUIUpdateTick();

			UpdateLabels();
		}

		/// <summary>
		/// Reads the selected building state from the current entity. Only a VisBuilding that has a
		/// BuildingObject supplies data; for any other entity, m_MDBuilding and
		/// SelectedBuildingObject keep their previous values. OnBuildingChanged calls it again
		/// before Update so the state is re-read after every change.
		/// </summary>
		private void OnBeforeVisEntityWindowOpen()
		{
			m_iAssetSetIndex = 0;

			if (m_VisEntity != null && m_VisEntity is VisBuilding)
			{
				VisBuilding visBuilding = m_VisEntity as VisBuilding;

				if (visBuilding.BuildingObject != null)
				{
					m_iAssetSetIndex = visBuilding.AssetSetIndex;

					SelectedBuildingObject = visBuilding.BuildingObject;
					// The code treats a BuildStartStep of -1 as "no build in progress", so this is
					// true when an upgrade or construction was running when the state was read.
					m_bSelectedBuildingWasUpgradingOnWindowOpen = SelectedBuildingObject.BuildStartStep != -1L;
					m_MDBuilding = MDMain.Instance.Buildings.GetById(SelectedBuildingObject.MDBuildingId);
				}
			}

			// Creates a fresh collection whenever upgrade mode is on. Both Open and
			// OnBuildingChanged call this before Update, so shortfalls from an earlier refresh are
			// not added a second time.
			if (m_bShowUpgrade)
				m_MissingResources = new MDCollection<EResourceType, MDResourceAmount>();
		}

		/// <summary>
		/// Sends three batches in order. The first resets the view, the second fills the
		/// building-specific parts, and the third sets the capacity shop button; UpdateLabels then
		/// fills the lower section.
		/// </summary>
		private void Update()
		{
			NuiManager.Instance.SendUpdate(factory =>
				{
					//for showing the 2D icon instead of the 3D model in case there is no 3D model for the hq level
					SwitchProxy switchInfoOrUpgrade = factory.Create<SwitchProxy>(Name + "@swtInfoOrUpgrade");
					// Index 1 selects the upgrade layout and index 0 the information layout.
					switchInfoOrUpgrade.CurrentIndex = m_bShowUpgrade ? 1 : 0;

					SwitchProxy switchBackdropVisible = factory.Create<SwitchProxy>(Name + "@swtBackdropVisible");
					// Defaults to index 1, which shows the 2D icon instead of the 3D model. The
					// building batch below switches to index 0 when a mesh file exists.
					switchBackdropVisible.CurrentIndex = 1;

					MeshProxy mshBuildingInformationAsset = factory.Create<MeshProxy>(Name + "@mshBuildingInformationAsset");
					// Clears every mesh field so a model from an earlier building does not stay on
					// screen when the new one has no UI mesh.
					mshBuildingInformationAsset.Path = "";
					mshBuildingInformationAsset.Animation = "";
					mshBuildingInformationAsset.SkeletonPath = "";
					mshBuildingInformationAsset.EffectSetPath = "";
				});

			#region building specific information
			if (m_MDBuilding != null)
			{
				// Uses the base currently being viewed. UpdateLabels uses the player's main base
				// instead.
				IBase currentBase = DataManager.OwnPlayer.GetBase(this.UI.View.CurrentBaseId);
				int iHQLevel = currentBase.GetHeadquartersLevel();

				string sTranslatedBuildingDisplayName = TryGetSelectedBuildingTranslatedDisplayName();

				// Assigned inside the SendUpdate callback below and read after SendUpdate returns,
				// so the unlock list is filled only if that callback has already run by then.
				string sUnlockedItemsListLayoutPath = null;

				// Falls back to the HQ level when no placed building is selected. For example,
				// opening by id with an HQ at level 5 shows level 5 data.
				int iBuildingDisplayCurrentLevel = iHQLevel;
				if (SelectedBuildingObject != null)
				{
					iBuildingDisplayCurrentLevel = SelectedBuildingObject.UpgradeLevel;
				}

				MDMeshInfo uiMeshInfo = null;
				{
					// The preview mesh is for the level being shown. In upgrade mode a level 3
					// building loads the level 4 mesh; otherwise it loads level 3.
					int iBuildingDisplayLevel = m_bShowUpgrade ? iBuildingDisplayCurrentLevel + 1 : iBuildingDisplayCurrentLevel;
					uiMeshInfo = m_MDBuilding.GetMeshUI(iBuildingDisplayLevel, EAssetType.Player1, EMeshState.Default, m_iAssetSetIndex);
				}

				NuiManager.Instance.SendUpdate(factory =>
					{
						{
							SwitchProxy swtBuildingLevel = factory.Create<SwitchProxy>(Name + "@swtBuildingLevel");
							swtBuildingLevel.CurrentIndex = 0;
						}

						LabelProxy lblTitle = factory.Create<LabelProxy>(Name + ".informationPopupWindow@lblTitle");
						LabelProxy lblTechLevel = factory.Create<LabelProxy>(Name + "@lblTechLevel");

						if (m_bShowUpgrade)
						{
							// The title names the target level. A building at level 3 is titled
							// with "4" and the translated building name, and the tech level badge
							// is hidden.
							lblTitle.Text = Localization.TranslateFormat("BuildingLevelUpWindowTitle", new object[] { (iBuildingDisplayCurrentLevel + 1).ToString(), sTranslatedBuildingDisplayName });
							lblTechLevel.Visible = false;
						}
						else
						{
							lblTechLevel.Text = iBuildingDisplayCurrentLevel.ToString();
							lblTechLevel.Visible = true;
							lblTitle.Text = sTranslatedBuildingDisplayName;
						}

						LabelProxy lblBuildingInfo = factory.Create<LabelProxy>(Name + "@lblBuildingInfo");
						lblBuildingInfo.Text = Localization.DynamicTranslate(m_MDBuilding.Visuals.Description);

						// In the mesh case the icon ends up empty, because the texture is cleared
						// right after being set. The icon is set again only in the else branch
						// below, when no mesh file exists.
						BitmapProxy imgBuildingIcon = factory.Create<BitmapProxy>(Name + "@imgBuildingIcon");
						imgBuildingIcon.Texture = m_MDBuilding.Visuals.Icon;
						imgBuildingIcon.Texture = "";

						SwitchProxy swtBackdropVisible = factory.Create<SwitchProxy>(Name + "@swtBackdropVisible");

						MeshProxy mshBuildingInformationAsset = factory.Create<MeshProxy>(Name + "@mshBuildingInformationAsset");
						// A non-blank mesh file name selects the 3D model and hides the backdrop
						// (index 0). Otherwise the static icon is shown with the backdrop (index
						// 1).
						if (uiMeshInfo != null && !string.IsNullOrWhiteSpace(uiMeshInfo.FileName))
						{
							mshBuildingInformationAsset.Path = uiMeshInfo.FileName;
							mshBuildingInformationAsset.EffectSetPath = uiMeshInfo.EffectSet;

							// Skeleton and animation are set only for skinned meshes. Static
							// meshes keep the empty values from the reset batch.
							if (!string.IsNullOrEmpty(uiMeshInfo.SkeletonFileName))
							{
								mshBuildingInformationAsset.SkeletonPath = uiMeshInfo.SkeletonFileName;
								mshBuildingInformationAsset.Animation = "idle_v00";
							}

							swtBackdropVisible.CurrentIndex = 0;
						}
						else
						{
							imgBuildingIcon.Texture = m_MDBuilding.Visuals.Icon;
							swtBackdropVisible.CurrentIndex = 1;
						}
						if (m_bShowUpgrade)
						{
							// Picks the unlock list layout for HQ and research buildings. Nuclear
							// power plants get theirs further down; any other type leaves the path
							// null, so no unlock list is built.
							if (m_MDBuilding.IsHeadquarters())
								sUnlockedItemsListLayoutPath = HQBuildingUnlockListLayoutPath;
							else if (m_MDBuilding.IsOffenseResearch() || m_MDBuilding.IsDefenseResearch())
								sUnlockedItemsListLayoutPath = ResearchUnlockListLayoutPath;


							SwitchProxy swtUpgradeActionArea = factory.Create<SwitchProxy>(Name + "@swtUpgradeActionArea");
							// The action area has three layouts. Index 0 shows cost and time when
							// the upgrade is allowed. Index 2 shows tech power progress for an HQ
							// that cannot upgrade yet. Index 1 shows a locked reason for other
							// buildings.
							if (currentBase.CanUpgradeBuilding(SelectedBuildingObject))
							{
								swtUpgradeActionArea.CurrentIndex = 0;
								{
									BitmapProxy imgIcon = factory.Create<BitmapProxy>(Name + ".btnLevelUpRegular@imgIcon");
									imgIcon.Texture = "IconClock";

									int iChangeTime = 0;
									// Returns the resource costs, and through the out argument the
									// time for the change in seconds, which feeds the duration
									// label.
									MDCollection<GameStaticData.EResourceType, MDResourceAmount> upgradeCost = currentBase.GetBuildingConstructionCosts(SelectedBuildingObject, out iChangeTime);

									foreach (MDResourceAmount requiredRes in upgradeCost)
									{
										// Missing amount is required minus owned. For example, a
										// cost of 500 with 320 owned gives 180. Only the grind
										// resource is shown and recorded; other resource types
										// fall through the switch untouched.
										double dMissingAmount = requiredRes.Amount - DataManager.OwnPlayer.GetResourceCount(requiredRes.Id);

										switch (requiredRes.Id)
										{
											case EResourceType.GrindResource:
												NUIHelper.SetResourceLabelState(factory, Name + ".lblGrindingResource", requiredRes, false);

												if (dMissingAmount > 0)
													m_MissingResources.Add(new MDResourceAmount { Id = EResourceType.GrindResource, Amount = dMissingAmount });

												break;
										}
									}

									LabelProxy lblText = factory.Create<LabelProxy>(Name + ".btnLevelUpRegular@lblText");
									lblText.Text = Frontend.UI.Util.Time.FormatSeconds(iChangeTime, false, false);
								}
							}
							else if (SelectedBuildingObject.IsHeadquarters())
							{
								swtUpgradeActionArea.CurrentIndex = 2;

								// Both tech levels are capped at the player's maximum tech level.
								// Progress is shown relative to the current level's threshold. For
								// example, HQ level 4 with thresholds of 1000 and 1600 and tech
								// power 1300 gives "300 / 600"; at the cap, both lookups hit the
								// same level and the second number is 0.
								MDPlayerTechLevel minTechLevel = MDMain.Instance.PlayerTechLevels.FirstOrDefault(techLevel => techLevel.Id == Math.Min(iHQLevel, DataManager.OwnPlayer.GetMaxTechLevel()));
								MDPlayerTechLevel maxTechLevel = MDMain.Instance.PlayerTechLevels.FirstOrDefault(techLevel => techLevel.Id == Math.Min(iHQLevel + 1, DataManager.OwnPlayer.GetMaxTechLevel()));

								LabelProxy lblPower = factory.Create<LabelProxy>(new string[] { Name, "@lblPower" });
								lblPower.Text = string.Format("{0} / {1}", Frontend.UI.Util.Numbers.Format(DataManager.OwnPlayer.TechPower - minTechLevel.TechPowerNeeded, Numbers.ERoundingMode.Ceiling),
									Frontend.UI.Util.Numbers.Format(maxTechLevel.TechPowerNeeded - minTechLevel.TechPowerNeeded, Numbers.ERoundingMode.Ceiling));
							}
							else
							{
								swtUpgradeActionArea.CurrentIndex = 1;

								LabelProxy lblLockedUpgradeReason = factory.Create<LabelProxy>(string.Format("{0}@lblLockedUpgradeReason", Name));
								lblLockedUpgradeReason.Text = Localization.Translate("Cannot level up building - HQ is too low level");
							}
						}
						// Nuclear power plant section: fuel rod slots, coolant production, double
						// charges and their per-upgrade gains.
						if (m_MDBuilding.IsNuclearPowerPlant())
						{
							MDBuildingLevelData buildingCurrentLevel = m_MDBuilding.LevelInformation.GetById(iBuildingDisplayCurrentLevel);
							MDBuildingLevelData buildingNextLevel = m_MDBuilding.LevelInformation.GetById(iBuildingDisplayCurrentLevel);

							// The slot maximum comes from this level data's FuelRodSlotsMax aspect
							// and stays 0 when the aspect is missing.
							MDAspect fuelMaxAspect = buildingNextLevel.Aspects.GetByKey(EAspectType.FuelRodSlotsMax);
							int iMaxFuelSlots = 0;
							// -1 means the level has no FuelRodDoubleCharges aspect, and the
							// double charges label is then left blank.
							int iFuelLoadTime = -1;
							int diffFuel = 0;
							int diffDoubleCharges = 0;

							int iCurrentFuel = currentBase.GetAmountFuelRodSlots();

							if (buildingCurrentLevel != null && buildingCurrentLevel.Aspects != null && buildingCurrentLevel.Aspects.ContainsKey(EAspectType.FuelRodDoubleCharges))
							{
								iFuelLoadTime = (int)buildingCurrentLevel.Aspects.GetByKey(EAspectType.FuelRodDoubleCharges).Value;
							}

							if (fuelMaxAspect != null)
							{
								iMaxFuelSlots = (int)fuelMaxAspect.Value;
							}

							// Per-upgrade gains are computed only for a placed building, from the
							// current level to the next. For a generic view they stay 0 and their
							// labels are blank.
							if (m_SelectedBuildingObject != null)
							{
								Dictionary<EAspectType, double> aspectDiff = m_MDBuilding.GetAspectDiff(iBuildingDisplayCurrentLevel, iBuildingDisplayCurrentLevel + 1, false, false);
								if (aspectDiff.ContainsKey(EAspectType.FuelRodDoubleCharges))
									diffDoubleCharges = (int)aspectDiff[EAspectType.FuelRodDoubleCharges];
								if (aspectDiff.ContainsKey(EAspectType.FuelRodSlotsMax))
									diffFuel = (int)aspectDiff[EAspectType.FuelRodSlotsMax];
							}

							LabelProxy lblMaxCapacity = factory.Create<LabelProxy>(Name + "@lblMaxCapacity.lblText");
							// Upgrade and generic views show only the slot maximum. Otherwise the
							// label shows max minus currently used slots out of max; for example,
							// 6 slots with 2 used gives the values 4 and 6 to the "X of Y" text.
							if (m_bShowUpgrade || m_SelectedBuildingObject == null)
							{
								lblMaxCapacity.Text = iMaxFuelSlots.ToString();
							}
							else
							{
								lblMaxCapacity.Text = Localization.TranslateFormat("MembersCountXofY", (iMaxFuelSlots - iCurrentFuel).ToString(), iMaxFuelSlots.ToString());
							}
							

							LabelProxy lblCoolantProduction = factory.Create<LabelProxy>(Name + "@lblCoolantProduction.lblText");
							// Coolant production is a base-wide aspect value, rounded down and
							// shown per hour.
							lblCoolantProduction.Text = Localization.TranslateFormat("ValuePerHour",
								currentBase.GetAspectValue(EAspectType.CoolantProductionPerHour).Format(Numbers.ERoundingMode.Floor));

							LabelProxy lblDoubleCharges = factory.Create<LabelProxy>(Name + "@lblDoubleCharges.lblText");
							lblDoubleCharges.Text = iFuelLoadTime > 0 ? iFuelLoadTime.ToString() : "";

							LabelProxy lblFuelRodCapacityPerUpgrade = factory.Create<LabelProxy>(Name + "@lblFuelRodCapacityPerUpgrade");
							lblFuelRodCapacityPerUpgrade.Text = diffFuel > 0 ? Localization.TranslateFormat("plus x", diffFuel.Format()) : "";

							SwitchProxy swtDoubleChargesPerUpgradeVisibility = factory.Create<SwitchProxy>(Name + "@swtDoubleChargesPerUpgradeVisibility");
							// Index 0 shows the double-charges gain row when the next level adds
							// charges; index 1 hides it.
							swtDoubleChargesPerUpgradeVisibility.CurrentIndex = diffDoubleCharges > 0 ? 0 : 1;

							LabelProxy lblDoubleChargesPerUpgrade = factory.Create<LabelProxy>(Name + "@lblDoubleChargesPerUpgrade");
							lblDoubleChargesPerUpgrade.Text = diffDoubleCharges > 0 ? Localization.TranslateFormat("plus x", diffDoubleCharges.Format()) : "";

							SwitchProxy swtNuclearPowerPlantActive = factory.Create<SwitchProxy>(Name + "@swtNuclearPowerPlantActive");
							// Index 0 (active) requires a placed building whose construction is
							// not running. Generic views and buildings under construction use
							// index 1.
							swtNuclearPowerPlantActive.CurrentIndex = m_SelectedBuildingObject != null && !m_SelectedBuildingObject.IsConstructionRunning ? 0 : 1;

							if (m_bShowUpgrade)
							{
								sUnlockedItemsListLayoutPath = NuclearPowerPlantUnlocksListLayoutPath;
							}
						}
						else if (m_MDBuilding.IsDefObstacle())
						{
							// Obstacle section: damage dealt to units passing over the obstacle,
							// taken from the building's unit data.
							LabelProxy lblPassingOverDamage = factory.Create<LabelProxy>(Name + "@lblPassingOverDamage.lblText");
							BitmapProxy imgPassingOverDamage = factory.Create<BitmapProxy>(Name + "@lblPassingOverDamage.imgIcon");

							MDUnit obstacleUnit = MDMain.Instance.Units.GetByKey(m_MDBuilding.Unit);
							if (obstacleUnit != null)
							{
								// Only the first steamroller damage entry is used; its category
								// picks the icon.
								MDUnitCategoryDamage unitCategoryDamage = obstacleUnit.SteamrollerCategoryDamage.Values.FirstOrDefault();
								if (unitCategoryDamage != null)
								{
									// The damage table is zero-based by level. Level 3 reads index
									// 2 for the current value, and the upgrade reads index 3 for
									// the next level.
									long lDamageNow = unitCategoryDamage.DamageAmountByLevel[iBuildingDisplayCurrentLevel - 1];

									lblPassingOverDamage.Text = ((double)lDamageNow).Format(Numbers.ERoundingMode.Floor);

									switch (unitCategoryDamage.Id)
									{
										case EUnitCategory.Infantry:
											imgPassingOverDamage.Texture = "IconUnitsVsInfantry";
											break;
										case EUnitCategory.Vehicle:
											imgPassingOverDamage.Texture = "IconUnitsVsVehicle";
											break;
										case EUnitCategory.Air:
											imgPassingOverDamage.Texture = "IconUnitsVsAir";
											break;
									}

									if (m_bShowUpgrade)
									{
										long lDamageNext = unitCategoryDamage.DamageAmountByLevel[iBuildingDisplayCurrentLevel];
										LabelProxy lblPassingOverDamageUpgrade = factory.Create<LabelProxy>(Name + "@lblPassingOverDamageUpgrade.lblText");
										// The upgrade label shows the gain with a leading plus.
										// For example, 40 now and 55 next gives "+15".
										lblPassingOverDamageUpgrade.Text = string.Format("+{0}", ((double)(lDamageNext - lDamageNow)).Format(Numbers.ERoundingMode.Floor));
									}
								}
							}
						}
						// Spawner buildings override the description, backdrop and icon set above
						// in the same batch. Their state depends on whether the base has a defense
						// research building.
						if (m_MDBuilding.IsDefSpawner())
						{
							MDUnit spawnerUnit = MDMain.Instance.Units.GetByKey(EUnitType.DEFSpawner);
							bool bUnlocked = currentBase.GetDefenseResearchBuilding() != null;

							// The proxy for the same element is created again in this batch, so
							// this text replaces the static description set earlier.
							lblBuildingInfo = factory.Create<LabelProxy>(Name + "@lblBuildingInfo");
							lblBuildingInfo.Text = bUnlocked ? Localization.Translate("SpawnHatchLongDescription") : Localization.Translate("SpawnHatchDisabledLongDescription");

							swtBackdropVisible.CurrentIndex = 1;
							imgBuildingIcon.Texture = bUnlocked ? spawnerUnit.Visuals.Icon : spawnerUnit.Visuals.IconDisabled;
						}
					});

				// This will update the list of unlocked items to be shown in the item's information window, when we show the building upgrade window
				if (!string.IsNullOrEmpty(sUnlockedItemsListLayoutPath))
					UpdateUnlockItems(sUnlockedItemsListLayoutPath, iBuildingDisplayCurrentLevel + 1);
			}
			#endregion

			// The capacity shop button is enabled only when the storage-extension feature is
			// unlocked and the extension status is Ok. Presses on the disabled button are
			// explained by OnButtonDisabledPressed.
			NuiManager.Instance.SendUpdate(factory =>
				{
					int iCapacityCost;
					ButtonProxy btnCapacityShop = factory.Create<ButtonProxy>(String.Format("{0}@btnCapacityShop", Name));
					btnCapacityShop.Enabled = DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.BuildingContextStorageExtension) &&
						DataManager.OwnPlayer.GetExtendCurrentStorageCapStatus(out iCapacityCost) == EExtendResourceCapStatus.Ok;
				});

			// Runs last so the lower section reflects the same state that Update just pushed.
			UpdateLabels();
		}

		/// <summary>
		/// Rebuilds the unlock entries for _iBuildingNextLevel (the level the upgrade reaches):
		/// units, tactical weapons, HQ-only unique buildings and bonus storage items, and aspect
		/// gains. It then fills the list at _sUnlockItemsLayoutPath and shows the tab for the
		/// building type.
		/// </summary>
		private void UpdateUnlockItems(string _sUnlockItemsLayoutPath, int _iBuildingNextLevel)
		{
			#region fill list of unlocked items
			// A fresh list is stored for every enum value, so after this loop a lookup by any type
			// finds a key. Entries from earlier upgrades are dropped.
			Array types = Enum.GetValues(typeof(UnlockedItemEntry.EUnlockedType));

			foreach (UnlockedItemEntry.EUnlockedType type in types)
			{
				m_LookupUnlockItems[type] = new List<UnlockedItemEntry>();
			}

			// units
			List<EUnitType> unitUnlocks = m_MDBuilding.GetMovableUnitUnlocksOnLevel(_iBuildingNextLevel);

			foreach (EUnitType unitUnlock in unitUnlocks)
			{
				// Each entry keeps the layout path so the UI element it creates lands in the same
				// list.
				m_LookupUnlockItems[UnlockedItemEntry.EUnlockedType.UnitType].Add(new UnlockedItemEntry(UnlockedItemEntry.EUnlockedType.UnitType, (short)unitUnlock, _sUnlockItemsLayoutPath));
			}


			// tactical weapons
			List<ETacticalWeapon> tacticalWeaponUnlocks = m_MDBuilding.GetTacticalWeaponUnlocksOnLevel(_iBuildingNextLevel);

			foreach (ETacticalWeapon tacticalWeaponUnlock in tacticalWeaponUnlocks)
			{
				m_LookupUnlockItems[UnlockedItemEntry.EUnlockedType.TacticalWeapon].Add(new UnlockedItemEntry(UnlockedItemEntry.EUnlockedType.TacticalWeapon, (int)tacticalWeaponUnlock, _sUnlockItemsLayoutPath));
			}
			
			// buildings
			if (m_MDBuilding.IsHeadquarters())
			{
				// A null result means the HQ level unlocks no unique buildings.
				List<MDBuilding> uniqueBuildingUnlocks = MDMain.Instance.Base.GetUniqueBuildingUnlocksByHQLevel(_iBuildingNextLevel);

				if (uniqueBuildingUnlocks != null)
				{
					foreach (MDBuilding uniqueBuildingUnlock in uniqueBuildingUnlocks)
					{
						m_LookupUnlockItems[UnlockedItemEntry.EUnlockedType.UniqueBuilding].Add(new UnlockedItemEntry(UnlockedItemEntry.EUnlockedType.UniqueBuilding, uniqueBuildingUnlock.Id, _sUnlockItemsLayoutPath));
					}
				}

				// bonus storage item
				
				MDResourceBuildingStorageItem bonusStorageItem = MDMain.Instance.Commerce.ResourceBuildingStorageItems.FirstOrDefault(q => q.LevelRequirement == _iBuildingNextLevel);
				// The entry's id is the next HQ level rather than the storage item's id, matching
				// the LevelRequirement used in the search above.
				if (bonusStorageItem != null)
				{
					m_LookupUnlockItems[UnlockedItemEntry.EUnlockedType.BonusStorageItemAvailable].Add(new UnlockedItemEntry(UnlockedItemEntry.EUnlockedType.BonusStorageItemAvailable, _iBuildingNextLevel, _sUnlockItemsLayoutPath));
				}
			}

			// list of upgrade aspects
			Dictionary<EAspectType, double> diffAspects = m_MDBuilding.GetAspectDiff(_iBuildingNextLevel - 1, _iBuildingNextLevel, true, true);
			// Gains between the current and the next level become aspect entries carrying the
			// difference as their amount.
			foreach (KeyValuePair<EAspectType, double> kvp in diffAspects)
			{
				UnlockedItemEntry existingItem = m_LookupUnlockItems[UnlockedItemEntry.EUnlockedType.Aspect].FirstOrDefault(q => q.Id == (int)kvp.Key);
				if (existingItem != null)
				{
					if (existingItem.Amount < 0)
					{
						existingItem.Amount = 1;
					}
					existingItem.Amount += (int)kvp.Value;
				}
				else
				{
					// The aspect key is stored as a byte id, and the gain is cast to int. For
					// example, a storage gain of 250.0 becomes an amount of 250.
					m_LookupUnlockItems[UnlockedItemEntry.EUnlockedType.Aspect].Add(new UnlockedItemEntry(UnlockedItemEntry.EUnlockedType.Aspect, (byte)kvp.Key, _sUnlockItemsLayoutPath, (int)kvp.Value));
				}
			}

			#endregion

			#region update item list gui
			// update GUI
			NuiManager.Instance.SendUpdate(factory =>
				{
					// The tab switch depends on building type. Types not listed leave the name
					// empty, and no switch is touched.
					string sSwitchName = "";
					if (m_MDBuilding.IsHeadquarters())
						sSwitchName = "swtBuildingsToUnlock";
					else if (m_MDBuilding.IsOffenseResearch() || m_MDBuilding.IsDefenseResearch())
						sSwitchName = "swtUnitUnlocks";
					else if (m_MDBuilding.IsNuclearPowerPlant())
						sSwitchName = "swtNuclearPowerPlantUnlocks";

					// this will decide which swtUnlocks item to show. The other one will be hidden
					List<Tuple<ListBoxChild, Action<ProxyFactory>>> allCreationTuples = new List<Tuple<ListBoxChild, Action<ProxyFactory>>>();
					// CreateOrderedList merges all types into one display order.
					List<UnlockedItemEntry> itemList = UnlockedItemEntry.CreateOrderedList(m_LookupUnlockItems);
					foreach (UnlockedItemEntry item in itemList)
					{
						// Each tuple holds the list child description and a deferred action that
						// creates its widgets with a factory.
						allCreationTuples.Add(item.CreateUIElement(false));
					}

					// set the switch to the correct index depending on the number of items (if there are and unlocked items it will be inthe 2nd tab = 1)
					if (!string.IsNullOrEmpty(sSwitchName))
					{
						SwitchProxy switchProxyUnlock = factory.Create<SwitchProxy>(string.Format("{0}@{1}", Name, sSwitchName));
						// Index 1 shows the tab with the list when at least one entry exists;
						// index 0 shows the empty state.
						switchProxyUnlock.CurrentIndex = allCreationTuples.Count > 0 ? 1 : 0;
					}
					
					// now actually add the items
					ListBoxProxy listProxy = factory.Create<ListBoxProxy>(string.Format("{0}@", _sUnlockItemsLayoutPath));
					// Children are assigned first, then each entry's creation action runs with the
					// same factory, so the list holds the children before their contents are
					// filled in.
					listProxy.Children = allCreationTuples.Select(t => t.Item1).ToList();
					foreach (Tuple<ListBoxChild, Action<ProxyFactory>> itemCreationTuple in allCreationTuples)
					{
						itemCreationTuple.Item2(factory);
					}
				});
			#endregion
		}

		/// <summary>
		/// Fills the lower section for the level the player will see. A placed building uses its
		/// own level; during initial construction the HQ level is used; during an upgrade the level
		/// is raised by one. For example, a level 3 building mid-upgrade shows level 4 figures. The
		/// bonus storage row is shown only if one of the branches sets bShowBonusStorage.
		/// </summary>
		private void UpdateLabels()
		{
			IPlayer player = DataManager.OwnPlayer;
			bool bShowBonusStorage = false;

			if (m_MDBuilding != null && player != null)
			{
				// Reads the player's main base, which can differ from the base used in Update.
				IBase currentBase = player.GetMainBase();
				int iHQLevel = currentBase.GetHeadquartersLevel();

				int iBuildingDisplayCurrentLevel = SelectedBuildingObject != null ? SelectedBuildingObject.UpgradeLevel : iHQLevel;

				bool bBuildingIsUnderInitialConstruction = false;
				bool bBuildingIsUnderConstruction = false;

				if (SelectedBuildingObject != null)
				{
					// IsConstructionRunning marks the first construction. A BuildStartStep other
					// than -1 marks any running build, including upgrades.
					bBuildingIsUnderInitialConstruction = SelectedBuildingObject.IsConstructionRunning;
					bBuildingIsUnderConstruction = SelectedBuildingObject.BuildStartStep != -1L;
				}

				// Checked first, so a building still in initial construction takes the HQ level
				// rather than the plus-one step used for upgrades.
				if (bBuildingIsUnderInitialConstruction)
				{
					iBuildingDisplayCurrentLevel = iHQLevel;
				}
				else if (SelectedBuildingObject != null && SelectedBuildingObject.BuildStartStep != -1L)
				{
					iBuildingDisplayCurrentLevel += 1;
				}

				NuiManager.Instance.SendUpdate(factory =>
					{
						SwitchProxy swtTitle = factory.Create<SwitchProxy>(Name + "@swtTitle");
						// Index 0 is used for the upgrade preview, initial construction, mud
						// terrain and spawners; all other cases use index 2.
						if (m_bShowUpgrade || bBuildingIsUnderInitialConstruction || m_MDBuilding.IsNeutTerrainMud() || m_MDBuilding.IsDefSpawner())
						{
							swtTitle.CurrentIndex = 0;
						}
						else
						{
							swtTitle.CurrentIndex = 2;
						}

						SwitchProxy swtBottomContent = factory.Create<SwitchProxy>(Name + "@swtBottomContent");
						// The default 0 (hitpoints only) is kept when no type branch below
						// replaces it, and also when the building has no unit.
						swtBottomContent.CurrentIndex = 0;

						if (m_MDBuilding.Unit != EUnitType.None)
						{
							MDUnit unit = MDMain.Instance.Units.GetByKey(m_MDBuilding.Unit);
							// Hitpoints for the displayed level and for the next level; the
							// difference is shown as the upgrade gain at the end.
							long lHitsNow = unit.GetHitpoints(iBuildingDisplayCurrentLevel);
							long lHitsUpgrade = unit.GetHitpoints(iBuildingDisplayCurrentLevel + 1);

							double dFixedHitpointRatio = 1.0;

							SwitchProxy swtHitpoints = factory.Create<SwitchProxy>(Name + "@swtHitpoints");
							// The hitpoints row is hidden (index 1) when the unit has 1 or fewer
							// hitpoints at level 1.
							swtHitpoints.CurrentIndex = unit.GetHitpoints(1) > 1 ? 0 : 1;

							if (m_MDBuilding.IsResourceProductionBuilding())
							{
								#region resource production
								double dProductionPerHour = 0;
								double dProductionTimeHours = 0;
								double dBonusStorageAmount = 0;
								double dStorageCapacityNormal = 0;
								double dStorageCapacityBonus = 0;

								swtBottomContent.CurrentIndex = 1;

								// An unlocked bonus storage item id above 0 adds extra storage;
								// its Amount is multiplied by the hourly production.
								int iUnlockedStorageId = DataManager.OwnPlayer.ResourceBuildingCapacityUnlock;
								if(iUnlockedStorageId > 0)
								{
									MDResourceBuildingStorageItem bonusStorageItem = MDMain.Instance.Commerce.ResourceBuildingStorageItems.GetById(iUnlockedStorageId);
									if(bonusStorageItem != null)
									{
										dBonusStorageAmount = bonusStorageItem.Amount;

										bShowBonusStorage = true;
									}
								}

								m_MDBuilding.GetResourceProduction(iBuildingDisplayCurrentLevel, out dProductionPerHour, out dProductionTimeHours); 

								// Normal storage is hours times rate, and bonus storage is item
								// Amount times rate. For example, 8 hours at 150 per hour gives
								// 1200; an Amount of 2 gives a bonus of 300.
								dStorageCapacityNormal = dProductionTimeHours * dProductionPerHour;
								dStorageCapacityBonus = dBonusStorageAmount * dProductionPerHour;

								string sImageProduction = null;

								// Resource types not listed leave the icon null.
								switch (m_MDBuilding.GetResourceProductionType())
								{
									case EResourceType.GrindResource:	sImageProduction = MDResourceType.GetIcon(EResourceType.GrindResource);	break;
									case EResourceType.ProgressResource:	sImageProduction = "IconProgressionResource";	break;
									case EResourceType.SpeedupResource:	sImageProduction = MDResourceType.GetIcon(EResourceType.SpeedupResource);	break;
								}

								BitmapProxy imgProductionperHour = factory.Create<BitmapProxy>(Name + "@lblProductionPerHour.imgIcon");
								imgProductionperHour.Texture = sImageProduction;

								// When Version.UseOldVersion is true, the total storage icon is
								// set as well.
								if (Version.UseOldVersion)
								{
									BitmapProxy imgTotalLocalStorage = factory.Create<BitmapProxy>(Name + ".lblTotalLocalStorage@imgIcon");
									imgTotalLocalStorage.Texture = sImageProduction;
								}

								LabelProxy lblProductionperHour = factory.Create<LabelProxy>(Name + "@lblProductionPerHour.lblText");
								lblProductionperHour.Text = Localization.TranslateFormat("ValuePerHour", dProductionPerHour.Format(Numbers.ERoundingMode.Floor));

								LabelProxy lblTotalLocalStorage = factory.Create<LabelProxy>(Name + "@lblTotalLocalStorage.lblText");
								lblTotalLocalStorage.Text = dStorageCapacityNormal.Format(Numbers.ERoundingMode.Floor);

								LabelProxy lblBonusStorage = factory.Create<LabelProxy>(Name + "@lblBonusStorage.lblText");
								lblBonusStorage.Text = Localization.TranslateFormat("+ {0}", dStorageCapacityBonus.Format(Numbers.ERoundingMode.Floor));


								// Hours are converted to seconds for formatting. For example, 8
								// hours becomes 28800 seconds.
								string totalStorageTimeHours = Time.FormatSeconds(dProductionTimeHours * 60 * 60);
								LabelProxy lblTotalLocalStorageHours = factory.Create<LabelProxy>(Name + "@lblTotalLocalStorageHours");
								if (dStorageCapacityBonus > 0)
								{
									// Bonus hours are bonus capacity divided by the rate,
									// truncated. For example, 300 / 150 gives 2 hours, formatted
									// from 7200 seconds.
									int iBonusHours = (int)(dStorageCapacityBonus / dProductionPerHour);
									lblTotalLocalStorageHours.Text = Localization.TranslateFormat("TotalLocalStorageHours + Bonus", totalStorageTimeHours,
										Time.FormatSeconds(iBonusHours * 60 * 60));
								}
								else
								{
									lblTotalLocalStorageHours.Text = Localization.TranslateFormat("TotalLocalStorageHours", totalStorageTimeHours);
								}

								if (m_bShowUpgrade)
								{
									#region upgrade
									// Upgrade gains compare next-level production with the
									// displayed level. For example, 150 going to 180 per hour
									// shows "+30" per hour, and bonus storage is scaled by the new
									// rate.
									double dProductionPerHourUpgrade = 0;
									double dProductionTimeHoursUpgrade = 0;

									double dStorageCapacityNormalUpgrade = 0;
									double dStorageCapacityBonusUpgrade = 0;

									m_MDBuilding.GetResourceProduction(iBuildingDisplayCurrentLevel + 1, out dProductionPerHourUpgrade, out dProductionTimeHoursUpgrade); 

									dStorageCapacityNormalUpgrade = dProductionTimeHoursUpgrade * dProductionPerHourUpgrade;
									dStorageCapacityBonusUpgrade = dBonusStorageAmount * dProductionPerHourUpgrade;

									LabelProxy lblProductionperHourUpgrade = factory.Create<LabelProxy>(Name + "@lblProductionPerHourUpgrade.lblText");
									lblProductionperHourUpgrade.Text = Localization.TranslateFormat("plus x per hour", (dProductionPerHourUpgrade - dProductionPerHour).Format(Numbers.ERoundingMode.Floor));

									LabelProxy lblTotalLocalStorageUpgrade = factory.Create<LabelProxy>(Name + "@lblTotalLocalStorageUpgrade.lblText");
									lblTotalLocalStorageUpgrade.Text = Localization.TranslateFormat("plus x", (dStorageCapacityNormalUpgrade - dStorageCapacityNormal).Format(Numbers.ERoundingMode.Floor));

									LabelProxy lblBonusStorageUpgrade = factory.Create<LabelProxy>(Name + "@lblBonusStorageUpgrade.lblText");
									lblBonusStorageUpgrade.Text = Localization.TranslateFormat("plus x", (dStorageCapacityBonusUpgrade - dStorageCapacityBonus).Format(Numbers.ERoundingMode.Floor));
									#endregion upgrade
								}

								#region window content state stuff
								SwitchProxy swtResourceProductionActive = factory.Create<SwitchProxy>(Name + "@swtResourceProductionActive");
								// Production shows as inactive (index 0) during any build. Storage
								// and bonus storage are inactive only during initial construction.
								// The same variable is reused for the storage switch.
								swtResourceProductionActive.CurrentIndex = bBuildingIsUnderConstruction || bBuildingIsUnderInitialConstruction ? 0 : 1;

								swtResourceProductionActive = factory.Create<SwitchProxy>(Name + "@swtResourceStorageActive");
								swtResourceProductionActive.CurrentIndex = bBuildingIsUnderInitialConstruction ? 0 : 1;

								SwitchProxy swtBonusStorageActive = factory.Create<SwitchProxy>(Name + "@swtBonusStorageActive");
								swtBonusStorageActive.CurrentIndex = bBuildingIsUnderInitialConstruction ? 0 : 1;
								#endregion
								#endregion
							}
							else if (m_MDBuilding.IsHeadquarters())
							{
								swtBottomContent.CurrentIndex = 2;

								#region headquarters
								// When Version.UseOldVersion is true, all three storage values are
								// written unconditionally. Otherwise speedup and progression are
								// shown (index 1) only after their features are unlocked for the
								// player, and hidden (index 0) before that.
								if (Version.UseOldVersion)
								{
									MDAspect hqAspect = m_MDBuilding.Aspects.GetByKey(EAspectType.ProgressStorage);
									if (hqAspect != null)
									{
										LabelProxy lblHQProgress = factory.Create<LabelProxy>(Name + ".lblHQProgression@lblText");
										lblHQProgress.Text = Frontend.UI.Util.Numbers.Format(hqAspect.Value, Numbers.ERoundingMode.Floor);
									}

									hqAspect = m_MDBuilding.Aspects.GetByKey(EAspectType.GrindStorage);
									if (hqAspect != null)
									{
										LabelProxy lblHQGrind = factory.Create<LabelProxy>(Name + ".lblHQGrind@lblText");
										lblHQGrind.Text = Frontend.UI.Util.Numbers.Format(hqAspect.Value, Numbers.ERoundingMode.Floor);
									}

									hqAspect = m_MDBuilding.Aspects.GetByKey(EAspectType.SpeedupStorage);
									if (hqAspect != null)
									{
										LabelProxy lblHQSpeedup = factory.Create<LabelProxy>(Name + ".lblHQSpeed@lblText");
										lblHQSpeedup.Text = Frontend.UI.Util.Numbers.Format(hqAspect.Value, Numbers.ERoundingMode.Floor);
									}
								}
								else
								{
									MDAspect hqAspect = m_MDBuilding.Aspects.GetByKey(EAspectType.GrindStorage);
									if (hqAspect != null)
									{
										LabelProxy lblHQGrind = factory.Create<LabelProxy>(Name + ".lblHQGrind@lblText");
										lblHQGrind.Text = Frontend.UI.Util.Numbers.Format(hqAspect.Value, Numbers.ERoundingMode.Floor);
									}

									hqAspect = m_MDBuilding.Aspects.GetByKey(EAspectType.SpeedupStorage);
									if (hqAspect != null)
									{
										SwitchProxy swtSpeedupVisible = factory.Create<SwitchProxy>(Name + "@swtSpeedupVisible");
										if (DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.ResourceSpeedup))
										{
											swtSpeedupVisible.CurrentIndex = 1;

											LabelProxy lblHQSpeedup = factory.Create<LabelProxy>(Name + ".lblHQSpeed@lblText");
											lblHQSpeedup.Text = String.Format("{0:D0}", Frontend.UI.Util.Numbers.Format(hqAspect.Value, Numbers.ERoundingMode.Floor));
										}
										else
										{
											swtSpeedupVisible.CurrentIndex = 0;
										}
									}

									hqAspect = m_MDBuilding.Aspects.GetByKey(EAspectType.ProgressStorage);
									if (hqAspect != null)
									{
										SwitchProxy swtProgressionVisible = factory.Create<SwitchProxy>(Name + "@swtProgressionVisible");
										if (DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.ResourceProgress))
										{
											swtProgressionVisible.CurrentIndex = 1;

											LabelProxy lblHQProgress = factory.Create<LabelProxy>(Name + ".lblHQProgression@lblText");
											lblHQProgress.Text = String.Format("{0}", Frontend.UI.Util.Numbers.Format(hqAspect.Value, Numbers.ERoundingMode.Floor));
										}
										else
										{
											swtProgressionVisible.CurrentIndex = 0;
										}
									}
								}
								#endregion
							}
							else if (m_MDBuilding.IsOffenseResearch() || m_MDBuilding.IsDefenseResearch())
							{
								#region offense or defense research
								// Research layout: the unit level text refers to the next level in
								// upgrade mode and to the current level otherwise.
								swtBottomContent.CurrentIndex = 4;

								LabelProxy lblUpgradeUnitsToLevel = factory.Create<LabelProxy>(Name + ".grpResearch@lblUpgradeUnitsToLevel.lblText");
								if (m_MDBuilding.IsOffenseResearch())
									lblUpgradeUnitsToLevel.Text = Localization.TranslateFormat("OffenseResearchUnlockInfo", m_bShowUpgrade ? iBuildingDisplayCurrentLevel + 1
										: iBuildingDisplayCurrentLevel);
								else
									lblUpgradeUnitsToLevel.Text = Localization.TranslateFormat("DefenseResearchUnlockInfo", m_bShowUpgrade ? iBuildingDisplayCurrentLevel + 1
										: iBuildingDisplayCurrentLevel);

								double dCurrentlyUsedPoints = 0;
								double dUpgradePoints = 0;

								bool bIsDefenseResearch = m_MDBuilding.IsDefenseResearch();

								// Point storage at the displayed level: support points for defense
								// research, command points for offense research.
								MDBuildingLevelData currentLevel = m_MDBuilding.LevelInformation.GetById(iBuildingDisplayCurrentLevel);

								if (bIsDefenseResearch)
									dCurrentlyUsedPoints = currentLevel.Aspects.GetByKey(EAspectType.SupportPointStorage).Value;
								else
									dCurrentlyUsedPoints = currentLevel.Aspects.GetByKey(EAspectType.CommandPointStorage).Value;

								if (m_bShowUpgrade)
								{
									// The upgrade gain is next-level storage minus current
									// storage. For example, 40 going to 55 shows "plus 15"; a gain
									// of 0 or less leaves the label empty.
									MDBuildingLevelData upgradeLevel = m_MDBuilding.LevelInformation.GetById(iBuildingDisplayCurrentLevel + 1);

									if (currentLevel != null && currentLevel.Aspects != null &&
										upgradeLevel != null && upgradeLevel.Aspects != null)
									{
										if (bIsDefenseResearch)
											dUpgradePoints = upgradeLevel.Aspects.GetByKey(EAspectType.SupportPointStorage).Value - currentLevel.Aspects.GetByKey(EAspectType.SupportPointStorage).Value;
										else
											dUpgradePoints = upgradeLevel.Aspects.GetByKey(EAspectType.CommandPointStorage).Value - currentLevel.Aspects.GetByKey(EAspectType.CommandPointStorage).Value;
									}
								}

								string currentlyUsedPoints = Numbers.Format(dCurrentlyUsedPoints, Numbers.ERoundingMode.Floor);

								BitmapProxy iconUsedPoints = factory.Create<BitmapProxy>(Name + "@imgUnitsCostIcon");

								LabelProxy lblCurrentlyUsedPointsLabel = factory.Create<LabelProxy>(Name + "@lblCurrentlyUsedPointsLabel");
								if (m_MDBuilding.IsOffenseResearch())
								{
									lblCurrentlyUsedPointsLabel.Text = Localization.Translate("CommandPointStorageCapacity");
									iconUsedPoints.Texture = MDResourceType.GetIcon(EResourceType.CommandPoints);
								}
								else
								{
									lblCurrentlyUsedPointsLabel.Text = Localization.Translate("SupportPointStorageCapacity");
									iconUsedPoints.Texture = MDResourceType.GetIcon(EResourceType.SupportPoints);
								}

								LabelProxy lblCurrentlyUsedPoints = factory.Create<LabelProxy>(Name + "@lblCurrentlyUsedPoints");
								lblCurrentlyUsedPoints.Text = currentlyUsedPoints;

								LabelProxy lblCurrentlyUsedPointsUpgrade = factory.Create<LabelProxy>(Name + "@lblCurrentlyUsedPointsUpgrade.lblText");
								lblCurrentlyUsedPointsUpgrade.Text = dUpgradePoints > 0 ? Localization.TranslateFormat("plus x", dUpgradePoints.Format(Numbers.ERoundingMode.Floor)) : "";
								#endregion
							}
							else if (unit.Side == ECombatSide.Defense && unit.Weapon != null)
							{
								#region defense building
								// Defense building layout: damage per second against each unit
								// category, with upgrade gains.
								swtBottomContent.CurrentIndex = 5;

								BitmapProxy imgDPS = factory.Create<BitmapProxy>(Name + "@lblDamagePrimary.imgIcon");

								MDUnitCategoryDamage damageInf = unit.Weapon.Projectile.Damages.GetByKey(EUnitCategory.Infantry);
								MDUnitCategoryDamage damageVeh = unit.Weapon.Projectile.Damages.GetByKey(EUnitCategory.Vehicle);
								MDUnitCategoryDamage damageAir = unit.Weapon.Projectile.Damages.GetByKey(EUnitCategory.Air);

								double dInfDamageDPS = 0, dInfDamageDPSUpgrade = 0, dVehDamageDPS = 0, dVehDamageDPSUpgrade = 0, dAirDamageDPS = 0, dAirDamageDPSUpgrade = 0;

								short renewalTime, maxLevel;
								bool isUpgradeable = false;
								// Mobile defenses can upgrade unless research reports the max
								// level or an invalid state. Other defenses can upgrade while the
								// next level is within the combat max unit level; for example,
								// level 9 with a maximum of 10 is upgradeable, and level 10 is
								// not.
								if (unit.IsMobileDefense)
								{
									EUnitLevelUpStatus upgradeStatus = currentBase.GetUnitNextResearchableLevel((short)unit.Id, out renewalTime, out maxLevel);
									isUpgradeable = (upgradeStatus != EUnitLevelUpStatus.UnitReachedMaxLevel && upgradeStatus != EUnitLevelUpStatus.Invalid);
								}
								else
								{
									isUpgradeable = iBuildingDisplayCurrentLevel + 1 <= MDMain.Instance.Combat.MaxIndividualUnitLevel;
								}

                                if (damageInf != null)
                                {
                                    dInfDamageDPS = damageInf.GetDamageAmount(iBuildingDisplayCurrentLevel);
                                    // Next-level damage is filled only in upgrade mode and only
                                    // when an upgrade is possible; otherwise it stays 0.
                                    dInfDamageDPSUpgrade = m_bShowUpgrade && isUpgradeable ? damageInf.GetDamageAmount(iBuildingDisplayCurrentLevel + 1) : 0L;
                                }

                                if (damageVeh != null)
                                {
                                    dVehDamageDPS = damageVeh.GetDamageAmount(iBuildingDisplayCurrentLevel);
                                    dVehDamageDPSUpgrade = m_bShowUpgrade && isUpgradeable ? damageVeh.GetDamageAmount(iBuildingDisplayCurrentLevel + 1) : 0L;
                                }

                                if (damageAir != null)
                                {
                                    dAirDamageDPS = damageAir.GetDamageAmount(iBuildingDisplayCurrentLevel);
                                    dAirDamageDPSUpgrade = m_bShowUpgrade && isUpgradeable ? damageAir.GetDamageAmount(iBuildingDisplayCurrentLevel + 1) : 0L;
                                }

								// Converts damage per shot into damage per second. For example,
								// 120 damage with 2 seconds per shot gives 60 per second; the
								// upgrade values are scaled the same way.
								double fFactor = 1.0 / unit.Weapon.SecondPerShot;

								dInfDamageDPS *= fFactor;
								dInfDamageDPSUpgrade *= fFactor;

								dVehDamageDPS *= fFactor;
								dVehDamageDPSUpgrade *= fFactor;

								dAirDamageDPS *= fFactor;
								dAirDamageDPSUpgrade *= fFactor;

								LabelProxy lblFirstDamagePrimary = factory.Create<LabelProxy>(Name + "@lblDamagePrimary.lblText");

								LabelProxy lblDamageRestPerSecUpgrade = factory.Create<LabelProxy>(Name + "@lblDamagePrimaryPerSecondUpgrade.lblText");

								LabelProxy lblDamageRest = factory.Create<LabelProxy>(Name + "@lblDamageRest.lblText");

								LabelProxy lblDamageRestUpgrade = factory.Create<LabelProxy>(Name + "@lblDamageRestPerSecondUpgrade.lblText");

								string iconFirstRest = "", iconDamageRest = "";

								// The primary row shows the unit's target category. The second row
								// shows vehicle damage for infantry and air targets, and infantry
								// damage for vehicle targets. Each secondary icon is set only when
								// that category's damage is above 0.
								switch (unit.TargetUnitCategory)
								{
									case EUnitCategory.Infantry:
										imgDPS.Texture = "IconUnitsVsInfantry";

										if (dVehDamageDPS > 0)
											iconFirstRest = "IconUnitsVsVehicle";

										if (dAirDamageDPS > 0)
											iconDamageRest = "IconUnitsVsAir";

										lblFirstDamagePrimary.Text = Localization.TranslateFormat("x per second", dInfDamageDPS.Format(Numbers.ERoundingMode.Floor));
										lblDamageRestPerSecUpgrade.Text = Localization.TranslateFormat("plus x", (dInfDamageDPSUpgrade - dInfDamageDPS).Format(Numbers.ERoundingMode.Floor));

										lblDamageRest.Text = Localization.TranslateFormat("x per second", dVehDamageDPS.Format(Numbers.ERoundingMode.Floor)); 
										lblDamageRestUpgrade.Text = Localization.TranslateFormat("plus x", (dVehDamageDPSUpgrade - dVehDamageDPS).Format(Numbers.ERoundingMode.Floor));
										break;
									case EUnitCategory.Vehicle:
										imgDPS.Texture = "IconUnitsVsVehicle";

										if (dAirDamageDPS > 0)
											iconFirstRest = "IconUnitsVsAir";

										if (dInfDamageDPS > 0)
											iconDamageRest = "IconUnitsVsInfantry";

										lblFirstDamagePrimary.Text = Localization.TranslateFormat("x per second", dVehDamageDPS.Format(Numbers.ERoundingMode.Floor));
										lblDamageRestPerSecUpgrade.Text = Localization.TranslateFormat("plus x", (dVehDamageDPSUpgrade - dVehDamageDPS).Format(Numbers.ERoundingMode.Floor));

										lblDamageRest.Text = Localization.TranslateFormat("x per second", dInfDamageDPS.Format(Numbers.ERoundingMode.Floor));
										lblDamageRestUpgrade.Text = Localization.TranslateFormat("plus x", (dInfDamageDPSUpgrade - dInfDamageDPS).Format(Numbers.ERoundingMode.Floor));
										break;
									case EUnitCategory.Air:
										imgDPS.Texture = "IconUnitsVsAir";

										if (dVehDamageDPS > 0)
											iconFirstRest = "IconUnitsVsVehicle";

										if (dInfDamageDPS > 0)
											iconDamageRest = "IconUnitsVsInfantry";

										lblFirstDamagePrimary.Text = Localization.TranslateFormat("x per second", dAirDamageDPS.Format(Numbers.ERoundingMode.Floor));
										lblDamageRestPerSecUpgrade.Text = Localization.TranslateFormat("plus x", (dAirDamageDPSUpgrade - dAirDamageDPS).Format(Numbers.ERoundingMode.Floor));

										lblDamageRest.Text = Localization.TranslateFormat("x per second", dVehDamageDPS.Format(Numbers.ERoundingMode.Floor));
										lblDamageRestUpgrade.Text = Localization.TranslateFormat("plus x", (dVehDamageDPSUpgrade - dVehDamageDPS).Format(Numbers.ERoundingMode.Floor));

										break;
								}

								// When either secondary icon is missing, the compact layout is
								// used. If only the second icon is missing, it takes the first
								// one's value so the remaining row still has an icon.
								bool isEmpty = false;
								if (string.IsNullOrEmpty(iconFirstRest) || string.IsNullOrEmpty(iconDamageRest))
								{
									if (string.IsNullOrEmpty(iconDamageRest))
										iconDamageRest = iconFirstRest;
									isEmpty = true;
								}

								SwitchProxy swtSecondaryDamage = factory.Create<SwitchProxy>(Name + "@swtSecondaryDamage");
								swtSecondaryDamage.CurrentIndex = isEmpty ? 1 : 0;

								BitmapProxy firstSecondaryRest = factory.Create<BitmapProxy>(Name + "@imgFirstDamageRestIcon");
								firstSecondaryRest.Texture = iconFirstRest;

								BitmapProxy imgSecondary = factory.Create<BitmapProxy>(Name + "@lblDamageRest.imgIcon");
								imgSecondary.Texture = iconDamageRest;
								// Margins differ by layout: the compact layout uses 9 on the right
								// and 4.5 on the left, and the full layout uses 4.5 on the right
								// and none on the left.
								imgSecondary.MarginRight = new Measure() { Unit = Unit.ScaledPoint, Count = isEmpty ? 9 : 4.5f };
								imgSecondary.MarginLeft = new Measure() { Unit = Unit.ScaledPoint, Count = isEmpty ? 4.5f : 0 };

								#region window content state stuff
								SwitchProxy swtDefenseActive = factory.Create<SwitchProxy>(Name + "@swtDefenseActive");
								swtDefenseActive.CurrentIndex = bBuildingIsUnderConstruction || bBuildingIsUnderInitialConstruction ? 0 : 1;
								#endregion
								#endregion
							}
							else if (m_MDBuilding.IsResourceGlobalStorageBuilding())
							{
								#region resource storage + nuclear
								// Storage buildings use index 6 and nuclear power plants use index
								// 7. Only the first stored resource type is shown.
								swtBottomContent.CurrentIndex = m_MDBuilding.IsNuclearPowerPlant() ? 7 : 6;

								string sTotalStorageImage = null;

								EResourceType resource = m_MDBuilding.GetResourceGlobalStorageType().FirstOrDefault();
								switch (resource)
								{
									case EResourceType.GrindResource:		sTotalStorageImage = MDResourceType.GetIcon(EResourceType.GrindResource);	break;
									case EResourceType.ProgressResource:	sTotalStorageImage = "IconProgressionResource";	break;
									case EResourceType.SpeedupResource:		sTotalStorageImage = MDResourceType.GetIcon(EResourceType.SpeedupResource);	break;
									case EResourceType.Coolant:				sTotalStorageImage = "IconResCoolant";	break;
								}

								List<double> effects;
								// Returns the stored resource types with their capacities in a
								// parallel list, matched by index below.
								List<EResourceType> types = m_MDBuilding.GetResourceGlobalStorage(iBuildingDisplayCurrentLevel, out effects);

								double totalStorageNow = 0;
								// Coolant capacity comes from the base aspect. Bonus hours come
								// from the unlocked storage item's Amount; for example, 3 becomes
								// 10800 seconds for the bonus text.
								if (resource == EResourceType.Coolant)
								{
									int iUnlockedStorageBonus = 0;
									totalStorageNow = currentBase.GetAspectValue(EAspectType.CoolantStorage);

									int iUnlockedStorageId = DataManager.OwnPlayer.ResourceBuildingCapacityUnlock;
									if(iUnlockedStorageId > 0)
									{
										MDResourceBuildingStorageItem bonusStorageItem = MDMain.Instance.Commerce.ResourceBuildingStorageItems.GetById(iUnlockedStorageId);
										if(bonusStorageItem != null)
										{
											LabelProxy lblBonusStorage = factory.Create<LabelProxy>(Name + "@lblBonusStorage.lblText");
											lblBonusStorage.Text = Localization.TranslateFormat("+ {0}", bonusStorageItem.CoolantStorage.Format());

											bShowBonusStorage = true;

											iUnlockedStorageBonus = bonusStorageItem.Amount;
										}
									}
									
									double dBuildStorageHours = currentBase.GetBuildingStorageHours();
									string totalStorageNowHours = Frontend.UI.Util.Time.FormatSeconds(dBuildStorageHours * 60 * 60);
									LabelProxy lblTotalLocalStorageHours = factory.Create<LabelProxy>(Name + "@lblTotalLocalStorageHours");
									if (iUnlockedStorageBonus > 0)
									{
										lblTotalLocalStorageHours.Text = Localization.TranslateFormat("TotalLocalStorageHours + Bonus", totalStorageNowHours,
											Frontend.UI.Util.Time.FormatSeconds(iUnlockedStorageBonus * 60 * 60, false, true));
									}
									else
									{
										lblTotalLocalStorageHours.Text = Localization.TranslateFormat("TotalLocalStorageHours", totalStorageNowHours);
									}
								}
								else if(types.Contains(resource))
								{																
									// The capacity is read at the same index as the resource in
									// the parallel lists.
									totalStorageNow = effects[types.IndexOf(resource)];
								}

								BitmapProxy imgTotalStorage = factory.Create<BitmapProxy>(Name + "@lblTotalStorage.imgIcon");
								imgTotalStorage.Texture = sTotalStorageImage;

								LabelProxy lblTotalStorage = factory.Create<LabelProxy>(Name + "@lblTotalStorage.lblText");
								lblTotalStorage.Text = totalStorageNow.Format(Numbers.ERoundingMode.Floor);

								LabelProxy lblTotalStorageUpgrade = factory.Create<LabelProxy>(Name + "@lblTotalStorageUpgrade.lblText");
								// Coolant shows no upgrade gain. For other resources, a type
								// missing at the next level counts as 0 capacity there.
								if(m_bShowUpgrade && resource != EResourceType.Coolant)
								{
									double totalStorage = 0;

									List<double> upgradeEffects;
									List<EResourceType> upgradeTypes = m_MDBuilding.GetResourceGlobalStorage(iBuildingDisplayCurrentLevel + 1, out upgradeEffects);
									if(upgradeTypes.Contains(resource))
										totalStorage = upgradeEffects[upgradeTypes.IndexOf(resource)];

									lblTotalStorageUpgrade.Text = Localization.TranslateFormat("plus x", (totalStorage - totalStorageNow).Format(Numbers.ERoundingMode.Floor));
								}
								else
								{
									lblTotalStorageUpgrade.Text = "";
								}
								
								#region window content state stuff
								SwitchProxy swtStorageActive = factory.Create<SwitchProxy>(Name + "@swtStorageActive");
								// Storage shows as inactive (index 0) only during initial
								// construction.
								swtStorageActive.CurrentIndex = bBuildingIsUnderInitialConstruction ? 0 : 1;
								#endregion
								#endregion
							}
							else if (m_MDBuilding.IsDefObstacle())
							{
								#region defence obstacle
								swtBottomContent.CurrentIndex = 8;
								#endregion
							}
							else
							{
								#region hitpoints only, i.e. markets, nuclear
								swtBottomContent.CurrentIndex = 0;
								#endregion
							}
							if (bBuildingIsUnderInitialConstruction)
							{
								// During initial construction the shown hitpoints are halved. For
								// example, 2000 is shown as 1000.
								dFixedHitpointRatio = 0.5;
							}

							LabelProxy lblHitpoints = factory.Create<LabelProxy>(Name + "@lblHitpoints");
							string hitpoints = "";
							// The information view for a placed building shows current/max, where
							// current is max times the health ratio at the base's last combat
							// step. For example, 2000 at a ratio of 0.75 gives "1500/2000". The
							// upgrade view shows only the maximum, and the generic view shows the
							// raw value.
							if (SelectedBuildingObject != null)
							{
								if (!m_bShowUpgrade)
								{
									hitpoints = Numbers.Format(lHitsNow * SelectedBuildingObject.GetCurrentHealthRatio(currentBase.LastCombatStep) * dFixedHitpointRatio, Numbers.ERoundingMode.Floor) + "/";
								}
								hitpoints += Numbers.Format(lHitsNow * dFixedHitpointRatio, Numbers.ERoundingMode.Floor);
							}
							else
							{
								hitpoints = Numbers.Format((double)lHitsNow, Numbers.ERoundingMode.Floor);
							}
							lblHitpoints.Text = hitpoints;

							LabelProxy lblHitpointsUpgrade = factory.Create<LabelProxy>(Name + "@lblHitpointsUpgrade.lblText");
							// The gain in hitpoints from the displayed level to the next level.
							lblHitpointsUpgrade.Text = Localization.TranslateFormat("plus x", ((double)(lHitsUpgrade - lHitsNow)).Format(Numbers.ERoundingMode.Floor));
						}
					});
			}
			else
			{
				// With no building data or no player, only the hitpoints layout is selected.
				NuiManager.Instance.SendUpdate(factory =>
					{
						SwitchProxy swtBottomContent = factory.Create<SwitchProxy>(Name + "@swtBottomContent");
						swtBottomContent.CurrentIndex = 0;
					});
			}

			NuiManager.Instance.SendUpdate(factory =>
				{
					SwitchProxy swtBonusStorageVisibility = factory.Create<SwitchProxy>(String.Format("{0}@swtBonusStorageVisibility", Name));
					// Index 0 shows the bonus storage row when a production or coolant branch
					// found an unlocked storage item; index 1 hides it.
					swtBonusStorageVisibility.CurrentIndex = bShowBonusStorage ? 0 : 1;
				});
		}

		void IBtnBackBehaviour.OnBtnBackPressed()
		{
			this.Close();
		}

		#region event handling
		/// <summary>
		/// Clicks on unlock icons open a tooltip. Their tag names the entry as "Type:Id", for
		/// example "TacticalWeapon:3". The other buttons are matched by a substring in the source
		/// path.
		/// </summary>
		private void OnButtonClicked(EventProperties _eventProperties)
		{
			if (_eventProperties.SourceName == "btnIcon")
			{
				ButtonEventData buttonEventData = (ButtonEventData)_eventProperties.Data;

				if (!string.IsNullOrEmpty(buttonEventData.Tag))
				{
					UnlockedItemEntry item = GetUnlockedItemFromElementId(buttonEventData.Tag);
					if (item != null)
					{
						ButtonEventData eventData = (ButtonEventData)_eventProperties.Data;

                        // X follows the click, while Y is pinned to the top of the active unlock
                        // list, both relative to the window center.
                        float fX = eventData.X - m_Rect.Center.X;
						float fY = UnlockedItemsToolTipsAnchor.TopLeft.Y - m_Rect.Center.Y;

						Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.Description, fX, fY, item.ToolTipTitle, item.ToolTipDescription);
					}
				}
			}
			else if (_eventProperties.SourcePath.Contains("btnClose"))
			{
				Close();
			}
			else if (_eventProperties.SourcePath.Contains("btnCapacityShop"))
			{
				// Closes this window before opening the capacity shop, so the back-button
				// registration and handlers are removed first.
				Close();

				Application.Instance.MainUI.OpenCapacityShopWindow();
			}
			else if (_eventProperties.SourcePath.Contains("btnLevelUpRegular"))
			{
				// Only reachable while the upgrade action area is shown, which Update sets up in
				// upgrade mode.
				HandleUpgradeButton();
			}
		}

		private void OnButtonDisabledPressed(EventProperties _eventProperties)
		{
			switch (_eventProperties.SourceName)
			{
				case "BtnLevelUp":
				{
					Application.Instance.MainUI.ShowFadingErrorText("todo", "CodeRed");
					break;
				}
				case "btnCapacityShop":
				{
					// Explains why the capacity shop button is disabled. A locked feature shows
					// its own message first.
					if(!DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.BuildingContextStorageExtension))
					{
						Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("FTUEErrorNotUnlocked"), "CodeRed");
						break;
					}

					int iHQLevelNeeded = 0;
					string sErrorText = null;

					// The out value is used here as the HQ level needed, inserted into the "too
					// low" message. Status values other than the two handled show nothing.
					EExtendResourceCapStatus eStatus = DataManager.OwnPlayer.GetExtendCurrentStorageCapStatus(out iHQLevelNeeded);

					switch (eStatus)
					{
						case EExtendResourceCapStatus.MaxCapReached:
							sErrorText = Localization.Translate("ExtendResourceCapError: Max Cap Reached");
							break;
						case EExtendResourceCapStatus.HQLevelTooLow:
							sErrorText = Localization.TranslateFormat("ExtendResourceCapError: HQ Level Too Low", iHQLevelNeeded);
							break;
					}

					if (!string.IsNullOrEmpty(sErrorText))
					{
						Application.Instance.MainUI.ShowFadingErrorText(sErrorText, "CodeRed");
					}

					break;
				}
			}
		}

		/// <summary>
		/// Opens a tooltip on touch end or mouse button up. The first branch whose substring
		/// appears in the source path wins, so a path matching several groups uses the earlier one.
		/// A type left at None opens nothing.
		/// </summary>
		public void OnInputDeviceUp(EventProperties _eventProperties)
		{
			EBasicToolTipType eToolTipType = EBasicToolTipType.None;
			string sToolTipTitle = "";
			string sToolTipDescription = "";
			BasicToolTipIconListData iconListData = new BasicToolTipIconListData();

			EBasicToolTipPosition eToolTipPosition = EBasicToolTipPosition.Top;

			string sBuildingName = TryGetSelectedBuildingTranslatedDisplayName();

			if (_eventProperties.SourcePath.Contains("swtHitpoints"))
			{
				eToolTipType = EBasicToolTipType.Description;
				sToolTipTitle = Localization.Translate("BuildingInfoHitpointsToolTipTitle");
				sToolTipDescription = Localization.Translate("HitpointsIconToolTipDescription");
			}
			else if (_eventProperties.SourcePath.Contains("grpTotalLocalStorage"))
			{
				string localStorageName = Localization.DynamicTranslate(MDResourceType.GetDisplayName(
#pragma warning disable 612
                                                                  SelectedBuildingObject.GetResourceProductionType()
#pragma warning restore 612
				                                        ));

				eToolTipType = EBasicToolTipType.Description;
                sToolTipTitle = Localization.Translate("BuildingInfoTotalLocalStorageToolTipTitle");
                sToolTipDescription = Localization.TranslateFormat("BuildingInfoTotalLocalStorageToolTipDescription",
                                                                   localStorageName);
			}
			else if (_eventProperties.SourcePath.Contains("grpHQStorage"))
			{
				eToolTipType = EBasicToolTipType.IconList;
				sToolTipTitle = Localization.Translate("BuildingInfoHQStorageToolTipTitle");
				iconListData.Description = Localization.Translate("BuildingInfoHQStorageToolTipDescription");
                iconListData.Items = new List<BasicToolTipIconListItem>();
				// The label inside the HQ storage group decides which single resource icon the
				// list shows.
				if (_eventProperties.SourcePath.Contains("lblHQProgression"))
				{
					iconListData.Items.Add(new BasicToolTipIconListItem(MDResourceType.GetIcon(EResourceType.ProgressResource), Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.ProgressResource))));
				}
				else if (_eventProperties.SourcePath.Contains("lblHQGrind"))
				{
                    iconListData.Items.Add(new BasicToolTipIconListItem(MDResourceType.GetIcon(EResourceType.GrindResource), Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.GrindResource))));
				}
				else if (_eventProperties.SourcePath.Contains("lblHQSpeed"))
				{
					iconListData.Items.Add(new BasicToolTipIconListItem(MDResourceType.GetIcon(EResourceType.SpeedupResource), Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.SpeedupResource))));
				}
			}
			else if (_eventProperties.SourcePath.Contains("grpActionCosts"))
			{
				eToolTipType = EBasicToolTipType.Description;
				sToolTipTitle = Localization.Translate("BuildingInfoUpgradeCostsToolTipTitle");
				sToolTipDescription = Localization.Translate("BuildingInfoUpgradeCostsToolTipDescription");
			}
			else if (_eventProperties.SourcePath.Contains("lblUnlocksLabel"))
			{
				eToolTipType = EBasicToolTipType.Description;
				sToolTipTitle = Localization.Translate("BuildingInfoUnlocksLabelToolTipTitle");
				sToolTipDescription = Localization.TranslateFormat("BuildingInfoUpgradeUnlocksLabelTipDescription", sBuildingName);
			}
			else if (_eventProperties.SourcePath.Contains("swtDefenseActive"))
			{
				#region defence obstacle
				string iconVsPrimaryDPS = null;
				string iconVsSecondaryUnits = null;
				string iconVsTertiaryUnits = null;
				string categoryPrimaryDPS = null;
				string categorySecondaryUnits = null;
				string categoryTertiaryUnits = null;
				
				// The target category comes from the placed building's unit, or else from the
				// static building's unit. If neither is found, it stays None and the icons and
				// category names stay null.
				EUnitCategory currentUnitCategory = EUnitCategory.None;
				if (SelectedBuildingObject != null)
				{
					currentUnitCategory = SelectedBuildingObject.GetMDUnit().TargetUnitCategory;
				}
				else if (m_MDBuilding != null)
				{
					MDUnit unit = MDMain.Instance.Units.GetByKey(m_MDBuilding.Unit);
					if (unit != null)
					{
						currentUnitCategory = unit.TargetUnitCategory;
					}
				}

				switch (currentUnitCategory)
				{
					case EUnitCategory.Infantry:
						iconVsPrimaryDPS = "IconUnitsVsInfantry";
						iconVsSecondaryUnits = "IconUnitsVsVehicle";
						iconVsTertiaryUnits = "IconUnitsVsAir";

						categoryPrimaryDPS = Localization.Translate("Infantry");
						categorySecondaryUnits = Localization.Translate("Vehicle");
						categoryTertiaryUnits = Localization.Translate("Air");
						break;
					case EUnitCategory.Vehicle:
						iconVsPrimaryDPS = "IconUnitsVsVehicle";
						iconVsSecondaryUnits = "IconUnitsVsAir";
						iconVsTertiaryUnits = "IconUnitsVsInfantry";

						categoryPrimaryDPS = Localization.Translate("Vehicle");
						categorySecondaryUnits = Localization.Translate("Air");
						categoryTertiaryUnits = Localization.Translate("Infantry");
						break;
					case EUnitCategory.Air:
						iconVsPrimaryDPS = "IconUnitsVsAir";
						iconVsSecondaryUnits = "IconUnitsVsVehicle";
						iconVsTertiaryUnits = "IconUnitsVsInfantry";

						categoryPrimaryDPS = Localization.Translate("Air");
						categorySecondaryUnits = Localization.Translate("Vehicle");
						categoryTertiaryUnits = Localization.Translate("Infantry");
						break;
				}
				eToolTipType = EBasicToolTipType.IconList;
				sToolTipTitle = Localization.Translate("BuildingInfoDPSToolTipTitle");
				iconListData.Items = new List<BasicToolTipIconListItem>();
				// Two rows: primary damage against the target category, then one row naming the
				// other two categories, with the third category's icon as an extra icon.
				iconListData.Items.Add(new BasicToolTipIconListItem(iconVsPrimaryDPS,
					Localization.TranslateFormat("BuildingInfoDPSToolTipPrimaryDamage", categoryPrimaryDPS),""));
				iconListData.Items.Add(new BasicToolTipIconListItem(iconVsSecondaryUnits,
					Localization.TranslateFormat("BuildingInfoDPSToolTipSecondaryDamage", categorySecondaryUnits, categoryTertiaryUnits), iconVsTertiaryUnits));
				#endregion
			}
			else if (_eventProperties.SourcePath.Contains("lblUpgradeUnitsToLevel"))
			{
				eToolTipType = EBasicToolTipType.Description;
				sToolTipTitle = Localization.Translate("BuildingInfoUpgradeUnitsToLevelToolTipTitle");
				sToolTipDescription = Localization.TranslateFormat("BuildingInfoUpgradeUnitsToLevelToolTipDescription", sBuildingName);
			}
			else if (_eventProperties.SourcePath.Contains("grpProductionPerHour"))
			{
				eToolTipType = EBasicToolTipType.Description;
				sToolTipTitle = Localization.Translate("BuildingInfoProductionPerHourToolTipTitle");
				sToolTipDescription = Localization.Translate("BuildingInfoProductionPerHourToolTipDescription");
			}
			else if (_eventProperties.SourcePath.Contains("swtStorageActive"))
			{
				eToolTipType = EBasicToolTipType.Description;
				sToolTipTitle = Localization.Translate("BuildingInfoStorageBuildingStorageToolTipTitle");
				sToolTipDescription = Localization.Translate("BuildingInfoStorageBuildingStorageToolTipDescription");
			}
			else if (_eventProperties.SourcePath.Contains("grpCurrentlyUsedPoints"))
			{
				eToolTipType = EBasicToolTipType.Description;

				// A placed building takes priority over static data. A building that is neither
				// defense nor offense research leaves the title and description empty.
				if (m_SelectedBuildingObject != null)
				{
					if (m_SelectedBuildingObject.IsDefenseResearch())
					{
						sToolTipTitle = Localization.Translate("BuildingInfoSupportPointsToolTipTitle");
						sToolTipDescription = Localization.TranslateFormat("BuildingInfoSupportPointsToolTipDescription");
					}
					else if (m_SelectedBuildingObject.IsOffenseResearch())
					{
						sToolTipTitle = Localization.Translate("BuildingInfoCommandPointsToolTipTitle");
						sToolTipDescription = Localization.TranslateFormat("BuildingInfoCommandPointsToolTipDescription");
					}
				}
				else if (m_MDBuilding != null)
				{
					if (m_MDBuilding.IsDefenseResearch())
					{
						sToolTipTitle = Localization.Translate("BuildingInfoSupportPointsToolTipTitle");
						sToolTipDescription = Localization.TranslateFormat("BuildingInfoSupportPointsToolTipDescription");
					}
					else if (m_MDBuilding.IsOffenseResearch())
					{
						sToolTipTitle = Localization.Translate("BuildingInfoCommandPointsToolTipTitle");
						sToolTipDescription = Localization.TranslateFormat("BuildingInfoCommandPointsToolTipDescription");
					}
				}
			}
			else if (_eventProperties.SourcePath.Contains("grpHazard"))
			{
				MDUnit unit = null;

				// Unlike the DPS branch, static data is checked before the placed building here.
				if(m_MDBuilding != null)
				{
					unit = MDMain.Instance.Units.GetByKey(m_MDBuilding.Unit);
				}
				else if(SelectedBuildingObject != null)
				{
					unit = SelectedBuildingObject.GetMDUnit();
				}

				if (unit != null)
				{
					// Only the first steamroller damage entry is used, as in Update's obstacle
					// section.
					MDUnitCategoryDamage unitCategoryDamage = unit.SteamrollerCategoryDamage.Values.FirstOrDefault();

					if(unitCategoryDamage != null)
					{
						string sCategoryIcon = "";
						string sCategoryString = "";
						
						switch (unitCategoryDamage.Id)
						{
							case EUnitCategory.Infantry:
								sCategoryIcon = "IconUnitsVsInfantry";
								sCategoryString = Localization.Translate("Infantry");
								break;
							case EUnitCategory.Vehicle:
								sCategoryIcon = "IconUnitsVsVehicle";
								sCategoryString = Localization.Translate("Vehicles");
								break;
							case EUnitCategory.Air:
								sCategoryIcon = "IconUnitsVsAir";
								sCategoryString = Localization.Translate("Air");
								break;
						}

						eToolTipType = EBasicToolTipType.IconList;
						sToolTipTitle = Localization.Translate("BuildingInfoHazardToolTipTitle");
						iconListData.Items = new List<BasicToolTipIconListItem>();
						iconListData.Items.Add(new BasicToolTipIconListItem(sCategoryIcon, Localization.TranslateFormat("BuildingInfoHazardToolTipDescription", sCategoryString)));
					}
				}
			}
			else if (_eventProperties.SourcePath.Contains(".grpFuelRodCapacity."))
			{
				eToolTipType = EBasicToolTipType.Description;

				sToolTipTitle = Localization.Translate("TT FuelRodCapacity Title");
				sToolTipDescription = Localization.Translate("TT FuelRodCapacity Description");
			}
			else if (_eventProperties.SourcePath.Contains(".grpCoolantProduction."))
			{
				eToolTipType = EBasicToolTipType.Description;

				sToolTipTitle = Localization.Translate("TT CoolantProduction Title");
				sToolTipDescription = Localization.Translate("TT CoolantProduction Description");
			}
			else if (_eventProperties.SourcePath.Contains(".grpBonusStorage."))
			{
				eToolTipType = EBasicToolTipType.Description;

				sToolTipTitle = Localization.Translate("TT BonusStorage Title");
				sToolTipDescription = Localization.Translate("TT BonusStorage Description");
			}

			if (eToolTipType != EBasicToolTipType.None)
			{
				MouseEventData toolTipEvent = (MouseEventData)_eventProperties.Data;

				// The tooltip is placed at the pointer position relative to the window center,
				// which is the rectangle recorded in OnSizeChanged.
				float tooltipX = toolTipEvent.X - m_Rect.Center.X;
				float tooltipY = toolTipEvent.Y - m_Rect.Center.Y;

				switch (eToolTipType)
				{
					case EBasicToolTipType.Description:
						Application.Instance.MainUI.OpenBasicToolTip(eToolTipType, tooltipX, tooltipY, sToolTipTitle, sToolTipDescription, eToolTipPosition);
						break;
					case EBasicToolTipType.IconList:
						Application.Instance.MainUI.OpenBasicToolTip(eToolTipType, tooltipX, tooltipY, sToolTipTitle, iconListData, eToolTipPosition);
						break;
				}
			}
		}

		/// <summary>
		/// Stores screen-space rectangles by mapping each node's local bounds through its
		/// node-to-screen matrix. The window's own rectangle positions every tooltip, and each list
		/// rectangle serves as an unlock tooltip anchor.
		/// </summary>
		private void OnSizeChanged(EventProperties _eventProperties)
		{
			if (_eventProperties.SourceName == "BuildingInformationWindow")
			{
				WindowSizeEventData eventData = (WindowSizeEventData)_eventProperties.Data;

				//to be able to show the tool tip window at the right position
				m_Rect = Matrix3x2.TransformRect(eventData.NodeToScreenMatrix, eventData.BoundingRectLocal);
			}
			else if (_eventProperties.SourceName == "wndHQBuildingsToUnlock")
			{
				WindowSizeEventData eventData = (WindowSizeEventData)_eventProperties.Data;

				m_RectHQBuildingsToolTipsAnchor = Matrix3x2.TransformRect(eventData.NodeToScreenMatrix, eventData.BoundingRectLocal);
			}
			else if (_eventProperties.SourceName == "wndResearchUnlocks")
			{
				WindowSizeEventData eventData = (WindowSizeEventData)_eventProperties.Data;

				m_RectResearchUnlocksToolTipsAnchor = Matrix3x2.TransformRect(eventData.NodeToScreenMatrix, eventData.BoundingRectLocal);
			}
			else if (_eventProperties.SourceName == "wndNuclearPowerPlantUnlocks")
			{
				WindowSizeEventData eventData = (WindowSizeEventData)_eventProperties.Data;
				m_RectNuclearPowerPlantUnlocksToolTipsAnchor = Matrix3x2.TransformRect(eventData.NodeToScreenMatrix, eventData.BoundingRectLocal);
			}
		}

		/// <summary>
		/// Starts an upgrade of the selected building. It returns silently without a player, a base
		/// or a selected building. With no free construction crane, a confirmation window both
		/// finishes the first running build and starts this upgrade. With a free crane, it asks for
		/// confirmation only when grind resources are missing.
		/// </summary>
		private void HandleUpgradeButton()
		{
			IPlayer player = DataManager.OwnPlayer;
			if (player == null) return;

			IBase currentBase = player.GetBase(this.UI.View.CurrentBaseId);
			if (currentBase == null) return;

			if (m_SelectedBuildingObject == null)
			{
				return;
			}

			#region current state check
			int freeMoveBuildSlots = player.GetAmountFreeConstructionCranes();
			#endregion

			// A null result means Update recorded no grind resource deficit.
			MDResourceAmount grindMissing = m_MissingResources.GetByKey(EResourceType.GrindResource);

			IBuilding buildingFinishRunning = currentBase.GetFirstFinishBuildingUnderConstruction();

			if (freeMoveBuildSlots == 0)//no free slots
			{
				if (grindMissing != null)
				{
					MDCollection<GameStaticData.EResourceType, MDResourceAmount> missingResCollection = new MDCollection<EResourceType, MDResourceAmount>();
					missingResCollection.Add(grindMissing);

					UI.OpenBuildingLevelUpConfirmationWindow(m_SelectedBuildingObject, missingResCollection, buildingFinishRunning, (result, premiumSpendingLimit, premiumSpendingLimitOtherBuilding)  =>
						{
							// Runs only if the player confirmed and the other building is still
							// building. Achievements are paused while that build is finished and
							// the upgrade is started, then re-enabled and refreshed once. Handlers
							// are detached first so this window's OnChange refresh does not run
							// during these changes.
							if (result && buildingFinishRunning.BuildStartStep > 0)
							{
								ListenForEvents(false);

								AchievementController.Instance.AchievementsEnabled = false;
								currentBase.BuildingFinish(buildingFinishRunning, premiumSpendingLimitOtherBuilding, OnBuildingFinish);
								// The premium spending limit for the missing resources comes from
								// the confirmation result.
								currentBase.BuildingUpgrade(SelectedBuildingObject, false, premiumSpendingLimit, null);
								AchievementController.Instance.AchievementsEnabled = true;
								AchievementController.Instance.UpdateCurrentAchievement(false);

								Close();
							}
						});
				}
				else 
				{
					// No resources are missing, so the upgrade is started with a premium limit of
					// 0 once the other build is finished.
					UI.OpenBuildingFinishConfirmationWindowForLevelUp(buildingFinishRunning, SelectedBuildingObject, false,  (result, premuimSpendingLimitOtherBuilding) =>
						{
							if (result && buildingFinishRunning.BuildStartStep > 0)
							{
								ListenForEvents(false);

								AchievementController.Instance.AchievementsEnabled = false;
								currentBase.BuildingFinish(buildingFinishRunning, premuimSpendingLimitOtherBuilding, OnBuildingFinish);
								currentBase.BuildingUpgrade(SelectedBuildingObject, false, 0, null);
								AchievementController.Instance.AchievementsEnabled = true;
								AchievementController.Instance.UpdateCurrentAchievement(false);

								Close();
							}
						});
				}
			}
			else if (freeMoveBuildSlots > 0)//free slot available
			{
				if (grindMissing != null)
				{
					// The whole shortfall collection is passed, and there is no building to
					// finish.
					UI.OpenBuildingLevelUpConfirmationWindow(m_SelectedBuildingObject, m_MissingResources, null, (result, premiumSpendingLimit, premiumSpendingLimitOtherBuilding) =>
						{
							if (result)
							{
								ListenForEvents(false);

								currentBase.BuildingUpgrade(SelectedBuildingObject, false, premiumSpendingLimit, null);

								Close();
							}
						});
				}
				else
				{
					// Enough resources and a free crane: the upgrade starts at once, without
					// confirmation.
					ListenForEvents(false);

					currentBase.BuildingUpgrade(SelectedBuildingObject, false, 0, null);

					Close();
				}
			}
		}

		/// <summary>
		/// Refreshes the window when the selected building changes, but only when it was opened
		/// from a scene entity. If a build that was running is now finished, a message is shown.
		/// OnBeforeVisEntityWindowOpen then re-reads the flag, so the message appears once per
		/// finished build.
		/// </summary>
		private void OnBuildingChanged(SyraLin.Network.ChangeReason reason)
		{
			IBase currentBase = DataManager.OwnPlayer.GetBase(this.UI.View.CurrentBaseId);

			if (m_VisEntity != null)
			{
				if (SelectedBuildingObject != null && m_bSelectedBuildingWasUpgradingOnWindowOpen &&
					SelectedBuildingObject.BuildStartStep == -1L)
				{
					Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("BuildingFinishedConstruction"), "CodeWhite");
				}

				OnBeforeVisEntityWindowOpen();
				Update();
			}
		}

		/// <summary>
		/// After a successful finish, the main UI refreshes its tech level display.
		/// </summary>
		private void OnBuildingFinish(SimulationShared.ESimulationErrorCode _eErrorCode)
		{
			if (_eErrorCode == ESimulationErrorCode.Success)
			{
				Application.Instance.MainUI.UpdateTechLevel();
			}
		}
		#endregion

		/// <summary>
		/// Static data is preferred over the placed building for the name. The result is empty when
		/// neither is set.
		/// </summary>
		private string TryGetSelectedBuildingTranslatedDisplayName()
		{
			string sTranslatedBuildingDisplayName = "";

			if (m_MDBuilding != null)
			{
                sTranslatedBuildingDisplayName = Localization.DynamicTranslate(m_MDBuilding.Visuals.DisplayName);
			}
			else if (m_SelectedBuildingObject != null)
			{
				sTranslatedBuildingDisplayName = Localization.DynamicTranslate(m_SelectedBuildingObject.GetDisplayName());
			}

			return sTranslatedBuildingDisplayName;
		}

		/// <summary>
		/// Splits "Type:Id" into exactly two parts. Any other shape or a non-numeric id returns
		/// null. A type name that is not an enum member makes Enum.Parse throw, and an unknown id
		/// yields null from FirstOrDefault.
		/// </summary>
		private UnlockedItemEntry GetUnlockedItemFromElementId(string _sElementId)
		{
			UnlockedItemEntry item = null;

			string[] splitId = _sElementId.Split(':');
			if (splitId.Length == 2)
			{
				int iId;
				if (int.TryParse(splitId[1], out iId))
				{
					UnlockedItemEntry.EUnlockedType type = (UnlockedItemEntry.EUnlockedType)Enum.Parse(typeof(UnlockedItemEntry.EUnlockedType), splitId[0]);
					item = m_LookupUnlockItems[type].FirstOrDefault(q => q.Id == iId);
				}
			}

			return item;
		}

		private string HQBuildingUnlockListLayoutPath
		{
			// List layout paths are the window name joined to the list name with a dot.
			// UpdateUnlockItems appends "@" to address the list box.
			get { return string.Format("{0}.{1}", Name, "lstHQBuildingsUnlocks"); }
		}
		private string ResearchUnlockListLayoutPath
		{
			get { return string.Format("{0}.{1}", Name, "lstResearchUnlocks"); }
		}
		private string NuclearPowerPlantUnlocksListLayoutPath
		{
			get { return string.Format("{0}.{1}", Name, "lstNuclearPowerPlantUnlocks"); }
		}

		/// <summary>
		/// Returns the anchor that matches the building type's unlock list. Other types, or no
		/// building data, give an empty rectangle.
		/// </summary>
		private BoundingRect UnlockedItemsToolTipsAnchor
		{
			get
			{
				if (m_MDBuilding != null)
				{
					if (m_MDBuilding.IsHeadquarters())
					{
						return m_RectHQBuildingsToolTipsAnchor;
					}
					else if (m_MDBuilding.IsOffenseResearch() || m_MDBuilding.IsDefenseResearch())
					{
						return m_RectResearchUnlocksToolTipsAnchor;
					}
					else if (m_MDBuilding.IsNuclearPowerPlant())
					{
						return m_RectNuclearPowerPlantUnlocksToolTipsAnchor;
					}
				}

				return new BoundingRect();
			}
		}
		
		/// <summary>
		/// Assigning a handler replaces the previous one, and null removes it. The OnChange
		/// subscription uses SelectedBuildingObject as it is at call time, so each subscribe must
		/// be undone while the same object is still selected.
		/// </summary>
		void ListenForEvents(bool _bListen)
		{
			if (_bListen)
			{
				EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = OnButtonClicked;
				EventHandlers[Magma.NUI.Events.EventType.TouchEnd] = OnInputDeviceUp;
				EventHandlers[Magma.NUI.Events.EventType.MouseButtonUp] = OnInputDeviceUp;
				EventHandlers[Magma.NUI.Events.EventType.ButtonDisabledPressed] = OnButtonDisabledPressed;

				AchievementController.Instance.RegisterDataProvider(this);

				if (SelectedBuildingObject != null)
				{
					SelectedBuildingObject.OnChange += OnBuildingChanged;
				}
			}
			else
			{
				EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = null;
				EventHandlers[Magma.NUI.Events.EventType.TouchEnd] = null;
				EventHandlers[Magma.NUI.Events.EventType.MouseButtonUp] = null;
				EventHandlers[Magma.NUI.Events.EventType.ButtonDisabledPressed] = null;

				AchievementController.Instance.DeregisterDataProvider(this);

				if (SelectedBuildingObject != null)
				{
					SelectedBuildingObject.OnChange -= OnBuildingChanged;
				}
			}
		}

		//BEGIN - Guided Achievement Interface Implementation
		MDGuidedAchievementStepConditionUIWindowOpen IAchievementDataProviderUIWindowOpen.GetUIWindowOpen()
		{
			// Reports nothing but an empty condition unless a placed building is shown. For a
			// placed building it reports the building id and whether the upgrade or the
			// information view is open.
			MDGuidedAchievementStepConditionUIWindowOpen result = new MDGuidedAchievementStepConditionUIWindowOpen();

			if (SelectedBuildingObject != null)
			{
				result.MDBuildingId = SelectedBuildingObject.MDBuildingId;
				result.UIWindow = m_bShowUpgrade ? MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow.BuildingInformationWindowUpgrade : MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow.BuildingInformationWindow;
			}

			return result;
		}
		//END - Guided Achievement Interface Implementation

		/// <summary>
		/// Holder of BuildingInformationWindow's cached delegates for VersionManager; nothing is kept in source form.
		/// </summary>
		internal static class StaticState
		{
			/// <summary>
			/// No static state: nothing to clear on a version change.
			/// </summary>
			internal static void VersionChangeReset()
			{
			}
		}
	}
}
