/*
 * Turns the cheat window's text fields and list callbacks into window state and NUI updates. One
 * text-changed handler switches on the sending control's name, parses the text and writes a single
 * field or vector component. The list builders queue a NuiManager.SendUpdate delegate that fills a
 * virtual list box or list box from the static game data in MDMain.Instance, tagging each button
 * with an id or a prefixed name. Upgrade selection takes two steps: OnUpgradeClickCB stores the
 * upgrade type, and OnUpgradeSelectionCB reads the chosen entry according to that stored type.
 * SendServerCommand wraps the game-state channel's begin/end command pair and hands the reply
 * string to an optional callback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using GameStaticData;
using Newtonsoft.Json;
using System.IO;
using Frontend.Data;
using Frontend.UI;
using System.Linq;
using SyraLin.Math;


namespace Frontend.UI.Windows
{
	public partial class CheatWindow : Window<MainUI>
	{
		/// <summary>
		/// Receives every text-change event and picks the target field by the control's SourceName;
		/// names that no case matches are ignored. In most cases a failed parse leaves the previous
		/// value untouched, so partly typed input such as "-" or "1." keeps the last good number
		/// instead of resetting it.
		/// </summary>
		private void OnTextInputEventChangedHandler(EventProperties _eventProperties)
		{
			// The cast assumes every event routed here carries TextEventData; any other payload
			// type makes this cast throw before the switch runs.
			TextEventData eventData = (TextEventData)_eventProperties.Data;
			switch (_eventProperties.SourceName)
			{
			case "txtSpawnPlayers":
			{
				Int32 value;
				// Int32.TryParse without a culture argument uses the current culture and integer
				// rules, so "12" parses but "12.0" fails and keeps the old argument.
				if (Int32.TryParse(eventData.Text, out value))
				{
					m_iSpawnPlayersArg1 = value;
				}
				break;
			}
			case "txtSpawnPlayersVariation":
			{
				Int32 value;
				if (Int32.TryParse(eventData.Text, out value))
				{
					m_iSpawnPlayersArg2 = value;
				}
				break;
			}
			case "txtCheatParameter":
			{
				Int32 value;
				if (Int32.TryParse(eventData.Text, out value))
				{
					m_CheatParameter = value;
				}
				break;
			}
			case "txtAmbientR":
			{
				Single value;
				// Colour, direction, fog and most camera values are parsed with InvariantCulture
				// and NumberStyles.Float, so "0.5" and "5e-1" both give 0.5 whatever the user's
				// locale, while "0,5" is rejected.
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugAmbientLightColor.X = value;
				}
				break;
			}
			case "txtAmbientG":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugAmbientLightColor.Y = value;
				}
				break;
			}
			case "txtAmbientB":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugAmbientLightColor.Z = value;
				}
				break;
			}
			case "txtDiffuseR":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugDiffuseLightColor.X = value;
				}
				break;
			}
			case "txtDiffuseG":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugDiffuseLightColor.Y = value;
				}
				break;
			}
			case "txtDiffuseB":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugDiffuseLightColor.Z = value;
				}
				break;
			}
			case "txtDiffuseX":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugDiffuseLightDirection.X = value;
				}
				break;
			}
			case "txtDiffuseY":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugDiffuseLightDirection.Y = value;
				}
				break;
			}
			case "txtDiffuseZ":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugDiffuseLightDirection.Z = value;
				}
				break;
			}
			case "txtFogR":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugFogColor.X = value;
				}
				break;
			}
			case "txtFogG":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugFogColor.Y = value;
				}
				break;
			}
			case "txtFogB":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugFogColor.Z = value;
				}
				break;
			}
			case "txtFogFrontMin":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugFogParameterMin.X = value;
				}
				break;
			}
			case "txtFogBackMin":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugFogParameterMin.Y = value;
				}
				break;
			}
			case "txtFogFrontMax":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugFogParameterMax.X = value;
				}
				break;
			}
			case "txtFogBackMax":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugFogParameterMax.Y = value;
				}
				break;
			}
			case "txtTextureRepeat":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugTextureRepeat = value;
				}
				break;
			}
			case "txtShadowOpacity":
			{
				Single value;
				// This overload follows the current culture, unlike the colour fields above, so
				// the decimal separator that is accepted depends on the user's locale settings.
				if (Single.TryParse(eventData.Text, out value))
				{
					m_DebugShadowOpacity = value;
				}
				break;
			}
			case "txtScalePointFactor":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_fScalePointFactor = value;
				}
				break;
			}
			case "txtPOIId":
			{
				Int32 value;
				if (Int32.TryParse(eventData.Text, out value))
				{
					m_iSelectedPOIId = value;
				}
				break;
			}
			case "txtCloud1":
			{
				Single value;
				// Both cloud components also parse with the current culture, so the same text can
				// succeed here and fail in an invariant-culture field, or the other way round.
				if (Single.TryParse(eventData.Text, out value))
				{
					m_DebugCloudParameter.X = value;
				}
				break;
			}
			case "txtCloud2":
			{
				Single value;
				if (Single.TryParse(eventData.Text, out value))
				{
					m_DebugCloudParameter.Y = value;
				}
				break;
			}
			case "txtNPCType":
				// Text is stored as typed, including an empty string, with no parsing or check
				// against known entries.
				m_sSelectedLevel = eventData.Text;
				break;
			case "txtCombatReport":
				// The report text is kept raw; nothing in this handler checks or trims it.
				m_sReportDump = eventData.Text;
				break;
			case "txtCameraPitchMin":
			{
				Int32 value;
				// Parsing to Int32 with NumberStyles.Float accepts a decimal point only when the
				// fraction is zero: "45" and "45.0" give 45, "1e2" gives 100, and "45.5" fails and
				// keeps the previous pitch. The whole number is then widened to float.
				if (Int32.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugCameraPitch.X = (float)value;
				}
				break;
			}
			case "txtCameraPitchMax":
			{
				Int32 value;
				if (Int32.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugCameraPitch.Y = (float)value;
				}
				break;
			}
			case "txtStoryID":
			{
				Int32 value;
				if (Int32.TryParse(eventData.Text, out value))
				{
					m_iSelectedStoryID = value;
				}
				break;
			}
			case "txtStoryDelay":
			{
				Int32 value;
				if (Int32.TryParse(eventData.Text, out value))
				{
					m_iSelectedStoryDelay = value;
				}
				break;
			}
			case "txtStoryDuration":
			{
				Int32 value;
				if (Int32.TryParse(eventData.Text, out value))
				{
					m_iSelectedStoryDuration = value;
				}
				break;
			}
			case "txtConquerFortRange":
			{
				Int32 value;
				if (Int32.TryParse(eventData.Text, out value))
				{
					m_iSelectedConquerFortRange = value;
				}
				break;
			}
			case "txtConquerFortTimeOffset":
			{
				Int32 value;
				if (Int32.TryParse(eventData.Text, out value))
				{
					m_iSelectedConquerFortMinutesOffset = value;
				}
				break;
			}
			case "txtTimeJumpHours":
			{
				Single value;
				// Time-jump hours are parsed as a float in the current culture, so fractional
				// hours such as 1.5 are accepted where that culture's separator is a point.
				if (Single.TryParse(eventData.Text, out value))
				{
					m_fSelectedTimeJumpHours = value;
				}
				break;
			}
			case "txtStoryResetId":
			{
				Int32 value;
				if (Int32.TryParse(eventData.Text, out value))
				{
					m_iSelectedReadResetId = value;
				}
				break;
			}
			case "txtSuperWeaponLevel":
			{
				Int32 value;
				if (Int32.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_SuperWeaponLevel = value;
				}
				break;
			}
			case "txtLightScaleX":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugLightScale.X = value;
				}
				break;
			}
			case "txtLightScaleY":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugLightScale.Y = value;
				}
				break;
			}
			case "txtLightScaleZ":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugLightScale.Z = value;
				}
				break;
			}
			case "txtLootContingent":
			{
				Int32 value;
				// NumberStyles.Integer allows surrounding whitespace and a leading sign, so " 7 "
				// gives 7 and "-2" gives -2.
				if (Int32.TryParse(eventData.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
				{
					m_iLootContingent = value;
				}
				else
				{
					// This field, unlike the others, is overwritten on a failed parse: empty or
					// non-numeric text such as "" or "abc" sets -1 instead of keeping the last
					// value.
					m_iLootContingent = -1;
				}
				break;
			}
			case "txtCameraMoveSourceX":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_CameraMovePositionSource.X = value;
				}
				break;
			}
			case "txtCameraMoveSourceY":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_CameraMovePositionSource.Y = value;
				}
				break;
			}
			case "txtCameraMoveSourceZ":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_CameraMovePositionSource.Z = value;
				}
				break;
			}
			case "txtCameraMoveTargetX":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_CameraMovePositionTarget.X = value;
				}
				break;
			}
			case "txtCameraMoveTargetY":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_CameraMovePositionTarget.Y = value;
				}
				break;
			}
			case "txtCameraMoveTargetZ":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_CameraMovePositionTarget.Z = value;
				}
				break;
			}
			case "txtCameraMoveDuration":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_CameraMoveDuration = value;
				}
				break;
			}
			case "txtCameraMoveDurationEaseIn":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_CameraMoveDurationEaseIn = value;
				}
				break;
			}
			case "txtCameraMoveDurationEaseOut":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_CameraMoveDurationEaseOut = value;
				}
				break;
			}
			case "txtCameraZoomFactorSource":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_CameraZoomFactorSource = value;
				}
				break;
			}
			case "txtCameraZoomFactorTarget":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_CameraZoomFactorTarget = value;
				}
				break;
			}
			case "txtCameraZoomDuration":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_CameraZoomDuration = value;
				}
				break;
			}
			case "txtCameraPauseDuration":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_CameraPauseDuration = value;
				}
				break;
			}
			case "txtCameraHeightMin":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugCameraHeight.X = value;
				}
				break;
			}
			case "txtCameraHeightMax":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugCameraHeight.Y = value;
				}
				break;
			}
			case "txtCameraAngleX":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					// The typed number goes through MathTools.DegreesToRadians before it is
					// stored, so the angle fields hold the converted value and not the text the
					// user sees.
					m_DebugCameraAngle.X = MathTools.DegreesToRadians(value);
				}
				break;
			}
			case "txtCameraAngleY":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugCameraAngle.Y = MathTools.DegreesToRadians(value);
				}
				break;
			}
			case "txtCameraAngleZ":
			{
				Single value;
				if (Single.TryParse(eventData.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					m_DebugCameraAngle.Z = MathTools.DegreesToRadians(value);
				}
				break;
			}
			}
		}

		/// <summary>
		/// Lists every FTUE phase as a button and disables the one that matches the own player's
		/// current FTUE progress.
		/// </summary>
		private void OnFTUEPhasesCB()
		{
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
			{
				VirtualListBoxProxy virtualListBoxProxy = factory.Create<VirtualListBoxProxy>(Name + "@vlbFTUEButtons");
				// ItemCount is set from the phase collection's Count before the rows are filled,
				// so the row index reached by the loop lines up with the list size.
				virtualListBoxProxy.ItemCount = GameStaticData.MDMain.Instance.FTUE.Phases.Count;
				int row = 0;
				foreach (MDFTUEPhaseData current in GameStaticData.MDMain.Instance.FTUE.Phases)
				{
					LabelProxy label = virtualListBoxProxy.GetItem<LabelProxy>(row, "lblText");
					label.Text = current.Id.ToString();
					ButtonProxy button = virtualListBoxProxy.GetItem<ButtonProxy>(row, "button");
					button.Tag = current.Id.ToString();
					// Progress is a short and the phase id is cast to short for the comparison, so
					// only the button whose id equals the current progress is disabled.
					button.Enabled = (DataManager.OwnPlayer.FTUEProgress != (short)current.Id);
					row++;
				}
			});
		}

		/// <summary>
		/// Fills the item list with one button per static item. The label shows "DisplayName (Id)",
		/// for example "Sword (42)", and the button tag holds the bare id string.
		/// </summary>
		private void OnItemDataCB()
		{
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
			{
				VirtualListBoxProxy virtualListBoxProxy = factory.Create<VirtualListBoxProxy>(Name + "@vlbItemButtons");
				virtualListBoxProxy.ItemCount = GameStaticData.MDMain.Instance.Items.Count;
				int row = 0;
				foreach (MDItem current in GameStaticData.MDMain.Instance.Items)
				{
					LabelProxy label = virtualListBoxProxy.GetItem<LabelProxy>(row, "lblText");
					// The label shows the display name plus the id so that entries with the same
					// name can still be told apart.
					label.Text = current.DisplayName + " (" + current.Id + ")";
					ButtonProxy button = virtualListBoxProxy.GetItem<ButtonProxy>(row, "button");
					button.Tag = current.Id.ToString();
					row++;
				}
			});
		}

		/// <summary>
		/// Builds one row per boss-table entry, with the boss's sequence number and its loot item's
		/// name in the label.
		/// </summary>
		private void OnBossDataCB()
		{
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
			{
				VirtualListBoxProxy virtualListBoxProxy = factory.Create<VirtualListBoxProxy>(Name + "@vlbBossButtons");
				virtualListBoxProxy.ItemCount = GameStaticData.MDMain.Instance.BossData.Count;
				int row = 0;
				foreach (MDBossTableData current in GameStaticData.MDMain.Instance.BossData)
				{
					LabelProxy label = virtualListBoxProxy.GetItem<LabelProxy>(row, "lblText");
					// Every boss row looks up its loot item by reference id. The label reads
					// lootItem.DisplayName, so the lookup has to return an item for each boss.
					MDItem lootItem = GameStaticData.MDMain.Instance.Items.GetById(current.LootItem.ReferenceId);
					label.Text = "Boss " + current.SequenceNumber + " (" + lootItem.DisplayName + ")";
					ButtonProxy button = virtualListBoxProxy.GetItem<ButtonProxy>(row, "button");
					// The tag is the sequence number and not a table id, so a click handler that
					// reads it gets the same number the label shows after "Boss ".
					button.Tag = current.SequenceNumber.ToString();
					row++;
				}
			});
		}

		/// <summary>
		/// Fills the shared lstChoices list box with one labelled button per upgrade type and then
		/// switches the choice switch to index 1.
		/// </summary>
		private void OnUpgradesCB()
		{
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
			{
				List<ListBoxChild> list = new List<ListBoxChild>();
				ListBoxProxy listBox = _factory.Create<ListBoxProxy>(Name + ".lstChoices@");
				// The list is handed to the proxy before it is filled, then filled by the loop
				// below inside the same update delegate.
				listBox.Children = list;
				// Enum.GetValues yields the declared values in ascending numeric order, so the
				// buttons follow the enum's value order.
				using (IEnumerator<GameStaticData.EUpgradeType> enumerator = ((IEnumerable<GameStaticData.EUpgradeType>)Enum.GetValues(typeof(GameStaticData.EUpgradeType))).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						GameStaticData.EUpgradeType upgradeType = enumerator.Current;
						// The None member is skipped, so it never appears as a choice.
						if (upgradeType != GameStaticData.EUpgradeType.None)
						{
							list.Add(new ListBoxChild("ButtonLabel", upgradeType.ToString()));
							ButtonProxy buttonProxy = _factory.Create<ButtonProxy>(Name + ".lstChoices@" + upgradeType.ToString());
							// Each button tag is prefixed with "type:" followed by the enum name,
							// for example "type:UnitLevel", which lets a shared click path tell
							// upgrade-type buttons from the "achievement:" buttons that use the
							// same lstChoices container.
							buttonProxy.Tag = "type:" + upgradeType;
							LabelProxy labelProxy = _factory.Create<LabelProxy>(string.Concat(new string[]
							{
								Name,
								".lstChoices.",
								upgradeType.ToString(),
								"@lblText"
							}));
							labelProxy.Text = upgradeType.ToString();
						}
					}
				}
				SwitchProxy switchProxy = _factory.Create<SwitchProxy>(Name + ".swtChoice@");
				// Index 1 is the switch page this method and OnAchievementsCB select, whereas
				// OnEnemiesCB selects index 0.
				switchProxy.CurrentIndex = 1;
			});
		}

		/// <summary>
		/// Stores the upgrade type named by the clicked entry, shows its name in lblType, and then
		/// clears the selected upgrade.
		/// </summary>
		private void OnUpgradeClickCB(String _sUpgradeType)
		{
			// Enum.Parse throws ArgumentException for a string that is no member name of
			// EUpgradeType, so callers must pass the exact enum name.
			this.m_eSelectedUpgradeType = (GameStaticData.EUpgradeType)Enum.Parse(typeof(GameStaticData.EUpgradeType), _sUpgradeType);
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
			{
				ButtonProxy buttonProxy = factory.Create<ButtonProxy>(Name + "@btn" + _sUpgradeType);
				LabelProxy labelProxy = factory.Create<LabelProxy>(Name + "@lblType");
				labelProxy.Text = _sUpgradeType;
			});
			// Runs after the new type is stored, passing the same "none" value that
			// OnUpgradeSelectionCB handles by resetting the selection to 0 and the placeholder
			// label.
			this.SetUpgrade("none");
		}

		/// <summary>
		/// Turns the chosen entry into an int in m_iSelectedUpgrade and a localized label, using
		/// m_eSelectedUpgradeType to decide which enum the string belongs to.
		/// </summary>
		private void OnUpgradeSelectionCB(String _sUpgrade)
		{
			// "none" resets the selection to 0 and shows the placeholder text instead of an entry
			// name.
			if (!(_sUpgrade != "none"))
			{
				this.m_iSelectedUpgrade = 0;
				_sUpgrade = "Choose Upgrade...";
			}
			else
			{
				GameStaticData.EUpgradeType eSelectedUpgradeType = this.m_eSelectedUpgradeType;
				// Only TacticalWeapon and UnitLevel are handled; for any other stored type the
				// method returns early, leaving both m_iSelectedUpgrade and the lblSelection label
				// unchanged.
				if (eSelectedUpgradeType != GameStaticData.EUpgradeType.TacticalWeapon)
				{
					if (eSelectedUpgradeType == GameStaticData.EUpgradeType.UnitLevel)
					{
						GameStaticData.EUnitType eUnitType = (GameStaticData.EUnitType)Enum.Parse(typeof(GameStaticData.EUnitType), _sUpgrade);
						// The numeric enum value is stored, so selecting the EUnitType member with
						// value 3 sets m_iSelectedUpgrade to 3. The unit's localized display name
						// then replaces the raw enum name for the label.
						this.m_iSelectedUpgrade = (Int32)eUnitType;
						GameStaticData.MDUnit mdUnit = GameStaticData.MDMain.Instance.Units.GetByKey(eUnitType);
						_sUpgrade = Localization.DynamicTranslate(mdUnit.Visuals.DisplayName);
					}
					else
					{
						return;
					}
				}
				else
				{
					// The string must be an ETacticalWeapon member name or Enum.Parse throws. Its
					// numeric value is stored and the label takes the weapon's translated loca
					// tag.
					GameStaticData.ETacticalWeapon eTacticalWeapon = (GameStaticData.ETacticalWeapon)Enum.Parse(typeof(GameStaticData.ETacticalWeapon), _sUpgrade);
					this.m_iSelectedUpgrade = (Int32)eTacticalWeapon;
					GameStaticData.MDTacticalWeapon mdTacticalWeapon = GameStaticData.MDMain.Instance.TacticalWeapons.GetByKey(eTacticalWeapon);
					_sUpgrade = Localization.DynamicTranslate(mdTacticalWeapon.Visuals.DisplayNameLocaTag);
				}
			}
			// The delegate captures _sUpgrade after it has been replaced, so the label shows the
			// placeholder or the translated name and not the raw enum string.
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
			{
				LabelProxy labelProxy = factory.Create<LabelProxy>(Name + "@lblSelection");
				labelProxy.Text = _sUpgrade;
			});
		}

		/// <summary>
		/// Records the chosen achievement by enum name and shows that name in lblAchievement; an
		/// unknown name makes Enum.Parse throw before any UI update is queued.
		/// </summary>
		private void OnAchievementListCB(String _sAchievement)
		{
			this.m_eSelectedAchievement = (GameStaticData.EAchievement)Enum.Parse(typeof(GameStaticData.EAchievement), _sAchievement);
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
			{
				ButtonProxy buttonProxy = factory.Create<ButtonProxy>(Name + "@btn" + _sAchievement);
				LabelProxy labelProxy = factory.Create<LabelProxy>(Name + "@lblAchievement");
				labelProxy.Text = _sAchievement;
			});
		}

		/// <summary>
		/// Fills vlbUpgradeButtons with either every tactical weapon or every unit, depending on
		/// the stored upgrade type; any other type leaves the list as it was.
		/// </summary>
		private void OnSelectUpgradeCB()
		{
			GameStaticData.EUpgradeType eSelectedUpgradeType = this.m_eSelectedUpgradeType;
			if (eSelectedUpgradeType != GameStaticData.EUpgradeType.UnitLevel)
			{
				if (eSelectedUpgradeType == GameStaticData.EUpgradeType.TacticalWeapon)
				{
					// The query is deferred, so the ordering runs when it is enumerated. Count()
					// and the foreach below each enumerate it, both inside the update delegate.
					// Sorting uses the untranslated loca tag, so the shown order can differ from
					// alphabetical order of the translated labels.
					IEnumerable<MDTacticalWeapon> mdTws = from p in GameStaticData.MDMain.Instance.TacticalWeapons.Values
					orderby p.Visuals.DisplayNameLocaTag
					select p;
					NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
					{
						VirtualListBoxProxy virtualListBoxProxy = factory.Create<VirtualListBoxProxy>(Name + "@vlbUpgradeButtons");
						virtualListBoxProxy.ItemCount = mdTws.Count<MDTacticalWeapon>();
						int row = 0;
						foreach (MDTacticalWeapon current in mdTws)
						{
							LabelProxy label = virtualListBoxProxy.GetItem<LabelProxy>(row, "lblText");
							label.Text = Localization.DynamicTranslate(current.Visuals.DisplayNameLocaTag);
							ButtonProxy button = virtualListBoxProxy.GetItem<ButtonProxy>(row, "button");
							// The "tw:" and "u:" prefixes mark which kind of entry a button holds,
							// since both lists share the same virtual list box.
							button.Tag = "tw:" + current.IdString;
							row++;
						}
					});
				}
			}
			else
			{
				IEnumerable<MDUnit> mdUnits = from p in GameStaticData.MDMain.Instance.Units.Values
				orderby p.Visuals.DisplayName
				select p;
				NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
				{
					VirtualListBoxProxy virtualListBoxProxy = factory.Create<VirtualListBoxProxy>(Name + "@vlbUpgradeButtons");
					virtualListBoxProxy.ItemCount = mdUnits.Count<MDUnit>();
					int row = 0;
					foreach (MDUnit current in mdUnits)
					{
						LabelProxy label = virtualListBoxProxy.GetItem<LabelProxy>(row, "lblText");
						// Units are sorted by the raw DisplayName key and shown through
						// DynamicTranslate, the same sort-by-key and show-translated pattern as
						// the weapon list.
						label.Text = Localization.DynamicTranslate(current.Visuals.DisplayName);
						ButtonProxy button = virtualListBoxProxy.GetItem<ButtonProxy>(row, "button");
						button.Tag = "u:" + current.IdString;
						row++;
					}
				});
			}
		}

		/// <summary>
		/// Builds the same lstChoices layout as OnUpgradesCB, but from EAchievement, skipping None
		/// and tagging each button "achievement:" followed by the name.
		/// </summary>
		private void OnAchievementsCB()
		{
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
			{
				List<ListBoxChild> list = new List<ListBoxChild>();
				ListBoxProxy listBox = _factory.Create<ListBoxProxy>(Name + ".lstChoices@");
				listBox.Children = list;
				using (IEnumerator<GameStaticData.EAchievement> enumerator = ((IEnumerable<GameStaticData.EAchievement>)Enum.GetValues(typeof(GameStaticData.EAchievement))).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						GameStaticData.EAchievement achievement = enumerator.Current;
						if (achievement != GameStaticData.EAchievement.None)
						{
							list.Add(new ListBoxChild("ButtonLabel", achievement.ToString()));
							ButtonProxy buttonProxy = _factory.Create<ButtonProxy>(Name + ".lstChoices@" + achievement.ToString());
							// The "achievement:" prefix separates these buttons from the "type:"
							// upgrade buttons that are created under the same list-box path.
							buttonProxy.Tag = "achievement:" + achievement;
							LabelProxy labelProxy = _factory.Create<LabelProxy>(string.Concat(new string[]
							{
								Name,
								".lstChoices.",
								achievement.ToString(),
								"@lblText"
							}));
							labelProxy.Text = achievement.ToString();
						}
					}
				}
				SwitchProxy switchProxy = _factory.Create<SwitchProxy>(Name + ".swtChoice@");
				switchProxy.CurrentIndex = 1;
			});
		}

		/// <summary>
		/// Only switches the choice switch to index 0; it fills no list.
		/// </summary>
		private void OnEnemiesCB()
		{
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
			{
				SwitchProxy switchProxy = _factory.Create<SwitchProxy>(Name + ".swtChoice@");
				switchProxy.CurrentIndex = 0;
			});
		}

		/// <summary>
		/// Starts an asynchronous server command on the game-state channel and, when it completes,
		/// passes the channel's reply string to _callback.
		/// </summary>
		private void SendServerCommand(string _command, Action<string> _callback = null)
		{
			DataManager.GameStateChannel.BeginServerCommand(_command, new AsyncCallback(delegate(IAsyncResult arg3)
			{
				// EndServerCommand is called only when a callback was given; with no callback the
				// result of the command is never collected here.
				if (_callback != null)
				{
					_callback(DataManager.GameStateChannel.EndServerCommand(arg3));
				}
			}), null);
		}

	}
}
