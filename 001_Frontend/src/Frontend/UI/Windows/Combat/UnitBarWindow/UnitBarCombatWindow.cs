using System;
using System.Collections.Generic;
using System.Linq;
using SyraLin.Math;
using Magma.NUI.Events;
using SimulationShared.Combat;

namespace Frontend.UI.Windows.Combat.UnitBarWindow
{
	/// <summary>
	/// Class for the Unit Bar Combat View Window. 
	/// </summary>
	public class UnitBarCombatWindow : global::Frontend.UI.Windows.Combat.UnitBarWindow.UnitBarWindow
	{		
		#region Private Members

		/// <summary>
		/// The on screen position of the TW Resource.
		/// </summary>
		Vector2 m_TacticalWeaponResourceScreenPosition;

		/// <summary>
		/// The candidate drag out button. If the drag leads outside of the window, the bar button will 
		/// be selected via this class member variable. 
		/// </summary>
		UnitBarButtonBaseClass m_CandidateDragOutButton = null;

		/// <summary>
		/// A flag, that indicates for the drag event handling whether the dragevent
		/// has been inside or outside of the window. 
		/// Needed in order to avoid redundant calls.
		/// </summary>
		bool m_bLastDragInsideWindow = false;

		/// <summary>
		/// Is the unit bar in drag mode?
		/// </summary>
		bool m_bIsInDragMode = false;
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new instance of the <see cref="UnitBarCombatWindow" /> class.
		/// </summary>
		/// <param name="_combatUI">The UI associated with the window.</param>
		public UnitBarCombatWindow(CombatUI _combatUI)
			: base (_combatUI, "GUI/Combat/UnitBarWindow.raw.nui", global::Frontend.UI.Windows.EWindowLayer.GameOverlay, "_Combat", 
		       	global::Frontend.View.EViewType.Combat)
        {
			AllowReorderFramesShown = false;
        }
		#endregion
		
		#region Public Methods
		/// <summary>
		/// Show this window.
		/// </summary>
		public override void Open()
		{
			// Compact mode is set before the base window opens.
			SetCompactMode(true);
			base.Open();
		}

		/// <summary>
		/// Close this window.
		/// </summary>
		public override void Close()
		{
			m_CandidateDragOutButton = null;
			m_bLastDragInsideWindow = false;
			// Set through the property so the preferred target indicator is cleared as well.
			IsInDragMode = false;
			base.Close();
		}

		/// <summary>
		/// Called when when the playout resource has changed.
		/// </summary>
		/// <param name='_iAmount'>The resource amount.</param>
		public void OnPlayoutArmyPointsResourceChanged(long _iAmount)
		{
			if (SelectedButton != null
				&& SelectedButton.Type == EUnitBarButtonItemType.Unit)
			{
				CombatUI combatUI = (CombatUI)UI;
				Frontend.View.CombatView combatView = combatUI.View;
				// -1 means no play-out item is being placed yet. The interaction is re-triggered
				// only then, and only if the selected button is now affordable.
				if (combatView.SelectedPlayOutItemId == -1)
				{
					if (CanExecuteButtonCombatInteraction(SelectedButton))
					{
						combatView.OnCombatAttackerInteraction(SelectedButton.Type, SelectedButton.LayoutItemId, false);
					}
				}
			}

			// The window is redrawn on every resource change, whether or not a button is selected.
			Dirty = true;
		}

		/// <summary>
		/// Called when when the TW resource has changed.
		/// </summary>
		/// <param name='_iAmount'>The TW resource amount.</param>
		public void OnTacticalWeaponResourceChanged(long _iAmount)
		{
			if (SelectedButton != null
				&& SelectedButton.Type == EUnitBarButtonItemType.TacticalWeapon)
			{
				CombatUI combatUI = (CombatUI)UI;
				Frontend.View.CombatView combatView = combatUI.View;
				if (combatView.SelectedPlayOutItemId == -1)
				{
					if (CanExecuteButtonCombatInteraction(SelectedButton))
					{
						combatView.OnCombatAttackerInteraction(SelectedButton.Type, SelectedButton.LayoutItemId, false);
					}
				}
			}

			Dirty = true;
		}

		public void OnTargetedConsumableItemSelected()
		{
			// Button Selection via code, does not affect layout!
			SetNoSelection();
		
			// Show First Bar Only
			BarControl secondBar = GetBarById(1);
			if ((secondBar != null) && (secondBar.Visibility == BarControl.EBarVisibility.PartiallyVisible))
			{
				SetBarVisible(1, false);
			}
		}
		
		/// <summary>
		/// Gets the level for a button to display. This overridden method will read the active army's
		/// levels to be used within the unit bar.
		/// </summary>
		/// <returns>The display level for the button.</returns>
		/// <param name="_buttonData">Button data.</param>
		public override int GetDisplayLevelForButton(ButtonInitializeData _buttonData)
		{
			// Stays 0 when there is no simulation or the button is neither a unit nor a tactical
			// weapon.
			int iLevel = 0;
			
			CombatUI combatUI = (CombatUI)UI;
			CombatSimulation sim = combatUI.View.CombatController.Simulation;
            if (sim != null)
            {
				switch (_buttonData.eType)
				{
					case EUnitBarButtonItemType.Unit:
						// First throws if no attacker slot or weapon matches the button's id, so
						// the button data must come from the current simulation's setup.
						iLevel = sim.AttackerSlots.First(q => q.Value.MDUnitId == _buttonData.iMDId).Value.Level;
						break;
					case EUnitBarButtonItemType.TacticalWeapon:
						iLevel = sim.Setup.TacticalWeapons.First(q => q.WeaponId == _buttonData.iMDId).WeaponLevel;
						break;
					default:
						break;
				}
			}

			return iLevel;
		}

			
		/// <summary>
		/// Called when a bar control visibility changed.
		/// </summary>
		protected override void OnBarVisibilityChanged(int _iBarId)
		{
			// In the combat window, only the second bar bar has a visibility.
			if (_iBarId == 1)
			{
				// If the second bar gets hidden, there might have been
				// a unit choice with bar toggling. In this case the unit
				// got deselected
				BarControl secondBar = GetBarById(_iBarId);
				if ((secondBar != null) && (secondBar.Visibility == BarControl.EBarVisibility.Hidden))
				{
					// Hiding the second bar while one of its buttons is selected cancels that
					// selection and the placement.
					if ((SelectedButton != null) && (SelectedButton.BarId == 1))
					{
						CancelCurrentPlayOut();
					}
				}
			}

			base.OnBarVisibilityChanged(_iBarId);
		}
		#endregion


		#region Protected Methods
		/// <summary>
		/// Called when event listening should be enabled/disabled. At this level we register/unregister events for the
		/// base and handle our own specific events.
		/// </summary>
		/// <param name="_bListen">Whether or not to turn on events.</param>
		protected override void ListenForEvents(bool _bListen)
		{
            if (_bListen)
            {
				EventHandlers[EventType.ControlDisabledClicked] = OnControlDisabledClicked;
				EventHandlers[EventType.BeginDrag] = OnBeginDrag;
				EventHandlers[EventType.Dragged] = OnDragged;
				EventHandlers[EventType.EndDrag] = OnEndDrag;

				EventHandlers[EventType.MouseButtonUp] = OnInputDeviceUp;
				EventHandlers[EventType.TouchEnd] = OnInputDeviceUp;
				EventHandlers[EventType.TouchMove] = OnInputDeviceMove;
				EventHandlers[EventType.MouseMove] = OnInputDeviceMove;
				// The controller is a singleton, so the subscription is removed when listening
				// stops. Otherwise it would keep calling back into this window.
				Frontend.Achievements.AchievementController.Instance.CurrentAchievementChanged += OnCurrentAchievementChanged;
            }
            else
            {
				// Handlers are cleared so that no drag or input events reach a closed window.
				EventHandlers[EventType.ControlDisabledClicked] = null;
				EventHandlers[EventType.BeginDrag] = null;
				EventHandlers[EventType.Dragged] = null;
				EventHandlers[EventType.EndDrag] = null;

				EventHandlers[EventType.MouseButtonUp] = null;
				EventHandlers[EventType.TouchEnd] = null;
				EventHandlers[EventType.TouchMove] = null;
				EventHandlers[EventType.MouseMove] = null;
				Frontend.Achievements.AchievementController.Instance.CurrentAchievementChanged -= OnCurrentAchievementChanged;
            }


			base.ListenForEvents(_bListen);
		}

		/// <summary>
		/// Show an indicator on the battlefield for potential prefered targets of a unit.
		/// </summary>
		protected override void ShowPreferedTargets()
		{
			CombatUI combatUI = (CombatUI)UI;
			if (SelectedButtonItemType == EUnitBarButtonItemType.Unit)
			{
				GameStaticData.MDUnit md = GameStaticData.MDMain.Instance.Units.GetByKey((GameStaticData.EUnitType)(short)SelectedButton.MDId);
				combatUI.ShowPreferedTarget(md.TargetUnitCategory, IsInDragMode);
			}
			else
			{
				combatUI.ShowPreferedTarget(GameStaticData.EUnitCategory.None, IsInDragMode);
			}
		}

		/// <summary>
		/// Called when a control (e.g. a button) got clicked.
		/// </summary>
		/// <param name='_eventProperties'>The Event Properties.</param>
		protected override void OnControlClicked(EventProperties _eventProperties)
		{
			UnitBarButtonBaseClass clickedbutton = GetButtonFromEvent(_eventProperties);
			// Clicking a first-bar button collapses the second bar before the base handling runs.
			if ((clickedbutton != null) && (0 == clickedbutton.BarId))
			{
				SetBarVisible(1, false);
			}

			//call the base class
			base.OnControlClicked(_eventProperties);
		}

		/// <summary>
		/// Called by the Nui Receiver when a size changed event occurred.
		/// </summary>
		/// <param name="_eventProperties"> The Event Properties.</param>
		protected override void OnSizeChanged(EventProperties _eventProperties)
		{
			bool bEventWasHandled = false;
			
			if (_eventProperties.SourceName == "wndTacticalWeaponResource")
			{
				WindowSizeEventData eventData = (WindowSizeEventData)_eventProperties.Data;
				BoundingRect windowRect = Matrix3x2.TransformRect(eventData.NodeToScreenMatrix, eventData.BoundingRectLocal);
				m_TacticalWeaponResourceScreenPosition = windowRect.Center;
				bEventWasHandled = true;
			}
			
			// The base class sees only size events that were not handled here.
			if (bEventWasHandled == false)
			{
				base.OnSizeChanged(_eventProperties);
			}

		}

		protected override void OnSelectedButtonChanged ()
		{
			base.OnSelectedButtonChanged ();
			
			// second bar selection triggers opening
			if (SelectedButton != null)
			{
				if (SelectedButton.BarId == 1)
				{
					BarControl secondBar = GetBarById(SelectedButton.BarId);
					if (secondBar != null)
					{
						secondBar.HideAllButtonsExcept(SelectedButton.ButtonPosition);
						// The bar is notified directly after its other buttons are hidden, so the
						// visibility rules above run again.
						this.OnBarVisibilityChanged(SelectedButton.BarId);
					}
				}
				// Any selection stops a consumable item placement, so the two placements never run
				// at the same time.
				Application.Instance.CombatView.StopConsumableItemPlacement();
			}
			
		}

		protected override void InitializeLayout()
		{
			SetupButtons();
		}

		/// <summary>
		/// Fills the unit bar with the attacker's units and tactical weapons of the current combat.
		/// </summary>
		protected virtual void SetupButtons()
		{
			GameState.IPlayer ownPlayer = Frontend.Data.DataManager.OwnPlayer;
			if (ownPlayer == null)
			{
				return;
			}

			ClearLayout();

			Queue<ButtonInitializeData> firstBarButtons = new Queue<ButtonInitializeData>();
			Queue<ButtonInitializeData> secondBarButtons = new Queue<ButtonInitializeData>();

			CombatUI combatUI = (CombatUI)UI;
			CombatSimulation sim = combatUI.View.CombatController.Simulation;
			if (sim != null)
			{
				// Units go to the first bar
				foreach (KeyValuePair<int, CombatUnitSlot> pair in sim.AttackerSlots)
				{
					CombatUnitSlot slot = pair.Value;
					firstBarButtons.Enqueue(new ButtonInitializeData() { iMDId = slot.MDUnitId, eType = EUnitBarButtonItemType.Unit });
				}

				// Tactical weapons go to the second bar, ordered by their unlock level
				Dictionary<int, int> weaponUnlockLevels = new Dictionary<int, int>();
				foreach (CombatTacticalWeaponSlot weaponSlot in sim.Setup.TacticalWeapons)
				{
					GameStaticData.MDTacticalWeapon md = GameStaticData.MDMain.Instance.TacticalWeapons.GetByKey((GameStaticData.ETacticalWeapon)weaponSlot.WeaponId);
					int iUnlockLevel = md.GetUnlockLevel();
					weaponUnlockLevels[(int)md.Id] = iUnlockLevel;
				}

				// The dictionary is keyed by weapon id, so a weapon listed twice in the setup
				// yields a single button. OrderBy is stable, so weapons with equal unlock levels
				// keep their setup order.
				foreach (KeyValuePair<int, int> pair in weaponUnlockLevels.OrderBy(q => q.Value))
				{
					secondBarButtons.Enqueue(new ButtonInitializeData() { iMDId = pair.Key, eType = EUnitBarButtonItemType.TacticalWeapon });
				}

				SetupBarLayout(firstBarButtons, secondBarButtons);
			}

			// The toggle for the second bar is shown only when the bar holds more than 10 buttons
			// in total. It is evaluated even when there is no simulation and nothing was laid out.
			SetShowSecondBarButtonVisible(TotalNumButtons > 10);
			// Guide highlights are reapplied because the buttons were just recreated.
			OnCurrentAchievementChanged();
		}


		#endregion

		#region Private Methods
		protected override bool CanExecuteButtonCombatInteraction(UnitBarButtonBaseClass _button)
		{
			bool bCan = false;

			CombatUI combatUI = (CombatUI)UI;
			CombatSimulation sim = combatUI.View.CombatController.Simulation;
            if (sim != null)
            {
				switch (_button.Type)
				{
					case EUnitBarButtonItemType.Unit:
						UnitButton unitButton = (UnitButton)_button;
						CombatUnitSlot unit;
						// A unit whose layout id has no attacker slot can never be played out. The
						// cheat flag skips only the cost check.
						if (sim.AttackerSlots.TryGetValue(unitButton.LayoutItemId, out unit))
						{
							bCan = sim.Setup.CheatFlags.HasFlag(SimulationShared.ECheatFlag.UnitPlayoutNoCosts)
								? true
								: (unitButton.PlayoutCost <= sim.CommandPoints);
						}
						break;
					case EUnitBarButtonItemType.TacticalWeapon:
						bCan = sim.Setup.CheatFlags.HasFlag(SimulationShared.ECheatFlag.TacticalWeaponsNoCosts)
							? true
							: (sim.GetTacticalWeaponPlayoutCost(_button.LayoutItemId) <= sim.TacticalWeaponResourceAmount);
						break;
				}
			}
			
			return bCan;
		}


        protected override void UpdateLayout()
        {
            // Do the default behaviour
            base.UpdateLayout();

            // Run the update through the NUI manager to make sure button bars get the latest values
            CombatUI combatUI = (CombatUI)UI;
            CombatSimulation combatSimulation = combatUI.View.CombatController.Simulation;
			if (combatSimulation != null)
			{
				// The amount is read once outside the delegate, so the affordability checks inside
				// it compare against this value rather than a later one.
				long iTacticalWeaponResourceAmount = combatSimulation.TacticalWeaponResourceAmount;
				
				Magma.NUI.NuiManager.Instance.SendUpdate(delegate(Magma.NUI.Proxy.ProxyFactory factory)
				{
					// Update Buttons
					foreach (KeyValuePair<int, BarControl> pair in m_LookupBars)
					{
						var buttons = pair.Value.Buttons;
						foreach (UnitBarButtonBaseClass button in buttons.Where(q => q.Type == EUnitBarButtonItemType.Unit || q.Type == EUnitBarButtonItemType.TacticalWeapon))
						{
							bool canPlayOut = false;
							
							// Fix Points Update
							switch (button.Type)
							{
								case EUnitBarButtonItemType.Unit:
									canPlayOut = (button.PlayoutCost <= combatSimulation.CommandPoints) ||
										combatSimulation.Setup.CheatFlags.HasFlag(SimulationShared.ECheatFlag.UnitPlayoutNoCosts);
									break;
								// The tactical weapon cost is recomputed and written back to the
								// button on every layout update, so it can change during combat. A
								// unit button keeps the PlayoutCost it already has.
								case EUnitBarButtonItemType.TacticalWeapon:
									int iPlayOutCost = combatSimulation.GetTacticalWeaponPlayoutCost(button.LayoutItemId);
									button.PlayoutCost = iPlayOutCost;

									canPlayOut = (iTacticalWeaponResourceAmount >= iPlayOutCost) ||
										combatSimulation.Setup.CheatFlags.HasFlag(SimulationShared.ECheatFlag.TacticalWeaponsNoCosts);
									break;
							}

							// Only the selected button gets its toggled state refreshed, using the
							// same cost and cheat rules as CanExecuteButtonCombatInteraction.
							if (SelectedButton == button)
							{
								button.ShowToggledEnabledState = CanExecuteButtonCombatInteraction(button);
							}

                            // While a drag is in progress every unit and weapon button is
                            // disabled, even an affordable one. CanPlayOut still records the real
                            // affordability.
                            button.Enabled = IsInDragMode ? false : canPlayOut;
                            button.CanPlayOut = canPlayOut;
                            // When out of Game World, buttons should lose their opacity
                            button.Semitransparent = IsInDragMode && !DragWasInsideWindow;

                            button.UpdateLayout(factory);
						}
					}

					// The displayed total rounds the resource total up and adds the view's fake TW
					// amount. For example, 7.2 plus 3 shows as 11. The current amount is truncated
					// to int, not rounded.
					UpdateTacticalDisplay((int)combatSimulation.TacticalWeaponResourceAmount,
						(int)(Math.Ceiling(combatSimulation.TacticalWeaponResourceTotal) + Application.Instance.CombatView.GetFakeResourceAmount(GameStaticData.EResourceType.TWResource)), true);
				});
			}

			
			// Update Command Point Display
			m_CommandPoints.Update(false, false);
			
			UpdatePointsEffects();
		}

		/// <summary>
		/// Called when a control (e.g. a button) got attempted to be clicked even though it is disabled.
		/// </summary>
		/// <param name='_eventProperties'>The Event Properties.</param>
		private void OnControlDisabledClicked(EventProperties _eventProperties)
		{
			if (IsInDragMode)
			{
				return;
			}

			//See if maybe we are just selecting/unselecting a unit button.
			UnitBarButtonBaseClass clickedButton = GetButtonFromEvent(_eventProperties);
			if (clickedButton != null)
			{
				// Stopped before the selection changes, so the view never holds a placement for
				// the previous button.
				PropagateCancelPlayOut();
				SelectedButton = clickedButton;
				// A disabled button can still be selected, but any running placement is stopped
				// first.
				if (clickedButton.BarId == 0)
				{
					SetBarVisible(1, false);
				}
			}
		}

		/// <summary>
		/// Called when a drag operation has started.
		/// </summary>
		/// <param name='_eventProperties'>The Event Properties.</param>
		private void OnBeginDrag(EventProperties _eventProperties)
		{
			if (_eventProperties.SourceType == Magma.NUI.NodeType.Button)
			{
				UnitBarButtonBaseClass clickedButton = GetButtonFromEvent(_eventProperties);
				if (clickedButton != null)
				{
					m_CandidateDragOutButton = clickedButton;
					if (clickedButton.BarId == 0)
					{
						SetBarVisible(1, false);
					}
				}
			}
		}

		/// <summary>
		/// Called when a drag operation is in progress.
		/// </summary>
		/// <param name='_eventProperties'>The Event Properties.</param>
		private void OnDragged(EventProperties _eventProperties)
		{
            CombatUI combatUI = (CombatUI)UI;
            Frontend.View.CombatView combatView = combatUI.View;

			bool bInsideWindow = true;
			if (!IsEventTargetInWindow(_eventProperties))
			{
				//We dragged out of window in which case a candidate button is required check if we activate it.
				if (m_CandidateDragOutButton != null)
				{
					bool bCandidateHandled = false;
					//Handle the case, where the selected candidate is out of playtime
					if (CanExecuteButtonCombatInteraction(m_CandidateDragOutButton))
					{
						// Drag mode is switched on before the view starts the placement, so the
						// button bar is already disabled when the placement begins.
						IsInDragMode = true;
						combatView.OnCombatAttackerInteraction(m_CandidateDragOutButton.Type, m_CandidateDragOutButton.LayoutItemId, true);
						bCandidateHandled = true;
					}
					else
					{
						// An unaffordable candidate still becomes selected, but without drag mode,
						// and any running placement is stopped.
						IsInDragMode = false;
						bCandidateHandled = true;
						PropagateCancelPlayOut();
					}
					if (bCandidateHandled)
					{
						SelectedButton = m_CandidateDragOutButton;
						// The candidate is cleared once handled, so later drag events outside the
						// window do not start a second placement.
						m_CandidateDragOutButton = null;
					}
				}			
				bInsideWindow = false;
			}

			//Check if the drag status changed and if the window should be redrawn for displaying those changes
			if (bInsideWindow != m_bLastDragInsideWindow)
			{
				m_bLastDragInsideWindow = bInsideWindow;
				Dirty = true;
			}

			MouseEventData eventData = (MouseEventData)_eventProperties.Data;
			Vector2 vMousePos = new Vector2(eventData.X, eventData.Y);
			combatView.OnUnitBarDragged(vMousePos);
		}

		/// <summary>
		/// Called when a drag operation has ended.
		/// </summary>
		/// <param name='_eventProperties'>The Event Properties.</param>
		private void OnEndDrag(EventProperties _eventProperties)
		{
			if (SelectedButton != null)
			{
                if (IsEventTargetInWindow(_eventProperties))
                {
                    // Drag ended within the Unit Bar, and we just started dragging the button
                    // so basically we should deselect it
                    if (m_CandidateDragOutButton != SelectedButton)
                    {
                        CancelCurrentPlayOut();
                    }
                }
                else if (SelectedButton != null)
                {
					CombatUI combatUI = (CombatUI)UI;
					Frontend.View.CombatView combatView = combatUI.View;
                    MouseEventData eventData = (MouseEventData)_eventProperties.Data;
                    combatView.OnUnitBarEndDrag(new Vector2(eventData.X, eventData.Y));
                }
			}
			
			// Always cleared, so a drag that never left the window leaves no candidate behind for
			// the next one.
			m_CandidateDragOutButton = null;
		}

		/// <summary>
		/// Called when an Input device Input (Touch/Mouse) ended.
		/// </summary>
		/// <param name="_eventProperties">The Event Properties.</param>
		private void OnInputDeviceUp(EventProperties _eventProperties)
		{
			CombatUI combatUI = (CombatUI)UI;
			Frontend.View.CombatView combatView = combatUI.View;
			// In free placement mode, releasing the pointer over the bar cancels the placement.
			if (combatView.GetCurrentPlayOutPlacementMode() == Frontend.View.Combat.ViewModes.PlayOutModeBaseClass.EPlacementMode.FreeMode)
			{
				if (IsEventTargetInWindow(_eventProperties))
				{
					CancelCurrentPlayOut();
				}
			}
		}

		/// <summary>
		/// Called when an Input device Input (Touch/Mouse) is moved.
		/// </summary>
		/// <param name="_eventProperties">The Event Properties.</param>
		private void OnInputDeviceMove(EventProperties _eventProperties)
        {
            CombatUI combatUI = (CombatUI)UI;
            Frontend.View.CombatView combatView = combatUI.View;
			// Pointer moves are forwarded only for free mode started by a long tap in the game
			// world.
			if (combatView.GetCurrentPlayOutPlacementMode() != Frontend.View.Combat.ViewModes.PlayOutModeBaseClass.EPlacementMode.FreeMode)
			{
				return;
			}
			if (combatView.GetCurrentFreeModeInitiator() != Frontend.View.Combat.ViewModes.PlayOutModeBaseClass.EFreeModeInitiator.GameWorldLongTap)
			{
				return;
			}
			
			// Set through the property so the window is redrawn only when the flag actually
			// changes.
			DragWasInsideWindow = true;
			
			MouseEventData eventData = (MouseEventData)_eventProperties.Data;
			Vector2 vMousePos = new Vector2(eventData.X, eventData.Y);
			combatView.OnUnitBarMove(vMousePos);
		}

        void OnCurrentAchievementChanged()
        {
			// With this cheat set the method returns before touching any button, so animations
			// that are already running stay on.
			if (Frontend.Achievements.AchievementController.Instance.CheatHideGuideHighlights)
			{
				return;
			}


			Frontend.Achievements.AchievementController achievementController = Frontend.Achievements.AchievementController.Instance;
			
			List<GameStaticData.MDGuidedAchievementHighlightUIElement> uiHighlights = achievementController.GetCurrentUIHighlights();
			
			// Elements of type FullQualifiedNUIElement or None are left out, since they map to no
			// unit bar button here.
			List<GameStaticData.MDGuidedAchievementHighlightUIElement> uiHighlightsThatShouldHaveAnimation = uiHighlights.Where(h => h.UIElement != GameStaticData.MDGuidedAchievementHighlightUIElement.EUIElement.FullQualifiedNUIElement && h.UIElement != GameStaticData.MDGuidedAchievementHighlightUIElement.EUIElement.None).ToList();
			
			List<int> unitIds = new List<int>();
			List<int> twIds = new List<int>();
			if (uiHighlightsThatShouldHaveAnimation != null && uiHighlightsThatShouldHaveAnimation.Count > 0)
			{
				foreach (var highlight in uiHighlightsThatShouldHaveAnimation)
				{
					if (highlight.HighlightCondition == GameStaticData.MDGuidedAchievementHighlight.EHighlightCondition.CampVariation)
					{
						// A camp-variation highlight applies only when its variation matches the
						// current camp.
						GameStaticData.ENPCCampUnitVariation iCurrentCampIndex = ((CombatUI)UI).View.FTUENPCCampUnitVariation;
						if (highlight.NPCCampUnitVariation != iCurrentCampIndex)
						{
							continue;
						}
					}
					switch (highlight.UIElement)
					{
						case GameStaticData.MDGuidedAchievementHighlightUIElement.EUIElement.CombatUnitBarAssaultSquad:
							unitIds.Add(1);
							break;
				
						case GameStaticData.MDGuidedAchievementHighlightUIElement.EUIElement.CombatUnitBarGrenadier:
							unitIds.Add(11);
							break;
						
						case GameStaticData.MDGuidedAchievementHighlightUIElement.EUIElement.CombatUnitBarJeep:
							unitIds.Add(2);
							break;
							
						case GameStaticData.MDGuidedAchievementHighlightUIElement.EUIElement.CombatUnitBarTWGuidedMissile:
							twIds.Add(11);
							break;
					}
				}
			}

			bool bAnimation;
			foreach (var pair in m_LookupBars)
			{
				foreach (var butt in pair.Value.Buttons)
				{
					// Each button is reset every time, so buttons that are no longer highlighted
					// stop animating.
					bAnimation = false;
					switch (butt.Type)
					{
						case EUnitBarButtonItemType.Unit:
							if (unitIds.Contains(butt.MDId))
							{
								bAnimation = true;
							}
							break;
						
						case EUnitBarButtonItemType.TacticalWeapon:
							if (twIds.Contains(butt.MDId))
							{
								bAnimation = true;
							}
							break;
					}
					butt.IsGuideAnimationRunning = bAnimation;
				}
			}
		}

		public void DisableGuideAnimations()
		{
			foreach (var pair in m_LookupBars)
			{
				foreach (var butt in pair.Value.Buttons)
				{
					butt.IsGuideAnimationRunning = false;
				}
			}
		}

		public void CheckGuideAnimations()
		{
			OnCurrentAchievementChanged();
		}

		/// <summary>
		/// Cancels the current play out - play out will not be executed.
		/// </summary>
		private void CancelCurrentPlayOut()
		{
			// Set on the field directly. The redraw comes from the IsInDragMode setter when drag
			// mode was on.
			m_bLastDragInsideWindow = false;
			SelectedButton = null;
			IsInDragMode = false;
			PropagateCancelPlayOut();
		}

		/// <summary>
		/// Propagates to the view that a play out needs to be canceled
		/// </summary>
		private void PropagateCancelPlayOut()
		{
			CombatUI combatUI = (CombatUI)UI;
			Frontend.View.CombatView combatView = combatUI.View;
			// The view is told to stop only when a play-out item is selected.
			if (combatView.SelectedPlayOutItemId != -1)
			{
				combatView.StopAnyCombatPlacement();
			}
		}
		#endregion

		#region public properties
		/// <summary>
		/// Getter/Setter for the drag inside window flag - and updates the view
		/// accordingly.
		/// </summary>
		public bool DragWasInsideWindow
		{
			get
			{
				return m_bLastDragInsideWindow;
			}
			set
			{
				if (m_bLastDragInsideWindow != value)
				{
					m_bLastDragInsideWindow = value;
					Dirty = true;
				}
			}
		}
		
		/// <summary>
		/// Getter/Setter for the Bool whether or not the unit bar is in DragMode
		/// </summary>
		public bool IsInDragMode
		{
			get
			{
				
				return m_bIsInDragMode;
			}
			set
			{
				// Only real changes update the target indicator and request a redraw.
				if (value != m_bIsInDragMode)
				{
					// ..from true to false
					if (!value)
					{
						CombatUI combatUI = (CombatUI)UI;
						// Leaving drag mode always hides the preferred target indicator.
						combatUI.ShowPreferedTarget(GameStaticData.EUnitCategory.None, true);
					}
					
					// ..from false to true and we have a unit selected
					else if (SelectedButtonItemType == EUnitBarButtonItemType.Unit)
					{
						// The id goes through short before the enum cast.
						GameStaticData.MDUnit md = GameStaticData.MDMain.Instance.Units.GetByKey((GameStaticData.EUnitType)(short)SelectedButton.MDId);
						
						CombatUI combatUI = (CombatUI)UI;
						combatUI.ShowPreferedTarget(md.TargetUnitCategory, true);
					}
						

					// The field changes after the indicator update, so the indicator reflects the
					// selection at the moment of the switch.
					m_bIsInDragMode = value;
					Dirty = true;
				}
			}
		}
		#endregion

		/// <summary>
		/// Holder of UnitBarCombatWindow's cached delegates for VersionManager; nothing is kept in source form.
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

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
