/*
 * Runs a variant of the unit bar in the base view. Its unit and tactical-weapon buttons are all
 * pushed disabled and are used only for tooltips, level labels and reordering by long press and
 * drag. Each UI tick copies upgrade levels onto the buttons and rebuilds the layout when the
 * unlocked count differs from the shared static bar setup. A press creates a ReorderButtonState in
 * the pending step, and the per-frame update makes it active after a short hold. Drag events then
 * move a cloned button and pick a target, and release swaps the two in both the static setup and
 * the bars. A changed order is written to the player config when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magma.NUI.Proxy;
using Magma.NUI.Events;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.UI.Windows;
using GameState;
using SyraLin.Math;
using SyraLin.Localization;
using GameStaticData;
using Frontend.UI.Util;
using Frontend.View.Base.VisEntities;
using Frontend.UI.Windows.Main;
using Frontend.Data.Story;
using SimulationShared;
using NuiManager = Magma.NUI.NuiManager;

namespace Frontend.UI.Windows.Combat.UnitBarWindow
{
	public class UnitBarScoutWindow : UnitBarWindow
	{
		public UnitBarScoutWindow(BaseUI _baseUI)
			: base(_baseUI, "GUI/Combat/UnitBarWindow.raw.nui", EWindowLayer.MainUIOverlays, "_Scout", Frontend.View.EViewType.Base)
		{
		}

		public override void Open()
		{
			// Compact mode is turned off before base.Open runs, so opening always starts from the
			// non-compact state.
			SetCompactMode(false);
			base.Open();
		}

		public override void Close()
		{
			// A completed swap sets m_bUnsavedButtonOrder. Saving here writes the new order to the
			// player config before any pending drag state is dropped and the base window closes.
			if (m_bUnsavedButtonOrder)
			{
				SaveBarSetup();
			}
			CancelButtonReorder();
			base.Close();
		}

		public override void OnUIUpdateTick()
		{
			// Without a local player there are no upgrade levels or unlock lists to read, so the
			// whole tick is skipped, including base.OnUIUpdateTick.
			IPlayer localPlayer = DataManager.OwnPlayer;
			if (localPlayer == null)
			{
				return;
			}

			int displayLevel;
			foreach (KeyValuePair<int, BarControl> barPair in m_LookupBars)
			{
				foreach (UnitBarButtonBaseClass button in barPair.Value.Buttons)
				{
					// -1 marks buttons of other types, such as reorder frames, so they are left
					// untouched. GetDisplayLevelForButton itself returns 0 rather than -1 for
					// those types.
					displayLevel = -1;
					switch (button.Type)
					{
						case EUnitBarButtonItemType.Unit:
						case EUnitBarButtonItemType.TacticalWeapon:
							displayLevel = GetDisplayLevelForButton(button.InitializeData);
							break;
					}
					// Only a changed level sends a label update, so an unchanged bar sends nothing
					// to NuiManager on each tick.
					if (displayLevel != -1 && button.Level != displayLevel)
					{
						button.Level = displayLevel;
						NuiManager.Instance.SendUpdate(factory =>
						{
							button.UpdateLevelLabel(factory);
						});
					}
				}
			}

			// Compares the unlocked count with the unit and weapon entries in the static setup,
			// read for keys 0 to Count-1. Example: 5 units and 2 weapons give 7. If the setup
			// holds 6 such entries, the layout is rebuilt from it. If it holds 8, the setup is
			// replaced by an empty dictionary first.
			int numUnits = localPlayer.GetAllUnlockedOffenseUnits().Count() + localPlayer.GetAllUnlockedTacticalWeapons().Count();
			int buttonsShown = 0;
			for (int i = 0; i < s_BarButtonSetup.Count; i++)
			{
				buttonsShown += s_BarButtonSetup[i].Where(q => q.eType == EUnitBarButtonItemType.Unit || q.eType == EUnitBarButtonItemType.TacticalWeapon).Count();
			}
			if (buttonsShown != numUnits)
			{
				if (buttonsShown > numUnits)
				{
					s_BarButtonSetup = new Dictionary<int, List<ButtonInitializeData>>();
				}
				InitializeLayout();
				Dirty = true;
				// InitializeLayout calls ClearLayout, so a reorder in progress is cancelled rather
				// than left holding its earlier source and target buttons.
				if (m_ReorderButtonState != null)
				{
					CancelButtonReorder();
				}
			}

			base.OnUIUpdateTick();
		}

		public override void OnNextFrame(float _fDeltaTime)
		{
			// Drives the reorder state machine each frame. The hold that turns a press into a drag
			// is measured only here.
			if (m_ReorderButtonState != null)
			{
				UpdateReorderState();
			}
			base.OnNextFrame(_fDeltaTime);
		}

		/// <summary>
		/// Reads the player's upgrade level keyed by upgrade type and the button's MD id. It
		/// returns 0 when there is no player or the button is of another type.
		/// </summary>
		public override int GetDisplayLevelForButton(ButtonInitializeData _buttonData)
		{
			int displayLevel = 0;
			IPlayer localPlayer = DataManager.OwnPlayer;
			if (localPlayer != null)
			{
				switch (_buttonData.eType)
				{
					case EUnitBarButtonItemType.Unit:
						displayLevel = localPlayer.GetUpgradeLevel(new LevelUpgradeId(EUpgradeType.UnitLevel, _buttonData.iMDId));
						break;
					case EUnitBarButtonItemType.TacticalWeapon:
						displayLevel = localPlayer.GetUpgradeLevel(new LevelUpgradeId(EUpgradeType.TacticalWeapon, _buttonData.iMDId));
						break;
					default:
						break;
				}
			}
			return displayLevel;
		}

		/// <summary>
		/// Subscribing and unsubscribing mirror each other, so detaching leaves no story or
		/// selection handler behind. All buttons are disabled (see UpdateLayout), so clicks and
		/// presses arrive as the Disabled events. Mouse-up and touch-end both end a drag.
		/// </summary>
		protected override void ListenForEvents(bool _bListen)
		{
			BaseUI baseUI = (BaseUI)UI;
			Frontend.View.BaseView view = baseUI.View;
			if (_bListen)
			{
				Application.Instance.StoryEventManager.StoryEventChanged += OnStoryEventChanged;
				view.SelectedEntityChanged += OnBaseViewSelectedEntityChanged;
				EventHandlers[EventType.ControlDisabledClicked] = new NuiEventHandler(OnControlDisabledClicked);
				EventHandlers[EventType.ButtonDisabledPressed] = new NuiEventHandler(OnButtonDisabledPressed);
				EventHandlers[EventType.ButtonDisabledReleased] = new NuiEventHandler(OnButtonDisabledReleased);
				EventHandlers[EventType.Dragged] = new NuiEventHandler(OnDragged);
				EventHandlers[EventType.EndDrag] = new NuiEventHandler(OnEndDrag);
				EventHandlers[EventType.MouseButtonUp] = new NuiEventHandler(OnInputDeviceUp);
				EventHandlers[EventType.TouchEnd] = new NuiEventHandler(OnInputDeviceUp);
			}
			else
			{
				Application.Instance.StoryEventManager.StoryEventChanged -= OnStoryEventChanged;
				view.SelectedEntityChanged -= OnBaseViewSelectedEntityChanged;
				EventHandlers[EventType.ControlDisabledClicked] = null;
				EventHandlers[EventType.ButtonDisabledPressed] = null;
				EventHandlers[EventType.ButtonDisabledReleased] = null;
				EventHandlers[EventType.Dragged] = null;
				EventHandlers[EventType.EndDrag] = null;
				EventHandlers[EventType.MouseButtonUp] = null;
				EventHandlers[EventType.TouchEnd] = null;
			}
			base.ListenForEvents(_bListen);
		}

		protected override void ShowPreferedTargets()
		{
			BaseUI baseUI = (BaseUI)UI;
			// Selecting a button clears the view's entity selection and shows the unit's target
			// category. Tactical weapons, and having no selection, show None.
			if (SelectedButton != null)
			{
				baseUI.View.SelectedEntity = null;
				if (SelectedButton.Type == EUnitBarButtonItemType.Unit)
				{
					MDUnit md = MDMain.Instance.Units.GetByKey((EUnitType)SelectedButton.MDId);
					baseUI.CurrentShownPreferedTarget = md.TargetUnitCategory;
				}
				else
				{
					baseUI.CurrentShownPreferedTarget = EUnitCategory.None;
				}
			}
			else
			{
				baseUI.CurrentShownPreferedTarget = EUnitCategory.None;
			}
		}

		protected override void OnSizeChanged(EventProperties _eventProperties)
		{
			bool bEventHandled = false;
			// The window's own size event stores its screen rectangle in m_Rect, which serves as
			// the origin for tooltip offsets.
			if (_eventProperties.SourceName == Name)
			{
				WindowSizeEventData data = (WindowSizeEventData)_eventProperties.Data;
				m_Rect = Matrix3x2.TransformRect(data.NodeToScreenMatrix, data.BoundingRectLocal);
				bEventHandled = true;
			}

			if (!bEventHandled)
			{
				// Otherwise a button's size event updates that button's screen rect, which the
				// drag hit-test and the pending-press check rely on. Events matching neither go to
				// the base class.
				UnitBarButtonBaseClass button = GetButtonFromEvent(_eventProperties);
				if (button != null)
				{
					WindowSizeEventData buttonData = (WindowSizeEventData)_eventProperties.Data;
					button.Rect = Matrix3x2.TransformRect(buttonData.NodeToScreenMatrix, buttonData.BoundingRectLocal);
					bEventHandled = true;
				}
			}

			if (!bEventHandled)
			{
				base.OnSizeChanged(_eventProperties);
			}
		}

		/// <summary>
		/// Buttons in this window never run combat interactions; they only show tooltips and take
		/// part in reordering.
		/// </summary>
		protected override bool CanExecuteButtonCombatInteraction(UnitBarButtonBaseClass _button)
		{
			return false;
		}

		protected override void InitializeLayout()
		{
			// Returning before ClearLayout leaves the existing buttons in place when there is no
			// local player.
			IPlayer localPlayer = DataManager.OwnPlayer;
			if (localPlayer == null)
			{
				return;
			}

			ClearLayout();

			// Units and tactical weapons are queued separately, each sorted by UIOrder, and handed
			// to SetupBarLayout as two queues.
			Queue<ButtonInitializeData> unitBtnDatas = new Queue<ButtonInitializeData>();
			Queue<ButtonInitializeData> tacticalWeaponDatas = new Queue<ButtonInitializeData>();
			int iMDId;
			var availableUnits = localPlayer.GetAllUnlockedOffenseUnits();
			foreach (MDUnit unit in availableUnits.OrderBy(q => q.Visuals.UIOrder))
			{
				iMDId = (int)unit.Id;
				unitBtnDatas.Enqueue(new ButtonInitializeData() { iMDId = iMDId, eType = EUnitBarButtonItemType.Unit });
			}
			var availableTacticalWeapons = localPlayer.GetAllUnlockedTacticalWeapons();
			foreach (MDTacticalWeapon tacticalWeapon in availableTacticalWeapons.OrderBy(q => q.Visuals.UIOrder))
			{
				iMDId = (int)tacticalWeapon.Id;
				tacticalWeaponDatas.Enqueue(new ButtonInitializeData() { iMDId = iMDId, eType = EUnitBarButtonItemType.TacticalWeapon });
			}

			SetupBarLayout(unitBtnDatas, tacticalWeaponDatas);

			// A TotalNumButtons above 10 shows the control that reveals the second bar. Example:
			// 11 shows it, while 10 hides it.
			bool overflow = TotalNumButtons > 10;
			SetShowSecondBarButtonVisible(overflow);
		}

		protected override void UpdateLayout()
		{
			base.UpdateLayout();
			// Every button is pushed disabled but with its icon drawn as enabled, so it looks
			// active while its input comes through the disabled-event handlers registered in
			// ListenForEvents.
			NuiManager.Instance.SendUpdate(factory => 
			{ 
				foreach (KeyValuePair<int, BarControl> barPair in m_LookupBars) 
				{ 
					foreach (UnitBarButtonBaseClass button in barPair.Value.Buttons) 
					{
						button.Enabled = false;
						button.IconShownEnabled = true; 
						button.UpdateLayout(factory); 
					} 
				} 
			});

			UpdatePointsEffects();
		}

		private void OnControlDisabledClicked(EventProperties _eventProperties)
		{
			// When Version.UseOldVersion is set, the alternate handler runs instead. It does the
			// same work and also clears InventoryWindowIsOpen.
			if (Version.UseOldVersion) {  OnControlDisabledClicked_20140309(_eventProperties); return; }
			// A press that has not yet become a long tap still counts as a click. Once a reorder
			// is active or further along, clicks are ignored.
			if (m_ReorderButtonState != null && m_ReorderButtonState.Step != EReorderButtonStep.PendingLongtap)
			{
				// currently re-ordering
				return;
			}

			UnitBarButtonBaseClass button = GetButtonFromEvent(_eventProperties);
			if (button != null)
			{
				// Clicking the selected button again deselects it and opens no tooltip.
				if (SelectedButton == button)
				{
					SelectedButton = null;
				}
				else
				{
					SelectedButton = button;

					StoryManager storyManager = Application.Instance.StoryEventManager;
					// The tooltip opens only when a story manager exists and the button's bar is
					// found.
					if (storyManager != null)
					{
						BarControl bar = GetBarById(button.BarId);
						if (bar != null)
						{
							// The tooltip is placed relative to the window centre, using the
							// button's centre horizontally and its top edge vertically. Example:
							// button centre x 340, top y 900 and window centre (400, 950) give
							// (-60, -50).
							float fX = (button.Rect).Center.X - m_Rect.Center.X;
							float fY = button.Rect.TopLeft.Y - m_Rect.Center.Y;
							switch (button.Type)
							{
								case EUnitBarButtonItemType.Unit:
									{
										MDUnit md = MDMain.Instance.Units.GetByKey((EUnitType)button.MDId);
										// Units listed in m_aCurrentlyBuffedUnits get a
										// story-modifier tooltip, with the remaining story-event
										// steps formatted as time. Other units get a plain
										// description tooltip.
										if (m_aCurrentlyBuffedUnits.Contains( md.Id ))
										{
											string sRemainingTime = Frontend.UI.Util.Time.FormatSeconds(storyManager.RemainingStoryEventSteps, false, false);
											BasicToolTipStoryModifierData data = new BasicToolTipStoryModifierData
											{
											    Description = Localization.DynamicTranslate(md.Visuals.DescriptionShort),
											    ModifiedDescription = Localization.TranslateFormat("StoryEvents_BuffedUnit", sRemainingTime),
											    IsTargetModified = true
											};
										    Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.StoryModifier, fX, fY, Localization.DynamicTranslate(md.Visuals.DisplayName), data, EBasicToolTipPosition.Top);
										}
										else
										{
											Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.Description, fX, fY, Localization.DynamicTranslate(md.Visuals.DisplayName), Localization.DynamicTranslate(md.Visuals.DescriptionShort), EBasicToolTipPosition.Top);
										}
									}
									break;
								case EUnitBarButtonItemType.TacticalWeapon:
									{
										MDTacticalWeapon md = MDMain.Instance.TacticalWeapons.GetByKey((ETacticalWeapon)button.MDId);
										Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.Description, fX, fY, Localization.DynamicTranslate(md.Visuals.DisplayNameLocaTag), Localization.DynamicTranslate(md.Visuals.DescriptionShort), EBasicToolTipPosition.Top);
									}
									break; 
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Follows the same path as OnControlDisabledClicked using early returns, after first
		/// setting InventoryWindowIsOpen to false.
		/// </summary>
		private void OnControlDisabledClicked_20140309(EventProperties _eventProperties)
		{
			Application.Instance.MainUI.InventoryWindowIsOpen = false;
			if (m_ReorderButtonState != null && m_ReorderButtonState.Step != EReorderButtonStep.PendingLongtap)
			{
				// currently re-ordering
				return;
			}

			UnitBarButtonBaseClass button = GetButtonFromEvent(_eventProperties);
			if (button == null)
			{
				return;
			}
			if (SelectedButton == button)
			{
				SelectedButton = null;
				return;
			}
			SelectedButton = button;

			StoryManager storyManager = Application.Instance.StoryEventManager;
			if (storyManager == null || GetBarById(button.BarId) == null)
			{
				return;
			}

			float fX = button.Rect.Center.X - m_Rect.Center.X;
			float fY = button.Rect.TopLeft.Y - m_Rect.Center.Y;
			if (button.Type == EUnitBarButtonItemType.Unit)
			{
				MDUnit md = MDMain.Instance.Units.GetByKey((EUnitType)button.MDId);
				string sDisplayName = Localization.DynamicTranslate(md.Visuals.DisplayName);
				if (m_aCurrentlyBuffedUnits.Contains(md.Id))
				{
					string sRemainingTime = Frontend.UI.Util.Time.FormatSeconds(storyManager.RemainingStoryEventSteps, false, false);
					BasicToolTipStoryModifierData data = new BasicToolTipStoryModifierData
					{
						Description = Localization.DynamicTranslate(md.Visuals.DescriptionShort),
						ModifiedDescription = Localization.TranslateFormat("StoryEvents_BuffedUnit", sRemainingTime),
						IsTargetModified = true
					};
					Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.StoryModifier, fX, fY, sDisplayName, data, EBasicToolTipPosition.Top);
				}
				else
				{
					Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.Description, fX, fY, sDisplayName, Localization.DynamicTranslate(md.Visuals.DescriptionShort), EBasicToolTipPosition.Top);
				}
			}
			else if (button.Type == EUnitBarButtonItemType.TacticalWeapon)
			{
				MDTacticalWeapon md = MDMain.Instance.TacticalWeapons.GetByKey((ETacticalWeapon)button.MDId);
				Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.Description, fX, fY, Localization.DynamicTranslate(md.Visuals.DisplayNameLocaTag), Localization.DynamicTranslate(md.Visuals.DescriptionShort), EBasicToolTipPosition.Top);
			}
		}

		private void OnButtonDisabledPressed(EventProperties _eventProperties)
		{
			UnitBarButtonBaseClass button = GetButtonFromEvent(_eventProperties);
			// Only eligible reorder sources start a gesture. The state records the press point and
			// the scene time, so UpdateReorderState can measure the hold.
			if (button != null && button.IsEligibleReorderSource)
			{
				MouseEventData eventData = (MouseEventData)_eventProperties.Data;
				BaseUI baseUI = (BaseUI)UI;
				m_ReorderButtonState = new ReorderButtonState(button, eventData.X, eventData.Y, baseUI.View.Scene.Timer.Time);
			}
		}

		/// <summary>
		/// End of drag, mouse-up, touch-end and disabled release all end the gesture the same way.
		/// </summary>
		private void OnEndDrag(EventProperties _eventProperties)
		{
			FinalizeButtonReorder();
		}

		private void OnInputDeviceUp(EventProperties _eventProperties)
		{
			FinalizeButtonReorder();
		}

		private void OnButtonDisabledReleased(EventProperties _eventProperties)
		{
			FinalizeButtonReorder();
		}

		private void OnDragged(EventProperties _eventProperties)
		{
			if (m_ReorderButtonState != null)
			{
				// While active, the drag clone follows the pointer, offset from the source
				// button's centre. Example: source centre (200, 500), press at (210, 505) and
				// pointer now at (260, 480) give delta (50, -25) and place the clone at (250,
				// 475).
				if (m_ReorderButtonState.Step == EReorderButtonStep.Active)
				{
					MouseEventData mouseData = (MouseEventData)_eventProperties.Data;
					m_ReorderButtonState.LastMouseX = mouseData.X;
					m_ReorderButtonState.LastMouseY = mouseData.Y;
					int deltaX = mouseData.X - m_ReorderButtonState.InitialMouseX;
					int deltaY = mouseData.Y - m_ReorderButtonState.InitialMouseY;
					float newTranslationX = m_ReorderButtonState.SourceObject.Rect.Center.X + deltaX;
					float newTranslationY = m_ReorderButtonState.SourceObject.Rect.Center.Y + deltaY;
					m_ReorderButtonState.DragObject.Translate(newTranslationX, newTranslationY);

					// The hit-test reads LastMouse, which is why it is updated above before this
					// call.
					UpdateReorderDragOverButton();
				}
				else if (m_ReorderButtonState.Step == EReorderButtonStep.PendingLongtap)
				{
					// During the hold, moves inside the source button rebase the press point.
					// Leaving the button cancels the gesture, so the press never turns into a
					// drag.
					MouseEventData mouseData = (MouseEventData)_eventProperties.Data;
					Vector2 touchPosition = new Vector2(mouseData.X, mouseData.Y);
					if (m_ReorderButtonState.SourceObject.Rect.Contains(touchPosition))
					{
						m_ReorderButtonState.InitialMouseX = mouseData.X;
						m_ReorderButtonState.InitialMouseY = mouseData.Y;
					}
					else
					{
						CancelButtonReorder();
					}
				}
			}
		}

		private void OnBaseViewSelectedEntityChanged(VisEntity _oldSelection, VisEntity _newSelection)
		{
			// A new world selection clears the bar selection and each unit button's
			// prefered-target mark, then highlights the selection's prefered targets. Deselecting
			// sets the highlight to null.
			EUnitType[] arFinalTargets = null;
			if (_newSelection != null)
			{
				SelectedButton = null;

				foreach (KeyValuePair<int, BarControl> barPair in m_LookupBars)
				{
					foreach (UnitButton unitButton in barPair.Value.Buttons.Where(q => q.Type == EUnitBarButtonItemType.Unit))
					{
						unitButton.ResetPreferedTarget();
					}
				}

				arFinalTargets = _newSelection.GetPreferedTargets();
			}

			HighlightedUnitTypes = arFinalTargets;
		}

		/// <summary>
		/// Hovering the source hides the preview. Hovering another button shows a clone of it as
		/// the preview and closes that slot. The previously hovered slot is reopened unless it is
		/// the source, which stays closed for the whole drag.
		/// </summary>
		private void OnCandidateReorderTargetChanged(UnitBarButtonBaseClass _targetOld, UnitBarButtonBaseClass _targetNew)
		{
			if (_targetNew != null)
			{
				if (_targetNew == m_ReorderButtonState.SourceObject)
				{
					ReorderPreviewButtonVisible = false;
				}
				else
				{
					m_ReorderButtonState.PreviewObject = UnitBarButtonBaseClass.CloneData(_targetNew, ReorderPreviewButtonLayoutPath, this, true);
					ReorderPreviewButtonVisible = true;
					_targetNew.IsOpened = false;
				}
			}
			else
			{
				ReorderPreviewButtonVisible = false;
			}
			if (_targetOld != null && _targetOld != m_ReorderButtonState.SourceObject)
			{
				_targetOld.IsOpened = true;
			}
		}

		private void UpdateReorderDragOverButton()
		{
			bool bFoundMatch = false;
			foreach (KeyValuePair<int, BarControl> barPair in m_LookupBars)
			{
				foreach (UnitBarButtonBaseClass button in barPair.Value.Buttons)
				{
					// Only positions that IsButtonPlacementValid accepts for the source's type are
					// candidate targets.
					if (IsButtonPlacementValid(button.ButtonPosition, m_ReorderButtonState.SourceObject.Type))
					{
						if (button.Rect.Contains(m_ReorderButtonState.LastMouse))
						{
							bFoundMatch = true;
							if (m_ReorderButtonState.TargetObject != button)
							{
								OnCandidateReorderTargetChanged(m_ReorderButtonState.TargetObject, button);
								m_ReorderButtonState.TargetObject = button;
							}
							// This break leaves only the current bar's loop, so later bars are
							// still scanned.
							break;
						}
					}
				}
			}
			// A pointer over no valid slot clears the target, so a release then swaps nothing.
			if (!bFoundMatch)
			{
				if (m_ReorderButtonState.TargetObject != null)
				{
					OnCandidateReorderTargetChanged(m_ReorderButtonState.TargetObject, null);
				}
				m_ReorderButtonState.TargetObject = null;
			}
		}

		/// <summary>
		/// PendingLongtap becomes Active after the hold, and Execute performs the swap and becomes
		/// Done. The actions for entering a step run below only when the step actually changed.
		/// </summary>
		private void UpdateReorderState()
		{
			if (m_ReorderButtonState != null)
			{
				EReorderButtonStep step = m_ReorderButtonState.Step;
				switch (m_ReorderButtonState.Step)
				{
					case EReorderButtonStep.PendingLongtap:
						BaseUI baseUI = (BaseUI)UI;
						// The hold must exceed 0.3 on the scene timer, measured from the press.
						if ((baseUI.View.Scene.Timer.Time - m_ReorderButtonState.TimeInitiated) > 0.3f)
						{
							step = EReorderButtonStep.Active;
						}
						break;
					case EReorderButtonStep.Execute:
						if (m_ReorderButtonState.SourceObject != m_ReorderButtonState.TargetObject)
						{
							if (m_ReorderButtonState.TargetObject != null)
							{
								UnitBarButtonBaseClass btnSource = m_ReorderButtonState.SourceObject;
								UnitBarButtonBaseClass btnTarget = m_ReorderButtonState.TargetObject;

								int iSrcButtonPos = btnSource.ButtonPosition;
								int iDstButtonPos = btnTarget.ButtonPosition;
								int iDstBarId = btnTarget.BarId;
								int iSrcBarId = btnSource.BarId;
								// The static setup and the bar controls are both swapped, so a
								// later rebuild and the current display agree. Example: source at
								// bar 0 position 2 and target at bar 1 position 7 put the target's
								// data in setup[0][2] and the source's data in setup[1][7].
								UnitBarWindow.s_BarButtonSetup[iSrcBarId][iSrcButtonPos] = btnTarget.InitializeData;
								UnitBarWindow.s_BarButtonSetup[iDstBarId][iDstButtonPos] = btnSource.InitializeData;

								BarControl srcBar = GetBarById(iSrcBarId);
								BarControl dstBar = GetBarById(iDstBarId);
								srcBar.SetButtonAtPosition(iSrcButtonPos, btnTarget);
								dstBar.SetButtonAtPosition(iDstButtonPos, btnSource);

								// Both swapped unit buttons have their prefered-target state
								// reset.
								if (btnSource.Type == EUnitBarButtonItemType.Unit)
								{
									UnitButton unitbutton = btnSource as UnitButton;
									unitbutton.ResetPreferedTarget();
								}
								if (btnTarget.Type == EUnitBarButtonItemType.Unit)
								{
									UnitButton unitbutton = btnTarget as UnitButton;
									unitbutton.ResetPreferedTarget();
								}

								Dirty = true;
								m_bUnsavedButtonOrder = true;
							}
							else
							{
								// A drop on no slot, or on the source itself, only reopens the
								// source's slot and swaps nothing.
								m_ReorderButtonState.SourceObject.IsOpened = true;
							}
						}
						else
						{
							m_ReorderButtonState.SourceObject.IsOpened = true;
						}
						step = EReorderButtonStep.Done;
						break;
					default:
						break;
				}

				if (m_ReorderButtonState.Step != step)
				{
					m_ReorderButtonState.Step = step;
					switch (m_ReorderButtonState.Step)
					{
						case EReorderButtonStep.Active:
							StartButtonReorder();
							break;
						case EReorderButtonStep.Done:
							// On Done, unit and weapon buttons become visible and opaque again and
							// the reorder frames are hidden. The state is then discarded.
							foreach (KeyValuePair<int, BarControl> barPair in m_LookupBars)
							{
								foreach (UnitBarButtonBaseClass buttonBase in barPair.Value.Buttons)
								{
									switch (buttonBase.Type)
									{
										case EUnitBarButtonItemType.Unit:
										case EUnitBarButtonItemType.TacticalWeapon:
											buttonBase.Visible = true;
											buttonBase.Semitransparent = false;
											break;
										case EUnitBarButtonItemType.ReorderButtonFrame:
											buttonBase.Visible = false;
											break;
									}
								}
							}
							CancelButtonReorder();
							break;
						default:
							break;
					}
					Dirty = true;
				}
			}
		}

		/// <summary>
		/// Only an active drag is executed. Releasing during the hold drops the state, leaving the
		/// press to act as a click.
		/// </summary>
		private void FinalizeButtonReorder()
		{
			if (m_ReorderButtonState != null)
			{
				EReorderButtonStep step = m_ReorderButtonState.Step;
				if (step == EReorderButtonStep.Active)
				{
					ReorderDragButtonVisible = false;
					ReorderPreviewButtonVisible = false;
					Dirty = true;

					// Execute is processed at once rather than on the next frame.
					m_ReorderButtonState.Step = EReorderButtonStep.Execute;
					UpdateReorderState();
				}
				else
				{
					m_ReorderButtonState = null;
				}
			}
		}

		/// <summary>
		/// Clears the drag and preview visuals, the reorder frames and the state. It is used after
		/// Done, on close and on a rebuild.
		/// </summary>
		private void CancelButtonReorder()
		{
			ReorderDragButtonVisible = false;
			ReorderPreviewButtonVisible = false;
			m_ReorderButtonState = null;
			AllowReorderFramesShown = false;
		}

		/// <summary>
		/// Entering the active step clears the selection and any tooltip, shows bar 1 and fades
		/// unit and weapon buttons. It then shows the reorder frames in the source type's range:
		/// positions 0 to 5 for units, 6 to 9 for tactical weapons.
		/// </summary>
		private void StartButtonReorder()
		{
			SetNoSelection();
			Application.Instance.CloseAnyOpenToolTip();
			SetBarVisible(1, true);

			foreach (KeyValuePair<int, BarControl> barPair in m_LookupBars)
			{
				foreach (UnitBarButtonBaseClass buttonBase in barPair.Value.Buttons)
				{
					switch (buttonBase.Type)
					{
						case EUnitBarButtonItemType.Unit:
						case EUnitBarButtonItemType.TacticalWeapon:
                            buttonBase.Semitransparent = true;
							break;
						case EUnitBarButtonItemType.ReorderButtonFrame:
							int iMinButtonPos = -1;
							int iMaxButtonPos = -1;
							switch (m_ReorderButtonState.SourceObject.Type)
							{
								case EUnitBarButtonItemType.Unit:
									iMinButtonPos = 0;
									iMaxButtonPos = 5;
									break;
								case EUnitBarButtonItemType.TacticalWeapon:
									iMinButtonPos = 6;
									iMaxButtonPos = 9;
									break;
								default:
									break;
							}
							if (buttonBase.ButtonPosition >= iMinButtonPos && buttonBase.ButtonPosition <= iMaxButtonPos)
							{
								buttonBase.Visible = true;
								if (!buttonBase.IsOpened)
								{
									buttonBase.IsOpened = true;
								}
							}
							break;
					}
				}
			}

			// Creates the drag clone that OnDragged moves; it needs this window for the layout
			// path and highlights.
			m_ReorderButtonState.Initialize(this);
			ReorderDragButtonVisible = true;
			ReorderPreviewButtonVisible = false;
			AllowReorderFramesShown = true;
		}

		/// <summary>
		/// Serialises bars in key order from 0 as three bytes per button: the type, then the id's
		/// high byte, then its low byte, so only the id's low 16 bits are kept. Example: type value
		/// 1 with id 300 gives 01 01 2C. The bytes are stored as Base64 under AttackUnitLayout.
		/// </summary>
		private void SaveBarSetup()
		{
			IPlayer localPlayer = DataManager.OwnPlayer;
			if (localPlayer == null)
			{
				return;
			}

			List<byte> setup = new List<byte>();
			for (int iBar = 0; iBar < s_BarButtonSetup.Count; iBar++)
			{
				var barVariable = s_BarButtonSetup[iBar];
				foreach (ButtonInitializeData button in barVariable)
				{
					setup.Add((byte)button.eType);
					byte idMS8 = (byte)((button.iMDId >> 8) & 0xFF);
					byte idLS8 = (byte)((button.iMDId) & 0xFF);
					setup.Add(idMS8);
					setup.Add(idLS8);
				}
			}
			localPlayer.SetPlayerConfigValue(EClientConfigKey.AttackUnitLayout, Convert.ToBase64String(setup.ToArray()));
			m_bUnsavedButtonOrder = false;
		}

		/// <summary>
		/// Screen rect of the window from its own size event; tooltip offsets are measured from its
		/// centre.
		/// </summary>
		private SyraLin.Math.BoundingRect m_Rect;
		/// <summary>
		/// Null when no gesture is running. It is created by a press and cleared on cancel, on a
		/// release during the hold, or after Done.
		/// </summary>
		private ReorderButtonState m_ReorderButtonState;
		/// <summary>
		/// Set by a completed swap and cleared by SaveBarSetup; Close saves only when it is set.
		/// </summary>
		private bool m_bUnsavedButtonOrder;

		/// <summary>
		/// State of one reorder gesture: the source, press point, last pointer, start time and
		/// step, plus the drag and preview clones and the hovered target.
		/// </summary>
		private class ReorderButtonState
		{
			public ReorderButtonState(UnitBarButtonBaseClass _source, int _iMouseX, int _iMouseY, float _fTimeInitiated)
			{
				SourceObject = _source;
				InitialMouseX = _iMouseX;
				InitialMouseY = _iMouseY;
				// LastMouse starts at the press point, so a hit-test before any drag event uses
				// that point.
				m_LastMouse.X = InitialMouseX;
				m_LastMouse.Y = InitialMouseY;
				TimeInitiated = _fTimeInitiated;
				Step = EReorderButtonStep.PendingLongtap;
			}

			public void Initialize(UnitBarScoutWindow _parent)
			{
				// The source slot stays closed while its clone is dragged. It is reopened when the
				// drop swaps nothing.
				SourceObject.IsOpened = false;

				DragObject = UnitBarButtonBaseClass.CloneData(SourceObject, _parent.ReorderDragButtonLayoutPath, _parent, true);
				DragObject.Enabled = true;
				DragObject.OnLayoutCreated();
				// The clone is drawn 1.1 times larger and starts at the source's centre. For units
				// it also copies whether that unit type is highlighted.
				DragObject.Scale = 1.1f;
				DragObject.Translate(SourceObject.Rect.Center.X, SourceObject.Rect.Center.Y);
				if (DragObject.Type == EUnitBarButtonItemType.Unit)
				{
					DragObject.SetPreferedTarget(_parent.HighlightedUnitTypes != null && _parent.HighlightedUnitTypes.Contains((EUnitType)DragObject.MDId));
				}

				NuiManager.Instance.SendUpdate(factory =>
				{
					DragObject.UpdateLayout(factory);
				});
			}
			
			public int InitialMouseX { get; set; }
			public int InitialMouseY { get; set; }
			public Vector2 LastMouse { get { return m_LastMouse; } }
			/// <summary>
			/// These setters write into the m_LastMouse vector that LastMouse returns.
			/// </summary>
			public float LastMouseX { set { m_LastMouse.X = value; } }
			public float LastMouseY { set { m_LastMouse.Y = value; } }
			public EReorderButtonStep Step { get; set; }
			public float TimeInitiated { get; private set; }
			public UnitBarButtonBaseClass DragObject { get; private set; }

			public UnitBarButtonBaseClass PreviewObject
			{
				set
				{
					// Only the first preview of a gesture is animated and translated to the source
					// centre. Each new clone is laid out and pushed to NuiManager.
					if (m_btnPreviewObject != value)
					{
						if (m_btnPreviewObject == null)
						{
							value.AnimateReorder = true;
							value.Translate(SourceObject.Rect.Center.X, SourceObject.Rect.Center.Y);
						}
						m_btnPreviewObject = value;
						m_btnPreviewObject.OnLayoutCreated();
						NuiManager.Instance.SendUpdate(factory =>
						{
							m_btnPreviewObject.UpdateLayout(factory);
						});
					}
				}
			}

			public UnitBarButtonBaseClass SourceObject { get; private set; }
			public UnitBarButtonBaseClass TargetObject { get; set; }

			private UnitBarButtonBaseClass m_btnPreviewObject;
			private Vector2 m_LastMouse = new Vector2();
		}

		/// <summary>
		/// A gesture moves from PendingLongtap on press to Active after the hold, Execute on
		/// release and Done after the swap.
		/// </summary>
		private enum EReorderButtonStep
		{
			None,
			PendingLongtap,
			Active,
			Execute,
			Done
		}

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
