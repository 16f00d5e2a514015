/*
 * Drives a popup for sending the player's own defense units as support to a target base, fort or
 * outpost, and for scrapping units already deployed there. Opening from a map entity or from a
 * base id loads the target base, its player and the server's support info, which fill the capacity
 * numbers and the list of deployed units. Clicks build a selection of unlocked units. The
 * selection is checked against a flag set of validation errors and resource costs, then sent to
 * the server through the own base. Server results, state-change events and UI ticks all funnel
 * into UpdateWindow, which refreshes points, costs, validation and unit entries.
 */
using GameState;
using GameStateServer;
using GameStaticData;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.Achievements;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Helper;
using Frontend.UI.Util;
using Frontend.UI.Windows.Main;
using Frontend.View;
using Frontend.View.Region.VisEntities;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Network;
using SyraLin.Util;
using SimulationShared.Combat;

namespace Frontend.UI.Windows.Support
{
	/// <summary>
	/// Window state is shared by both Open overloads and reset by Clear. Close unregisters
	/// everything that Open registered. The class also reports itself to the achievement controller
	/// while open, and takes back-button presses through IBtnBackBehaviour.
	/// </summary>
	public class SupportMenuWindow : Window<UI>, Frontend.Achievements.StepConditions.IAchievementDataProviderUIWindowOpen, IBtnBackBehaviour
	{
		/// <summary>
		/// Each value is a distinct bit, so several problems can be OR-ed together; Ok (zero) means
		/// no bit is set, and only then can support be sent or units be added.
		/// </summary>
		[Flags]
		private enum ESendSupportValidation
		{
			Ok = 0,
			PlayerHasNoDef = 1,
			PlayerHasNoSupportPoints = 2,
			TargetLevelTooLow = 4,
			TargetHasNoDef = 8,
			TargetUnderAttack = 16,
			TargetInvalid = 32,
			NPCFortLevelTooLow = 64,
			/// <summary>
			/// Set only in the add-unit click path; the next UpdateSendSupportEnabledState resets
			/// the whole set to Ok, so it lasts for that click.
			/// </summary>
			NotEnoughSupportCapacity = 128,
		}

		/// <summary>
		/// Distinguishes fort from outpost for titles, tooltips and the fort minimum-level check;
		/// None for player bases.
		/// </summary>
		private SimulationShared.ECampType m_eCamptype = SimulationShared.ECampType.None;
		/// <summary>
		/// Not reset by Clear, so it keeps the last target id until the next Open or entity update
		/// writes a new one.
		/// </summary>
		private long m_iCurrentTargetBaseId;
		private IBase m_targetBaseState;
		private IPlayer m_targetPlayerState;
		private INPCBase m_targetNPCBaseState;
		/// <summary>
		/// Own main base; it sends and scraps support and is the origin for the distance cost.
		/// </summary>
		private IBase m_ownBase = null;
		private IPlayer m_ownPlayer = null;
		private VisEntity m_VisEntity = null;
		/// <summary>
		/// One entry per unlocked defense unit, shown in the lstDefenseUnits list the player picks
		/// from.
		/// </summary>
		private List<SupportUnitItemEntry> m_aSupportUnitItems = new List<SupportUnitItemEntry>();
		/// <summary>
		/// Units picked but not yet sent; each entry carries a UnitCount, so picking the same unit
		/// twice raises the count instead of adding an entry.
		/// </summary>
		private List<SupportUnitItemEntry> m_aSelectedSupportUnitItems = new List<SupportUnitItemEntry>();
		/// <summary>
		/// Rows of the lstSupportUnits list: server-reported deployed units first, followed by the
		/// same objects as the current selection.
		/// </summary>
		private List<SupportUnitItemEntry> m_aDeployedSupportUnitItems = new List<SupportUnitItemEntry>();
		/// <summary>
		/// Guards one-time creation of the loaded-group controllers in InitWindow; Clear does not
		/// reset it, so later opens reuse them.
		/// </summary>
		private bool m_bWindowInitialised = false;
		//Elements
		private LoadedGroupController m_lgWindowTitle;
		private LoadedGroupController m_lgSupportUnits;
		private LoadedGroupController m_lgSupportStrength;
		//Variables
		private string m_sNPCFactionName;
		/// <summary>
		/// Kept so the supporter list window can be opened with the same title.
		/// </summary>
		private string m_sWindowTitle = "";

		/// <summary>
		/// Recomputed from Ok by UpdateSendSupportEnabledState; read by the send checks, button
		/// state and error messages.
		/// </summary>
		private ESendSupportValidation m_eSendSupportValidation;
		/// <summary>
		/// Grind resource needed to fill the support-point storage; computed in
		/// UpdateSendSupportRefillButton and charged on a refill send.
		/// </summary>
		private double m_fCurrentSendSupportRefillGrindCost;
		/// <summary>
		/// Speedup resource cost of the current selection, derived from distance and selected
		/// points in UpdateSendSupportCosts.
		/// </summary>
		private double m_fCurrentSendSupportSpeedupCost;
		/// <summary>
		/// Target position captured at open time, used for the distance cost and compared on Close
		/// to see if the target moved.
		/// </summary>
		private IntVector2 m_TargetGridPosition;

		/// <summary>
		/// Points still free for the selection: the smaller of the player's support points and the
		/// target's free capacity, minus what is already selected. For example own 50, capacity 30,
		/// selected 10 gives min(50, 30) - 10 = 20.
		/// </summary>
		public double AvailableSupportPoints
		{
			// Both inputs change over time, so this is recomputed on every read rather than
			// cached.
			get { return Math.Min(Frontend.Data.DataManager.OwnPlayer.GetResourceCount(EResourceType.SupportPoints), m_iAvailableSupportPoints) - m_iCurrentSelectedSupportPoints; }
		}

		/// <summary>
		/// PlayerBase or NPCBase; cast to byte and passed with every server support request.
		/// </summary>
		private SimulationShared.Combat.CombatSetup.ETargetType CurrentBaseType { get; set; }
		/// <summary>
		/// Fixed by the constructor; decides whether BaseUI or RegionUI opens the follow-up
		/// windows.
		/// </summary>
		private Frontend.View.EViewType ViewType { get; set; }

		/// <summary>
		/// Last successful server support info; null until the first result with CommandResult 0
		/// arrives.
		/// </summary>
		private GameStateServer.SupportInfoResult m_CurrentSupportInfo;
		/// <summary>
		/// Screen rectangle of the window, used to place tooltips; written only by OnSizeChanged.
		/// </summary>
		private BoundingRect m_Rect;
		private int m_iOwnDefenseBuildingLevel;
		/// <summary>
		/// -1 means not yet known. A value of 0 marks a target without defense, and values above 0
		/// feed the level-gap check.
		/// </summary>
		private int m_iTargetDefenseBuildingLevel = -1;
		/// <summary>
		/// Sum of SupportPoints times UnitCount over the selection, kept in step by the add and
		/// remove clicks.
		/// </summary>
		private double m_iCurrentSelectedSupportPoints;
		/// <summary>
		/// Server limit minus already-sent support; 0 until support info arrives.
		/// </summary>
		private int m_iAvailableSupportPoints;
		/// <summary>
		/// When true, CheckSendSupportEnabledState returns true without looking at selection or
		/// validation.
		/// </summary>
		private bool m_bIgnoreFrontendChecks;

		/// <summary>
		/// Refreshed from the entity or from IncomingAttackId whenever target state arrives or
		/// changes.
		/// </summary>
		private bool m_bTargetUnderAttack;
		/// <summary>
		/// Set when the map entity is disposed; cleared only by Clear.
		/// </summary>
		private bool m_bTargetIsInvalid;

		/// <summary>
		/// Tracks the player's support-point resource. The click handlers move its deltas so the
		/// shown value previews the selection's spend.
		/// </summary>
		private PointsContainer m_SupportPoints;
		/// <summary>
		/// Deployed row chosen for scrapping; read when the scrap confirmation answers ScrapSingle.
		/// </summary>
		private SupportUnitItemEntry m_CurrentSelectedSupportUnit = null;
		/// <summary>
		/// Non-null while a send is in flight; that blocks further sends and lets Close cancel it.
		/// </summary>
		private ICancelableAssyncResult m_CommandSendSupport;
		/// <summary>
		/// Non-null while a scrap request is in flight, so Close can cancel it.
		/// </summary>
		private ICancelableAssyncResult m_CommandScrapSupport;

		/// <summary>
		/// Region-view constructor; the layout, layer and suffix are fixed, and SizeChanged is
		/// hooked early so m_Rect is known before opening.
		/// </summary>
		public SupportMenuWindow(RegionUI _UI)
			: base(_UI, "GUI/Support/SupportMenuWindow.raw.nui", EWindowLayer.Shop, "_region", true)
		{
			ViewType = View.EViewType.Region;
			EventHandlers[EventType.SizeChanged] = OnSizeChanged;
			m_SupportPoints = new PointsContainer(Name + ".SupportPoints", EResourceType.SupportPoints);
		}

		/// <summary>
		/// Base-view constructor; same setup as the region one except the suffix and ViewType.
		/// </summary>
		public SupportMenuWindow(BaseUI _UI)
			: base(_UI, "GUI/Support/SupportMenuWindow.raw.nui", EWindowLayer.Shop, "_base", true)
		{
			ViewType = View.EViewType.Base;
			EventHandlers[EventType.SizeChanged] = OnSizeChanged;
			m_SupportPoints = new PointsContainer(Name + ".SupportPoints", EResourceType.SupportPoints);
		}

		/// <summary>
		/// Registers the window's layout with the preload tracker so it can be loaded ahead of
		/// first use.
		/// </summary>
		public static void PreloadElements(PreloadTracker _tracker)
		{
			AddTemplate(_tracker, "GUI/Support/SupportMenuWindow.raw.nui", false);
		}

		/// <summary>
		/// Opens for a map entity. Own data and the entity's grid position are captured first, then
		/// the target type and state come from UpdateFromVisEntity. A target already marked under
		/// attack gets only an error text; the window stays closed.
		/// </summary>
		public void Open(VisEntity _entity)
		{
			// Clear runs before the entity is stored because it nulls m_VisEntity.
			Clear();
			m_VisEntity = _entity;
			if (m_VisEntity != null)
			{
				// Set frontend general data
				m_ownPlayer = DataManager.OwnPlayer;
				// Defense research level of the own main base feeds the no-defense and level-gap
				// checks.
				m_ownBase = DataManager.OwnPlayer.GetBase(Frontend.Data.DataManager.OwnPlayer.MainBase);
				m_ownBase.ComputeAspects();
				m_iOwnDefenseBuildingLevel = m_ownBase.GetDefenseResearchLevel();
				m_TargetGridPosition = m_VisEntity.PositionGrid;

				InitWindow();
				// For player bases other than the own one, and for forts and outposts, state
				// arrives later through callbacks; the under-attack flag read from the entity is
				// known at once.
				UpdateFromVisEntity();

				// Only a window that opens registers; Close, which releases these, returns early
				// for a window that never opened.
				if (!m_bTargetUnderAttack)
				{
					EventHandlers[EventType.ControlClicked] = OnButtonClicked;
					EventHandlers[EventType.SizeChanged] = OnSizeChanged;
					EventHandlers[EventType.ControlDisabledClicked] = OnControlDisabledClicked;
					BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
					m_VisEntity.StateUpdated += OnStateUpdated;
					m_VisEntity.Disposed += OnEntityDisposed;
					m_ownBase.OnChange += OnOwnBaseChanged;
					m_ownPlayer.OnChange += OnOwnPlayerChanged;
					WindowStateChanged += OnWindowStateChanged;
					Open();
					UpdateWindow();
					Frontend.Achievements.AchievementController.Instance.RegisterDataProvider(this);
					Frontend.Achievements.AchievementController.Instance.UpdateCurrentAchievement();
				}
				else
				{
					Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("SupportErrorTargetIsUnderAttack"), "CodeRed");
				}
			}
		}

		/// <summary>
		/// Opens for a base id, used for example when returning from the supporter list. It reads
		/// target state straight from DataManager.World instead of asking the server, and opens
		/// even if the target is under attack.
		/// </summary>
		public void Open(long _baseId, SimulationShared.Combat.CombatSetup.ETargetType _targetType)
		{
			// Handlers are registered before Clear; Clear does not touch them, so they stay in
			// place.
			EventHandlers[EventType.ControlClicked] = OnButtonClicked;
			EventHandlers[EventType.SizeChanged] = OnSizeChanged;
			EventHandlers[EventType.ControlDisabledClicked] = OnControlDisabledClicked;
			Frontend.Helper.BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

			m_iCurrentTargetBaseId = _baseId;

			Clear();
			CurrentBaseType = _targetType;

			// Set frontend general data
			m_ownPlayer = DataManager.OwnPlayer;
			m_ownBase = DataManager.OwnPlayer.GetBase(Frontend.Data.DataManager.OwnPlayer.MainBase);
			m_ownBase.ComputeAspects();
			m_iOwnDefenseBuildingLevel = m_ownBase.GetDefenseResearchLevel();

			InitWindow();

			if (CurrentBaseType == SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase)
			{
				// The own base is used directly because its state is already at hand.
				if (m_ownBase.Id == m_iCurrentTargetBaseId)
				{
					OnGetBasesState(m_ownBase);
				}
				else
				{
					OnGetBasesState(DataManager.World.GetBases(m_iCurrentTargetBaseId));
				}

				// A base id not found in World leaves m_targetBaseState null, and the window then
				// opens with no target data.
				if (m_targetBaseState != null)
				{
					m_TargetGridPosition = new IntVector2((int)m_targetBaseState.Position); // Store position beacuse base can be sold
					// Target changes re-read the under-attack flag and request fresh support info.
					m_targetBaseState.OnChange += OnTargetBaseChanged;

					// Get player state
					GameStateAccess.GetPlayersState(m_targetBaseState.PlayerId, false, OnGetPlayersState);
				}
			}
			else
			{
				OnGetNPCBasesState(DataManager.World.GetNPCBases(m_iCurrentTargetBaseId));

				if (m_targetNPCBaseState != null)
				{
					m_eCamptype = (SimulationShared.ECampType)m_targetNPCBaseState.Type;
					m_TargetGridPosition = new IntVector2((int)m_targetNPCBaseState.Position);
					m_targetNPCBaseState.OnChange += OnTargetBaseChanged;

					// An NPC base with an owner gets that player's name in its title; unowned ones
					// are titled with the NPC faction name.
					if (m_targetNPCBaseState.OwnerPlayerId > 0)
					{
						// Get player state
						GameStateAccess.GetPlayersState(m_targetNPCBaseState.OwnerPlayerId, false, OnGetPlayersState);
					}
					else
					{
						UpdateTitlePlayerOrAllianceName(m_sNPCFactionName);
					}
				}
			}

			// These subscriptions are paired with the unsubscriptions in Close.
			m_ownBase.OnChange += OnOwnBaseChanged;
			m_ownPlayer.OnChange += OnOwnPlayerChanged;
			WindowStateChanged += OnWindowStateChanged;
			Open();
			UpdateWindow();
			Frontend.Achievements.AchievementController.Instance.RegisterDataProvider(this);
			Frontend.Achievements.AchievementController.Instance.UpdateCurrentAchievement();
		}

		/// <summary>
		/// Hides the base Close so pending server commands and all event links are released. It
		/// returns early when the window is not open, so calling it twice is harmless.
		/// </summary>
		public new void Close(bool _bDeferred = false)
		{
			if (!IsOpen)
			{
				return;
			}

			// Pending commands are cancelled so their callbacks do not run against a cleared
			// window.
			if (m_CommandSendSupport != null)
			{
				m_CommandSendSupport.Cancel();
				m_CommandSendSupport = null;
			}
			if (m_CommandScrapSupport != null)
			{
				m_CommandScrapSupport.Cancel();
				m_CommandScrapSupport = null;
			}

			if (m_targetPlayerState != null)
			{
				m_targetPlayerState.OnChange -= OnPlayerChange;
			}

			// A position that no longer matches the one captured at open tells the player the
			// target is gone.
			if (m_targetBaseState != null)
			{
				if (new IntVector2((int)m_targetBaseState.Position) != m_TargetGridPosition) // Base has been sold
				{
					Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("SupportErrorTargetIsInvalid"), "CodeRed");
				}
				m_targetBaseState.OnChange -= OnTargetBaseChanged;
			}

			if (m_targetNPCBaseState != null)
			{
				if (new IntVector2((int)m_targetNPCBaseState.Position) != m_TargetGridPosition) // Base has been sold
				{
					Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("SupportErrorTargetIsInvalid"), "CodeRed");
				}
				m_targetNPCBaseState.OnChange -= OnTargetBaseChanged;
			}

			if (m_VisEntity != null)
			{
				m_VisEntity.StateUpdated -= OnStateUpdated;
				m_VisEntity.Disposed -= OnEntityDisposed;
			}

			// m_ownBase and m_ownPlayer were set by whichever Open ran, because IsOpen is only
			// true after Open.
			m_ownBase.OnChange -= OnOwnBaseChanged;
			m_ownPlayer.OnChange -= OnOwnPlayerChanged;
			EventHandlers[EventType.ControlClicked] = null;
			EventHandlers[EventType.SizeChanged] = null;
			EventHandlers[EventType.ControlDisabledClicked] = null;
			Frontend.Helper.BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
			WindowStateChanged -= OnWindowStateChanged;
			base.Close(_bDeferred);
			// Clear runs after the unsubscriptions because it nulls the references they need.
			Clear();

			// Drops any waiting production callback flag so the next open starts fresh.
			m_SupportPoints.PendingServerCallback = false;
			Frontend.Achievements.AchievementController.Instance.DeregisterDataProvider(this);
			Frontend.Achievements.AchievementController.Instance.UpdateCurrentAchievement();
		}

		/// <summary>
		/// Resets the support-point deltas and builds the unit lists. On the first call it creates
		/// the title, unit and strength loading controllers; later calls put them back into the
		/// loading state until target data arrives.
		/// </summary>
		private void InitWindow()
		{
			m_sNPCFactionName = Localization.Translate("npcFaction");
			m_SupportPoints.ValueDelta = 0;
			m_SupportPoints.StorageDelta = 0;

			NuiManager.Instance.SendUpdate
			(
				(_factory) =>
				{
					// Index 0 of each switch is the initial or loading face; the support-info
					// callback later flips loadingGroup to 1.
					SwitchProxy swtTitle = _factory.Create<SwitchProxy>(Name + "@swtTitle");

					if (!m_bWindowInitialised)
					{
						m_lgWindowTitle = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Label, _factory, Name + "@winPopup.lgTitle", Name + "@winPopup.lblTitle");
						m_lgSupportUnits = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Custom, _factory, Name + "@swtSupportUnits.loadingGroup", null);
						m_lgSupportStrength = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Custom, _factory, Name + "@lgSupportStrength", null);
					}
					else
					{
						m_lgWindowTitle.ShowLoadingState(true, _factory);
						m_lgSupportUnits.ShowLoadingState(true, _factory);
						m_lgSupportStrength.ShowLoadingState(true, _factory);
					}
					swtTitle.CurrentIndex = 0;

					SwitchProxy swtSupportUnits = _factory.Create<SwitchProxy>(new string[] { Name, "swtSupportUnits@" });
					swtSupportUnits.CurrentIndex = 0;
					LabelProxy lblMessage = _factory.Create<LabelProxy>(new string[] { Name, "@lblMessage" });
					lblMessage.Text = Localization.Translate("SupportMenuWindowNoUnitsSelected");
					SwitchProxy swtMessage = _factory.Create<SwitchProxy>(new string[] { Name, "swtMessage@" });
					swtMessage.CurrentIndex = 0;
					SwitchProxy loadingGroup = _factory.Create<SwitchProxy>(new string[] { Name, "@loadingGroup" });
					loadingGroup.CurrentIndex = 0;

					// The unit list is rebuilt inside the same UI update as the resets.
					CreateSupportUnits(_factory);
				}
			);

			if (!m_bWindowInitialised)
			{
				m_bWindowInitialised = true;
			}
		}

		/// <summary>
		/// Plays the blink animation on every pickable unit once, on the Opening to Opened step.
		/// </summary>
		private void OnWindowStateChanged(EWindowState _old, EWindowState _new)
		{
			if (_old == EWindowState.Opening && _new == EWindowState.Opened)
			{
				NuiManager.Instance.SendUpdate((_factory) =>
				{
					foreach (SupportUnitItemEntry sue in m_aSupportUnitItems)
					{
						sue.PlayBlinkAnimation(_factory, Name + ".lstDefenseUnits");
					}
				});
			}
		}

		/// <summary>
		/// Builds one list entry per unlocked defense unit, sorted by UIOrder. Each entry is
		/// enabled only if the own base meets that unit's building requirements. The loop index
		/// becomes the entry's position in the list.
		/// </summary>
		private void CreateSupportUnits(ProxyFactory _factory)
		{
			List<MDUnit> lstUnlockedDefUnits = m_ownPlayer.GetAllUnlockedDefenseUnits();
			List<MDUnit> lstDefUnits = lstUnlockedDefUnits.OrderBy(u => u.Visuals.UIOrder).ToList();

			m_aSupportUnitItems.Clear();

			// The list proxy receives this list before it is filled; each entry's UI element is
			// added in the loop.
			List<ListBoxChild> m_UIChildren = new List<ListBoxChild>();
			ListBoxProxy lst = _factory.Create<ListBoxProxy>(new string[] { Name, "lstDefenseUnits@" });
			lst.Children = m_UIChildren;
			for (int i = 0; i < lstDefUnits.Count; ++i)
			{
				SupportUnitItemEntry sue = new SupportUnitItemEntry(this, lstDefUnits[i], i, false, false, m_ownBase.CheckBuildRequirements(lstDefUnits[i].BuildingRequirements));
				m_UIChildren.Add(sue.CreateUIElement());
				m_aSupportUnitItems.Add(sue);
			}

			// Fills in texts and support-point state for the entries just created.
			UpdateSupportUnits(_factory);
		}

		/// <summary>
		/// Refreshes every pickable entry's element and support-point display, which depend on
		/// AvailableSupportPoints and the current deltas.
		/// </summary>
		private void UpdateSupportUnits(ProxyFactory _factory)
		{
			foreach (SupportUnitItemEntry sue in m_aSupportUnitItems)
			{
				sue.UpdateUIElement(_factory, Name + ".lstDefenseUnits");
				sue.UpdateSupportPoints(_factory, Name + ".lstDefenseUnits");
			}
		}

		/// <summary>
		/// Rebuilds the deployed list from the server result and then shows it. Server entries with
		/// the same unit id and upgrade level are merged: the first makes an entry and each later
		/// match raises its UnitCount by one. The pending selection is appended so it stays visible
		/// after a refresh.
		/// </summary>
		private void CreateDeployedSupportUnits(ProxyFactory _factory, SupportInfoResultEntry[] lstUnits)
		{
			m_aDeployedSupportUnitItems.Clear();

			for (int i = 0; i < lstUnits.Length; ++i)
			{
				SupportUnitItemEntry existing = m_aDeployedSupportUnitItems.FirstOrDefault(u => u.MDId == lstUnits[i].IdMDUnit && u.Level == lstUnits[i].UpgradeLevel);
				if (existing == null)
				{
					// Entries from the server are created deployed, so clicking them offers
					// scrapping rather than removal.
					SupportUnitItemEntry newUnit = new SupportUnitItemEntry(this, lstUnits[i], m_aDeployedSupportUnitItems.Count, true, true, true);
					m_aDeployedSupportUnitItems.Add(newUnit);
				}
				else
				{
					existing.UnitCount = existing.UnitCount + 1;
				}
			}

			// The same objects sit in both lists, so a count change on a selected entry shows in
			// both.
			m_aDeployedSupportUnitItems.AddRange(m_aSelectedSupportUnitItems);

			UpdateDeployedSupportUnits(_factory);
		}

		/// <summary>
		/// With any rows, the switch moves to face 1. All rows are then rebuilt with tags set to
		/// their current index, and the list scrolls to the last one. With no rows it goes back to
		/// face 0.
		/// </summary>
		private void UpdateDeployedSupportUnits(ProxyFactory _factory)
		{
			if (m_aDeployedSupportUnitItems.Count > 0)
			{
				SwitchProxy swtSupportUnits = _factory.Create<SwitchProxy>(new string[] { Name, "swtSupportUnits@" });
				swtSupportUnits.CurrentIndex = 1;

				List<ListBoxChild> lstUIChildren = new List<ListBoxChild>();
				ListBoxProxy lstSupportUnits = _factory.Create<ListBoxProxy>(new string[] { Name, "lstSupportUnits@" });
				lstSupportUnits.Children = lstUIChildren;

				for (int i = 0; i < m_aDeployedSupportUnitItems.Count; ++i)
				{
					m_aDeployedSupportUnitItems[i].SetTag(_factory, Name + ".lstSupportUnits", i);
					lstUIChildren.Add(m_aDeployedSupportUnitItems[i].CreateUIElement());
					m_aDeployedSupportUnitItems[i].UpdateUIElement(_factory, Name + ".lstSupportUnits");
				}
				// The newest row is last, so selecting a unit brings it into view.
				lstSupportUnits.ScrollToChild(lstUIChildren.Count - 1);
			}
			else
			{
				SwitchProxy swtSupportUnits = _factory.Create<SwitchProxy>(new string[] { Name, "swtSupportUnits@" });
				swtSupportUnits.CurrentIndex = 0;
			}
		}

		/// <summary>
		/// Derives target type, id and under-attack flag from the map entity, then requests the
		/// matching state. Base entities map to PlayerBase; forts and outposts map to NPCBase with
		/// their camp type. Other entity types change nothing.
		/// </summary>
		private void UpdateFromVisEntity()
		{
			if (m_VisEntity != null)
			{
				switch (m_VisEntity.Type)
				{
					case EEntityType.Base:
						m_eCamptype = SimulationShared.ECampType.None;
						m_iCurrentTargetBaseId = ((VisBase)m_VisEntity).Id;
						m_bTargetUnderAttack = ((VisBase)m_VisEntity).IsUnderAttack;
						CurrentBaseType = SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase;
						// The own base needs no server round trip.
						if (m_ownBase.Id == m_iCurrentTargetBaseId)
						{
							OnGetBasesState(m_ownBase);
						}
						else
						{
							GameStateAccess.GetBasesState(m_iCurrentTargetBaseId, false, OnGetBasesState);
						}
						break;
					case EEntityType.Fort:
						m_eCamptype = SimulationShared.ECampType.Fort;
						m_iCurrentTargetBaseId = ((VisFort)m_VisEntity).Id;
						m_bTargetUnderAttack = ((VisFort)m_VisEntity).IsUnderAttack;
						CurrentBaseType = SimulationShared.Combat.CombatSetup.ETargetType.NPCBase;

						GameStateAccess.GetNPCBasesState(m_iCurrentTargetBaseId, false, OnGetNPCBasesState);
						break;
					case EEntityType.Outpost:
						m_eCamptype = SimulationShared.ECampType.Outpost;
						m_iCurrentTargetBaseId = ((VisOutpost)m_VisEntity).Id;
						m_bTargetUnderAttack = ((VisOutpost)m_VisEntity).IsUnderAttack;
						CurrentBaseType = SimulationShared.Combat.CombatSetup.ETargetType.NPCBase;

						GameStateAccess.GetNPCBasesState(m_iCurrentTargetBaseId, false, OnGetNPCBasesState);
						break;
				}
			}
		}

		/// <summary>
		/// Central refresh: storage label, send cost, validation and button state, then the
		/// pickable entries. It does nothing while the window is closed, so late events after Close
		/// are harmless.
		/// </summary>
		private void UpdateWindow()
		{
			if (IsOpen)
			{
				UpdateSupportPoints();
				UpdateSendSupportCosts();
				UpdateSendSupportEnabledState();
				NuiManager.Instance.SendUpdate
				(
					(_factory) =>
					{
						UpdateSupportUnits(_factory);
					}
				);
			}
		}

		/// <summary>
		/// Resets per-target state between opens. It leaves event links, ViewType, CurrentBaseType,
		/// m_iCurrentTargetBaseId and the loaded-group controllers alone.
		/// </summary>
		private void Clear()
		{ 
			m_targetBaseState = null;
			m_targetPlayerState = null;
			m_targetNPCBaseState = null;
			m_VisEntity = null;
			m_iCurrentSelectedSupportPoints = 0;
			// Back to -1 so no level check runs until a new level arrives.
			m_iTargetDefenseBuildingLevel = -1;
			m_iAvailableSupportPoints = 0;
			m_bTargetIsInvalid = false;
			m_CurrentSupportInfo = null;
			m_CurrentSelectedSupportUnit = null;
			m_aSupportUnitItems.Clear();
			m_aDeployedSupportUnitItems.Clear();
			m_aSelectedSupportUnitItems.Clear();
			m_eCamptype = SimulationShared.ECampType.None;
			m_SupportPoints.ValueDelta = 0;
			m_SupportPoints.StorageDelta = 0;
		}

		/// <summary>
		/// Callback for player-base state; null leaves the target empty and requests nothing. With
		/// state it sets the under-attack flag, requests the owner player and the server support
		/// info, and takes the defense level, which the support-info result later overwrites with
		/// TargetDefenseHQLevel.
		/// </summary>
		private void OnGetBasesState(IBase _baseData = null)
		{
			m_targetBaseState = _baseData;

			if (_baseData != null)
			{
				m_bTargetUnderAttack = m_targetBaseState.IncomingAttackId > 0;
				// Get player state
				if (m_ownBase.Id == m_iCurrentTargetBaseId)
				{
					OnGetPlayersState(m_ownPlayer);
				}
				else
				{
					GameStateAccess.GetPlayersState(_baseData.PlayerId, false, OnGetPlayersState);
				}
				m_targetBaseState.GetSupportInfo(m_iCurrentTargetBaseId, (byte)CurrentBaseType, OnGetSupportInfo);
				m_iTargetDefenseBuildingLevel = _baseData.GetDefenseResearchLevel();
				// Validation is refreshed here only for a positive level; a level of 0 is flagged
				// on the next full refresh.
				if (m_iTargetDefenseBuildingLevel > 0)
				{
					UpdateSendSupportEnabledState();
				}
			}
		}

		/// <summary>
		/// NPC counterpart of OnGetBasesState; it also records the camp type from the base. The
		/// title uses the faction name when no player owns the base.
		/// </summary>
		private void OnGetNPCBasesState(INPCBase _baseData = null)
		{
			m_targetNPCBaseState = _baseData;
			if (_baseData != null)
			{
				m_eCamptype = (SimulationShared.ECampType)_baseData.Type;
				m_bTargetUnderAttack = m_targetNPCBaseState.IncomingAttackId > 0;
				if (_baseData.OwnerPlayerId > 0)
				{
					GameStateAccess.GetPlayersState(_baseData.OwnerPlayerId, false, OnGetPlayersState);
				}
				else
				{
					UpdateTitlePlayerOrAllianceName(m_sNPCFactionName);
				}
				m_targetNPCBaseState.GetSupportInfo(m_iCurrentTargetBaseId, (byte)CurrentBaseType, OnGetSupportInfo);
				m_iTargetDefenseBuildingLevel = _baseData.GetDefenseResearchLevel();
				if (m_iTargetDefenseBuildingLevel > 0)
				{
					UpdateSendSupportEnabledState();
				}
			}
		}

		/// <summary>
		/// Callback for the target's owner. It subscribes to player changes and sets the title: own
		/// targets get a fixed home-base or my-fort title, alliance members the alliance name, and
		/// others the player name.
		/// </summary>
		private void OnGetPlayersState(IPlayer _playerData = null)
		{
			m_targetPlayerState = _playerData;

			if (_playerData != null)
			{
				m_targetPlayerState.OnChange += OnPlayerChange;
				if (_playerData.PlayerId == m_ownPlayer.PlayerId)
				{
					// Own outposts also fall into the home-base title here.
					if (m_eCamptype == SimulationShared.ECampType.Fort)
					{
						UpdateTitle(Localization.Translate("SupportMyFort"));
					}
					else
					{
						UpdateTitle(Localization.Translate("SupportHomeBase"));
					}
				}
				else if (_playerData.AllianceId > 0)
				{
					UpdateTitlePlayerOrAllianceName(_playerData.AllianceName);
				}
				else
				{
					UpdateTitlePlayerOrAllianceName(_playerData.Name);
				}
			}
		}

		/// <summary>
		/// Shows used capacity as sent plus selected over the limit; for example sent 70, selected
		/// 10, limit 100 shows "80 / 100". It waits for the first support info.
		/// </summary>
		private void UpdateSupportPoints()
		{
			if (m_CurrentSupportInfo == null)
			{
				return;
			}
			NuiManager.Instance.SendUpdate(
				(_factory) =>
				{
					LabelProxy lblStorage = _factory.Create<LabelProxy>(Name + "@lblSupportStorage");
					lblStorage.Text = string.Format("{0} / {1}", m_CurrentSupportInfo.SupportSent + m_iCurrentSelectedSupportPoints, m_CurrentSupportInfo.SupportLimit);
				}
			);
		}

		/// <summary>
		/// Speedup cost equals distance in grid fields times the tech level's fuel cost per field
		/// times the selected support points. For example 2 units of 4 points over 12 fields at 0.5
		/// per field cost 12 * 0.5 * 8 = 48; an empty selection costs 0.
		/// </summary>
		private void UpdateSendSupportCosts()
		{
			int iSelectedSupportPoints = 0;
			foreach (SupportUnitItemEntry sue in m_aSelectedSupportUnitItems)
			{
				iSelectedSupportPoints = iSelectedSupportPoints + sue.SupportPoints * sue.UnitCount;
			}
			MDPlayerTechLevel tl = m_ownPlayer.GetMDTechLevel();
			// The own base position is taken live, while the target uses the position captured at
			// open.
			double dDistance = SyraLin.Math.IntVector2.GetDistance(new SyraLin.Math.IntVector2((int)m_ownBase.Position), m_TargetGridPosition);
			m_fCurrentSendSupportSpeedupCost = (dDistance * tl.SupportFuelCostsPerField * iSelectedSupportPoints);
		}

		/// <summary>
		/// Builds a title from the camp-type word and a name. Player bases always use "Base"; an
		/// NPC base with an unknown camp type gets an empty type word.
		/// </summary>
		public void UpdateTitlePlayerOrAllianceName(string _sPlayerOrAllianceName)
		{
			string sCampType = "";
			if (CurrentBaseType == SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase)
			{
				sCampType = Localization.Translate("Base");
			}
			else if (m_eCamptype == SimulationShared.ECampType.Fort)
			{
				sCampType = Localization.Translate("Fort");
			}
			else if (m_eCamptype == SimulationShared.ECampType.Outpost)
			{
				sCampType = Localization.Translate("Outpost");
			}
			UpdateTitle(Localization.TranslateFormat("SupportXofY", sCampType, _sPlayerOrAllianceName));
		}

		/// <summary>
		/// Stores the title for the supporter list and clears the title's loading state.
		/// </summary>
		public void UpdateTitle(string _title)
		{
			m_sWindowTitle = _title;
			NuiManager.Instance.SendUpdate(
				(factory) =>
				{
					m_lgWindowTitle.SetText(m_sWindowTitle, factory);
					m_lgWindowTitle.ShowLoadingState(false, factory);
				}
			);
		}

		/// <summary>
		/// Recomputes the validation flags from scratch and then refreshes the send button. All
		/// flags that apply are OR-ed together, and GetErrorMessage later picks which one to show.
		/// </summary>
		private void UpdateSendSupportEnabledState()
		{
			m_eSendSupportValidation = ESendSupportValidation.Ok;
			if (m_iOwnDefenseBuildingLevel == 0)
			{
				m_eSendSupportValidation |= ESendSupportValidation.PlayerHasNoDef;
			}

			// Only an empty, non-producing stock counts as no points; a stock of 0 that is
			// producing still passes.
			if (!DataManager.OwnPlayer.GetResourceInfo(EResourceType.SupportPoints).Value.IsProducing(DataManager.GetCurrentServerStep()) 
				&& DataManager.OwnPlayer.GetResourceInfo(EResourceType.SupportPoints).Value.GetValue(DataManager.GetCurrentServerStep()) <= 0)
			{
				m_eSendSupportValidation |= ESendSupportValidation.PlayerHasNoSupportPoints;
			}

			// Cheapest pickable unit; 0 when the list is empty, so the level-gap check can then
			// never trigger.
			int minCost = m_aSupportUnitItems.Count > 0 ? m_aSupportUnitItems.Min(u => u.SupportPoints) : 0;
			// Flags a target whose defense level is 3 or more below the own one once its free
			// capacity is below the cheapest unit. For example own 10, target 7, free 2, cheapest
			// 3 sets TargetLevelTooLow.
			if(m_iTargetDefenseBuildingLevel > 0 && m_iOwnDefenseBuildingLevel - m_iTargetDefenseBuildingLevel >= 3 && m_iAvailableSupportPoints < minCost)
			{
				m_eSendSupportValidation |= ESendSupportValidation.TargetLevelTooLow;
			}
			// Exactly 0 means no defense; -1 (unknown) sets nothing.
			if (m_iTargetDefenseBuildingLevel == 0)
			{
				m_eSendSupportValidation |= ESendSupportValidation.TargetHasNoDef;
			}
			if (m_bTargetUnderAttack)
			{
				m_eSendSupportValidation |= ESendSupportValidation.TargetUnderAttack;
			}
			if (m_bTargetIsInvalid)
			{
				m_eSendSupportValidation |= ESendSupportValidation.TargetInvalid;
			}
			// Forts below the global minimum level cannot receive support; outposts and player
			// bases skip this check.
			if(m_targetNPCBaseState != null && m_eCamptype == SimulationShared.ECampType.Fort && m_targetNPCBaseState.Level < MDMain.Instance.Globals.FortSupportLevelMin)
			{
				m_eSendSupportValidation |= ESendSupportValidation.NPCFortLevelTooLow;
			}
			UpdateSendSupportButton();
		}

		/// <summary>
		/// Shows the strength percent and an icon. The strength row is visible only for your own
		/// target when you have no alliance, or for members of your alliance. With no target player
		/// state the row is hidden.
		/// </summary>
		private void UpdateSupportStrength(int _iStrengthPercent)
		{
			bool bShowSupportStrength = true;

			if (m_targetPlayerState == null)
			{
				bShowSupportStrength = false;
			}
			else
			{
				if(m_ownPlayer.AllianceId == 0)
				{
					bShowSupportStrength = m_ownPlayer.PlayerId == m_targetPlayerState.PlayerId;
				}
				else
				{
					bShowSupportStrength = m_ownPlayer.AllianceId == m_targetPlayerState.AllianceId;
				}
			}
			NuiManager.Instance.SendUpdate
			(
				(factory) =>
				{
					LabelProxy lblSupportStrength = factory.Create<LabelProxy>(string.Format("{0}@lblSupportStrength", Name));
					lblSupportStrength.Text = Localization.TranslateFormat("XPercent", _iStrengthPercent);

					string support_icon = null;

					// Tiered icons are used when the player or anyone else has support at the
					// target; otherwise group 0's empty icon is shown.
					bool bHaveSupport = DataManager.Support.HasSupport(m_iCurrentTargetBaseId);

					if (bHaveSupport || m_CurrentSupportInfo.bAnyOtherPlayerSentSupport)
					{
						SupportIcons.ButtonIcon supportIcon = SupportIcons.GetButtonTextureBySupportStrength(_iStrengthPercent, bHaveSupport);
						support_icon = supportIcon.BtnTextureNormal;
					}
					else
					{
						SupportIcons.ButtonIcon emptySupportIcon = SupportIcons.GetButtonTextureBySupportGroup(0, false);
						support_icon = emptySupportIcon.BtnTextureNormal;
					}

					BitmapProxy bmpSupportStrengthIcon = factory.Create<BitmapProxy>(string.Format("{0}@bmpSupportStrengtIcon", Name));
					bmpSupportStrengthIcon.Texture = support_icon;

					SwitchProxy swtSupportStrengthVisibility = factory.Create<SwitchProxy>(string.Format("{0}@swtShowSupportStrengthVisibility", Name));
					// Face 0 shows the strength and face 1 hides it.
					swtSupportStrengthVisibility.CurrentIndex = bShowSupportStrength ? 0 : 1;

					m_lgSupportStrength.ShowLoadingState(false, factory);
				}
			);
		}

		/// <summary>
		/// Works out send-button cost text and color from the validation state. A sendable
		/// selection shows its speedup cost rounded up, or "Free!" when the cost is 0; otherwise
		/// "-". The message line shows the top validation error, or else a hint about the
		/// selection. The refill button is updated afterwards.
		/// </summary>
		private void UpdateSendSupportButton()
		{
			string sResourceIcon = MDResourceType.GetIcon(EResourceType.SpeedupResource);
			bool bSupportCanBeSent = CheckSendSupportEnabledState();
			string sSupportSendCost = "-";
			string sSupportSendTextColor = "CodeWhite";
			if (bSupportCanBeSent)
			{
				if (m_fCurrentSendSupportSpeedupCost > 0)
				{
					sSupportSendCost = Numbers.Format(m_fCurrentSendSupportSpeedupCost, Numbers.ERoundingMode.Ceiling);
					if (!CheckSendSupportResources())
					{
						// Sending stays enabled when the speedup resource is short; only the color
						// changes, and SendSupport later offers to cover the gap.
						sSupportSendTextColor = "CodeNoResWithDiamonds";
					}
				}
				else
				{
					sSupportSendCost = Localization.Translate("Free!");
				}
			}
			NuiManager.Instance.SendUpdate
			(
				(factory) =>
				{
					ButtonProxy btnSendSupport = factory.Create<ButtonProxy>(Name + "@btnSendSupport");
					btnSendSupport.Enabled = bSupportCanBeSent;
					ButtonProxy btnSupportRefill = factory.Create<ButtonProxy>(Name + "@btnSendSupportRefill");
					btnSupportRefill.Enabled = bSupportCanBeSent;
					LabelProxy lblSendSupportCost = factory.Create<LabelProxy>(Name + ".grpSendSupportButtons@lblFuel" + ".lblText");
					lblSendSupportCost.Text = sSupportSendCost;
					lblSendSupportCost.Color = sSupportSendTextColor;
					BitmapProxy imgSendRefillIcon = factory.Create<BitmapProxy>(Name + ".grpSendSupportButtons@lblFuel" + ".imgIcon");
					imgSendRefillIcon.Texture = sResourceIcon;

					SwitchProxy swtMessage = factory.Create<SwitchProxy>(new string[] { Name, "swtMessage@" });
					swtMessage.CurrentIndex = 0;
					LabelProxy lblMessage = factory.Create<LabelProxy>(new string[] { Name, "@lblMessage" });
					string sErrorMsg = GetErrorMessage(m_eSendSupportValidation);
					if (!String.IsNullOrEmpty(sErrorMsg))
					{
						lblMessage.Text = sErrorMsg;
						swtMessage.CurrentIndex = 1;
					}
					else
					{
						if (m_aSelectedSupportUnitItems.Count == 0)
						{
							lblMessage.Text = Localization.Translate("Please select support units to send");
						}
						else
						{
							lblMessage.Text = Localization.Translate("SupportMenuWindowNoUnitsSelected");
						}
					}
				}
			);
			UpdateSendSupportRefillButton();
		}

		/// <summary>
		/// Computes the grind cost to fill the support-point storage to its maximum and shows it.
		/// It turns red when the player owns less grind than that. For example a cost of 45 with 30
		/// owned gives min 30, and 45 - 30 &gt; 0 is red.
		/// </summary>
		private void UpdateSendSupportRefillButton()
		{
			bool bSupportCanBeSent = CheckSendSupportEnabledState();
			string sSupportRefillCost = "-";
			string sSupportRefillTextColor = "CodeWhite";
			if (bSupportCanBeSent)
			{
				short sDefenseResearchLevel = m_ownPlayer.GetMainBase().GetDefenseResearchLevel();
				double dCurrentSupportPoints = m_SupportPoints.Value;
				double supportAvailable = m_ownPlayer.GetResourceCount(EResourceType.GrindResource);
				// Negative gaps are clamped to 0 below, so a full storage costs nothing.
				double supportMissingForRefill = m_SupportPoints.MaxStorage - m_SupportPoints.Storage;
				// The exchange amount is rounded up to whole units; the defense research level is
				// passed to the exchange rate.
				m_fCurrentSendSupportRefillGrindCost = (long)System.Math.Ceiling(MDMain.Instance.Exchange.GetExchangeAmount(EResourceType.SupportPoints, EResourceType.GrindResource, Math.Max(0d, supportMissingForRefill), sDefenseResearchLevel));
				double supportRefillCost = Math.Min(supportAvailable, m_fCurrentSendSupportRefillGrindCost);
				sSupportRefillCost = Numbers.Format(m_fCurrentSendSupportRefillGrindCost, Numbers.ERoundingMode.Ceiling);
				sSupportRefillTextColor = (m_fCurrentSendSupportRefillGrindCost - supportRefillCost > 0) ? "CodeRed" : "CodeWhite";
			}
			NuiManager.Instance.SendUpdate
			(
				(factory) =>
				{
					LabelProxy lblSendRefillCost = factory.Create<LabelProxy>(Name + ".grpSendSupportButtons@lblGrind" + ".lblText");
					lblSendRefillCost.Text = sSupportRefillCost;
					lblSendRefillCost.Color = sSupportRefillTextColor;
					BitmapProxy imgSendRefillIcon = factory.Create<BitmapProxy>(Name + ".grpSendSupportButtons@lblGrind" + ".imgIcon");
					imgSendRefillIcon.Texture = MDResourceType.GetIcon(EResourceType.GrindResource);
				}
			);
		}

		/// <summary>
		/// Returns the message for the highest-priority set flag, or null for Ok. Order matters:
		/// with TargetUnderAttack and TargetHasNoDef both set (16 | 8 = 24), the under-attack text
		/// wins because it is checked first.
		/// </summary>
		private string GetErrorMessage(ESendSupportValidation _validation)
		{
			if (Version.UseOldVersion)
			{
				// With Version.UseOldVersion set, GetErrorMessageOld is used; it has no branch for
				// NotEnoughSupportCapacity, so that flag alone yields null.
				return GetErrorMessageOld(_validation);
			}

			if (_validation.HasFlag(ESendSupportValidation.TargetInvalid))
			{
				return Localization.Translate("SupportErrorTargetIsInvalid");
			}
			else if (_validation.HasFlag(ESendSupportValidation.NPCFortLevelTooLow))
			{
				return Localization.TranslateFormat("SendSupportErrorNPCLevelTooLow", (int)Math.Floor(MDMain.Instance.Globals.FortSupportLevelMin));
			}
			else if (_validation.HasFlag(ESendSupportValidation.TargetLevelTooLow))
			{
				return Localization.Translate("SendSupportErrorTargetLevelTooLow");
			}
			else if (_validation.HasFlag(ESendSupportValidation.TargetUnderAttack))
			{
				return Localization.Translate("SupportErrorTargetIsUnderAttack");
			}
			else if (_validation.HasFlag(ESendSupportValidation.TargetHasNoDef))
			{
				return Localization.Translate("SendSupportErrorTargetHasNoDef");
			}
			else if (_validation.HasFlag(ESendSupportValidation.PlayerHasNoDef))
			{
				return Localization.Translate("SendSupportErrorPlayerHasNoDef");
			}
			else if (_validation.HasFlag(ESendSupportValidation.NotEnoughSupportCapacity))
			{
				return Localization.Translate("SupportMenuWindowNotEnoughSupportPointStorage");
			}
			else if (_validation.HasFlag(ESendSupportValidation.PlayerHasNoSupportPoints))
			{
				return Localization.Translate("SupportMenuWindowNotEnoughSupportPoints");
			}

			return null;
		}

		/// <summary>
		/// Same priority chain as GetErrorMessage, without the capacity branch.
		/// </summary>
		private string GetErrorMessageOld(ESendSupportValidation _validation)
		{
			if (_validation.HasFlag(ESendSupportValidation.TargetInvalid))
			{
				return Localization.Translate("SupportErrorTargetIsInvalid");
			}
			else if (_validation.HasFlag(ESendSupportValidation.NPCFortLevelTooLow))
			{
				return Localization.TranslateFormat("SendSupportErrorNPCLevelTooLow", (int)Math.Floor(MDMain.Instance.Globals.FortSupportLevelMin));
			}
			else if (_validation.HasFlag(ESendSupportValidation.TargetLevelTooLow))
			{
				return Localization.Translate("SendSupportErrorTargetLevelTooLow");
			}
			else if (_validation.HasFlag(ESendSupportValidation.TargetUnderAttack))
			{
				return Localization.Translate("SupportErrorTargetIsUnderAttack");
			}
			else if (_validation.HasFlag(ESendSupportValidation.TargetHasNoDef))
			{
				return Localization.Translate("SendSupportErrorTargetHasNoDef");
			}
			else if (_validation.HasFlag(ESendSupportValidation.PlayerHasNoDef))
			{
				return Localization.Translate("SendSupportErrorPlayerHasNoDef");
			}
			else if (_validation.HasFlag(ESendSupportValidation.PlayerHasNoSupportPoints))
			{
				return Localization.Translate("SupportMenuWindowNotEnoughSupportPoints");
			}

			return null;
		}

		/// <summary>
		/// Sending needs a non-empty selection, no validation flag and no send already in flight.
		/// </summary>
		private bool CheckSendSupportEnabledState()
		{
			if (m_bIgnoreFrontendChecks)
			{
				return true;
			}
			return m_aSelectedSupportUnitItems.Count > 0 && m_eSendSupportValidation == ESendSupportValidation.Ok && m_CommandSendSupport == null;
		}

		/// <summary>
		/// Compares the stored base value of the speedup resource with the current send cost.
		/// </summary>
		private bool CheckSendSupportResources()
		{
			return (DataManager.OwnPlayer.GetResourceInfo(EResourceType.SpeedupResource).Value.BaseValue >= m_fCurrentSendSupportSpeedupCost);
		}

		/// <summary>
		/// Starts a send if validation is Ok. It lists the resources the send needs: speedup cost
		/// when above 0, plus the grind refill cost for a refill. If the player has them, it sends
		/// at once with a premium limit of 0. Otherwise the missing-resources window opens on the
		/// matching UI, and its confirmation sends with the premium cost it returns.
		/// </summary>
		private void SendSupport(bool _bRefill)
		{
			if (m_eSendSupportValidation != ESendSupportValidation.Ok)
			{
				return;
			}

			// Records which level to show per short resource in the missing-resources window.
			Dictionary<EResourceType, int> dictShortResourceHqLevels = new Dictionary<EResourceType, int>();
			MDCollection<EResourceType, MDResourceAmount> mdResourceCollection = new MDCollection<EResourceType, MDResourceAmount>();
			if (m_fCurrentSendSupportSpeedupCost > 0)
			{
				dictShortResourceHqLevels.Add(EResourceType.SpeedupResource, m_ownPlayer.GetMainBase().PlayerHqLevel);
				mdResourceCollection.Add(new MDResourceAmount() { Id = EResourceType.SpeedupResource, Amount = m_fCurrentSendSupportSpeedupCost });
			}
			string sTitle = Localization.TranslateFormat("SendSupportMissingSpeedupWindowTitle", Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium)));
			string sBody = Localization.TranslateFormat("SendSupportMissingSpeedupWindowBody", Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium)));

			if (_bRefill)
			{
				sTitle = Localization.TranslateFormat("SendSupportRefillMissingResourcesWindowTitle", Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium)));
				sBody = Localization.TranslateFormat("SendSupporRefillMissingResourcesWindowBody", Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium)));

				dictShortResourceHqLevels.Add(EResourceType.GrindResource, m_ownPlayer.GetMainBase().GetDefenseResearchLevel());
				mdResourceCollection.Add(new MDResourceAmount() { Id = EResourceType.GrindResource, Amount = m_fCurrentSendSupportRefillGrindCost });
			}

			// An empty collection, for a free non-refill send, goes straight to
			// SendSupportConfirmed.
			if (m_ownPlayer.HasResources(mdResourceCollection, true))
			{
				SendSupportConfirmed(0, _bRefill);
			}
			else
			{
				if (ViewType == View.EViewType.Base)
				{
					((BaseUI)UI).OpenMissingResourceConfirmationWindow(
						(bool _result, long _premiumCosts) => { OnMissingResourceConfirmationWindowClicked(_result, _premiumCosts, _bRefill); },
						mdResourceCollection, 
						dictShortResourceHqLevels, 
						sTitle, 
						sBody, 
						Localization.Translate("SendSupportMissingResourcesConfirmationWindowTitleGotoShop"), 
						Localization.Translate("SendSupportMissingResourcesConfirmationWindowMessageGotoShop")
						);
				}
				else
				{
					((RegionUI)UI).OpenMissingResourceConfirmationWindow(
						(bool _result, long _premiumCosts) => { OnMissingResourceConfirmationWindowClicked(_result, _premiumCosts, _bRefill); },
						mdResourceCollection, 
						dictShortResourceHqLevels, 
						sTitle, 
						sBody, 
						Localization.Translate("SendSupportMissingResourcesConfirmationWindowTitleGotoShop"), 
						Localization.Translate("SendSupportMissingResourcesConfirmationWindowMessageGotoShop")
						);
				}
			}
		}

		/// <summary>
		/// Declining does nothing; the selection stays as it was.
		/// </summary>
		private void OnMissingResourceConfirmationWindowClicked(bool _result, long _premiumCosts, bool _bRefill)
		{
			if (_result)
			{
				SendSupportConfirmed(_premiumCosts, _bRefill);
			}
		}

		/// <summary>
		/// Puts the unit list into loading state and sends the selection as a flat array of unit
		/// ids. For example unit A with count 2 and unit B with count 1 become [A, A, B]. A refill
		/// send starts storage production when the server accepts.
		/// </summary>
		private void SendSupportConfirmed(long _iPremiumSpendingLimit, bool _bRefill)
		{
			NuiManager.Instance.SendUpdate
			(
				(factory) =>
				{
					m_lgSupportUnits.ShowLoadingState(true, factory);
				}
			);

			List<int> lstMDUnits = new List<int>();
			foreach (SupportUnitItemEntry sue in m_aSelectedSupportUnitItems)
			{
				for (int c = 0; c < sue.UnitCount; c ++)
				{ 
					lstMDUnits.Add(sue.MDId);
				}
			}
			if (_bRefill)
			{
				m_CommandSendSupport = m_ownBase.SendSupport(m_iCurrentTargetBaseId, (byte)CurrentBaseType, lstMDUnits.ToArray(), (float)m_fCurrentSendSupportSpeedupCost, _iPremiumSpendingLimit,
					(result) =>
					{
						OnSendSupportRefill(result, _iPremiumSpendingLimit);
					}
				);
			}
			else
			{
				m_CommandSendSupport = m_ownBase.SendSupport(m_iCurrentTargetBaseId, (byte)CurrentBaseType, lstMDUnits.ToArray(), (float)m_fCurrentSendSupportSpeedupCost, _iPremiumSpendingLimit, OnSendSupport);
			}

			// m_CommandSendSupport is now set, so this refresh disables the send buttons until the
			// result arrives.
			UpdateSendSupportEnabledState();
		}

		/// <summary>
		/// Scraps one deployed unit by its Id; the result comes back through OnScrapSupport as
		/// fresh support info.
		/// </summary>
		private void ScrapUnitConfirmed(SupportUnitItemEntry _supportItem)
		{
			if (m_ownBase != null)
			{
				NuiManager.Instance.SendUpdate
				(
					(factory) =>
					{
						m_lgSupportUnits.ShowLoadingState(true, factory);
					}
				);

				m_CommandScrapSupport = m_ownBase.ScrapSupport(m_iCurrentTargetBaseId, (byte)CurrentBaseType, _supportItem.Id, OnScrapSupport);
			}
		}

		/// <summary>
		/// Id -1 is passed to the scrap call in place of one unit's id; this runs for the ScrapAll
		/// answer.
		/// </summary>
		private void ScrapAllUnitsConfirmed()
		{
			if (m_ownBase != null)
			{
				NuiManager.Instance.SendUpdate
				(
					(factory) =>
					{
						m_lgSupportUnits.ShowLoadingState(true, factory);
					}
				);

				m_CommandScrapSupport = m_ownBase.ScrapSupport(m_iCurrentTargetBaseId, (byte)CurrentBaseType, -1, OnScrapSupport);
			}
		}

		/// <summary>
		/// Routes clicks by control name. Unit clicks in lstDefenseUnits add to the selection; unit
		/// clicks elsewhere remove from it, or offer scrapping for deployed units. Other buttons
		/// send, refill, produce points, open the supporter list or show tooltips.
		/// </summary>
		private void OnButtonClicked(EventProperties _eventProperties)
		{
			if (Version.UseOldVersion)
			{
				OnButtonClickedOld(_eventProperties);
				return;
			}

			if (string.IsNullOrEmpty(_eventProperties.SourceName))
			{
				return;
			}
			if (_eventProperties.SourceName == "btnClose")
			{
				Close(false);
			}
			else if (_eventProperties.SourceName == "btnSupportUnit")
			{
				var eventData = (ButtonEventData)_eventProperties.Data;
				if (_eventProperties.SourcePath.Contains("lstDefenseUnits"))
				{
					// Example: sent 90, selected 10, limit 100 gives 100 >= 100, so the add is
					// refused with the capacity message. The UpdateWindow call at the end of this
					// branch clears the flag again.
					if(m_CurrentSupportInfo.SupportSent + m_iCurrentSelectedSupportPoints >= m_CurrentSupportInfo.SupportLimit)
					{
						m_eSendSupportValidation |= ESendSupportValidation.NotEnoughSupportCapacity;
					}
					if (m_eSendSupportValidation == ESendSupportValidation.Ok)
					{
						// Add unit to selection
						SupportUnitItemEntry supportUnit = m_aSupportUnitItems.FirstOrDefault(u => u.ElementNodeName == eventData.Tag);
						// Refusal reasons are checked in order: unit disabled, not enough own
						// points, then not enough free capacity.
						if (supportUnit.SupportPoints <= AvailableSupportPoints && supportUnit.IsEnabled)
						{
							SupportUnitItemEntry selectedSupportUnit = m_aSelectedSupportUnitItems.FirstOrDefault(u => u.MDId == supportUnit.MDId && u.Level == supportUnit.Level); 
							if (selectedSupportUnit != null)
							{
								selectedSupportUnit.UnitCount = selectedSupportUnit.UnitCount + 1;
								m_iCurrentSelectedSupportPoints = m_iCurrentSelectedSupportPoints + selectedSupportUnit.SupportPoints;

								// Both deltas drop by the unit's points so the support-point
								// display previews the spend; removing a unit adds them back.
								m_SupportPoints.ValueDelta = m_SupportPoints.ValueDelta - selectedSupportUnit.SupportPoints;
								m_SupportPoints.StorageDelta = m_SupportPoints.StorageDelta - selectedSupportUnit.SupportPoints;

								NuiManager.Instance.SendUpdate
								(
									(_factory) =>
									{
										selectedSupportUnit.UpdateUIElement(_factory, Name + ".lstSupportUnits");
										selectedSupportUnit.PlayCountAnimation(_factory, Name + ".lstSupportUnits");
										UpdateSupportUnits(_factory);
									}
								);
							}
							else
							{
								m_iCurrentSelectedSupportPoints = m_iCurrentSelectedSupportPoints + supportUnit.SupportPoints;
								m_SupportPoints.ValueDelta = m_SupportPoints.ValueDelta - supportUnit.SupportPoints;
								m_SupportPoints.StorageDelta = m_SupportPoints.StorageDelta - supportUnit.SupportPoints;
								// The new row's index is the current count of the deployed list,
								// since it is appended at its end.
								SupportUnitItemEntry newUnit = new SupportUnitItemEntry(this, supportUnit.MDUnit, m_aDeployedSupportUnitItems.Count, true, false, true);
								m_aDeployedSupportUnitItems.Add(newUnit);
								m_aSelectedSupportUnitItems.Add(newUnit);

								NuiManager.Instance.SendUpdate
								(
									(_factory) =>
									{
										UpdateDeployedSupportUnits(_factory);
										UpdateSupportUnits(_factory);
										newUnit.PlayFlyInAnimation(_factory, Name + ".lstSupportUnits");
									}
								);
							}
						}
						else if(!supportUnit.IsEnabled)
						{
							Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("SupportMenuWindowUnitNotAvailable"), "CodeRed");
						}
						else if (supportUnit.SupportPoints > m_ownPlayer.GetResourceCount(EResourceType.SupportPoints))
						{
							Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("SupportMenuWindowNotEnoughSupports"), "CodeRed");
						}
						else if(supportUnit.SupportPoints > AvailableSupportPoints)
						{
							Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("SupportMenuWindowNotEnoughSupportPointStorage"), "CodeRed");
						}
					}
					else
					{
						Application.Instance.MainUI.ShowFadingErrorText(GetErrorMessage(m_eSendSupportValidation), "CodeRed");
					}
				}
				else
				{
					// Remove unit from selection
					SupportUnitItemEntry selectedSupportUnit = m_aSelectedSupportUnitItems.FirstOrDefault(u => u.ElementNodeName == eventData.Tag);
					if (selectedSupportUnit != null)
					{
						selectedSupportUnit.UnitCount = selectedSupportUnit.UnitCount - 1;
						m_iCurrentSelectedSupportPoints = m_iCurrentSelectedSupportPoints - selectedSupportUnit.SupportPoints;

						m_SupportPoints.ValueDelta = m_SupportPoints.ValueDelta + selectedSupportUnit.SupportPoints;
						m_SupportPoints.StorageDelta = m_SupportPoints.StorageDelta + selectedSupportUnit.SupportPoints;

						// A count reaching 0 removes the row from both lists and rebuilds the
						// deployed list so tags match the new indices.
						if (selectedSupportUnit.UnitCount <= 0)
						{
							m_aDeployedSupportUnitItems.Remove(selectedSupportUnit);
							m_aSelectedSupportUnitItems.Remove(selectedSupportUnit);
							NuiManager.Instance.SendUpdate
							(
								(factory) =>
								{
									UpdateDeployedSupportUnits(factory);
									UpdateSupportUnits(factory);
								}
							);
						}
						else
						{
							NuiManager.Instance.SendUpdate
							(
								(factory) =>
								{
									selectedSupportUnit.UpdateUIElement(factory, Name + ".lstSupportUnits");
									UpdateSupportUnits(factory);
									selectedSupportUnit.PlayCountAnimation(factory, Name + ".lstSupportUnits");
								}
							);
						}
					}
					else
					{
						// Only rows marked deployed can be scrapped; the chosen row is stored for
						// the confirmation callback.
						selectedSupportUnit = m_aDeployedSupportUnitItems.FirstOrDefault(u => u.ElementNodeName == eventData.Tag && u.IsDeployed);
						if (selectedSupportUnit != null)
						{
							m_CurrentSelectedSupportUnit = selectedSupportUnit;
							if (ViewType == View.EViewType.Base)
							{
								((BaseUI)UI).OpenScrapSupportConfirmationWindow(OnScrapUnitConfirmed);
							}
							else
							{
								((RegionUI)UI).OpenScrapSupportConfirmationWindow(OnScrapUnitConfirmed);
							}
						}
					}
				}
				// Recomputes validation from Ok, which clears a capacity flag set above, and
				// refreshes costs and entries.
				UpdateWindow();
			}
			else if (_eventProperties.SourceName == "btnSendSupport")
			{
				SendSupport(false);
			}
			else if (_eventProperties.SourceName == "btnSendSupportRefill")
			{
				SendSupport(true);
			}
			else if (_eventProperties.SourcePath.Contains("SupportPoints"))
			{
				if (_eventProperties.SourceName == "btnStartProduction")
				{
					// Production start only needs a validation refresh, since the no-points flag
					// depends on producing.
					m_SupportPoints.StartProduction(() => { UpdateSendSupportEnabledState(); });
				}
				else if (_eventProperties.SourceName == "btnSpeedUp")
				{
					m_SupportPoints.FinishProduction(() => { UpdateWindow(); });
				}
			}
			else if (_eventProperties.SourceName == "btnSupportStrength")
			{
				if (ViewType == View.EViewType.Base)
				{
					// Id and type are copied before Close so the callback can reopen this window
					// on the same target.
					long iBaseId = m_iCurrentTargetBaseId;
					SimulationShared.Combat.CombatSetup.ETargetType eType = CurrentBaseType;
					((BaseUI)UI).OpenSupporterListWindow(m_iCurrentTargetBaseId, CurrentBaseType, m_sWindowTitle, m_ownPlayer, m_targetPlayerState,
						() =>
						{
							Open(iBaseId, eType);
						}
					);
					Close();
				}
				else
				{
					// The entity is copied first because Close runs Clear, which nulls
					// m_VisEntity.
					VisEntity entity = m_VisEntity;
					((RegionUI)UI).OpenSupporterListWindow(m_iCurrentTargetBaseId, CurrentBaseType, m_sWindowTitle, m_ownPlayer, m_targetPlayerState,
						() =>
						{
							Open(entity);
						}
					);
					Close();
				}
			}
			else if (_eventProperties.SourceName == "btnOpenSupportStrengthTooltip")
			{
				string sTargetType = "";
				if (CurrentBaseType == SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase)
				{
					sTargetType = Localization.Translate("Base");
				}
				else if (m_eCamptype == SimulationShared.ECampType.Fort)
				{
					sTargetType = Localization.Translate("Fort");
				}
				else if (m_eCamptype == SimulationShared.ECampType.Outpost)
				{
					sTargetType = Localization.Translate("Outpost");
				}

				string title = Localization.Translate("SupportStrengthToolTipTitle");
				string body = Localization.TranslateFormat("SupportStrengthToolTipDescription", sTargetType);

				ButtonEventData eventData = (ButtonEventData)_eventProperties.Data;
				// The tooltip is placed at the click point relative to the window centre from
				// m_Rect.
				int iX = eventData.X - (int)(m_Rect.Center.X);
				int iY = eventData.Y - (int)(m_Rect.Center.Y);

				Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.Description, iX, iY, title, body, EBasicToolTipPosition.Bottom);
			}
			else if(_eventProperties.SourceName == "btnSupportCapacityTooltip")
			{
				string title = Localization.Translate("SupportMenuSupportCapacityToolTipTitle");
				string body = Localization.TranslateFormat("SupportMenuSupportCapacityToolTipDescription");

				ButtonEventData eventData = (ButtonEventData)_eventProperties.Data;
				int iX = eventData.X - (int)(m_Rect.Center.X);
				int iY = eventData.Y - (int)(m_Rect.Center.Y);

				Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.Description, iX, iY, title, body, EBasicToolTipPosition.Bottom);
			}
		}

		/// <summary>
		/// Same routing as OnButtonClicked, except that adding a unit does not check the capacity
		/// limit first.
		/// </summary>
		private void OnButtonClickedOld(EventProperties _eventProperties)
		{
			if (string.IsNullOrEmpty(_eventProperties.SourceName))
			{
				return;
			}
			if (_eventProperties.SourceName == "btnClose")
			{
				Close(false);
			}
			else if (_eventProperties.SourceName == "btnSupportUnit")
			{
				var eventData = (ButtonEventData)_eventProperties.Data;
				if (_eventProperties.SourcePath.Contains("lstDefenseUnits"))
				{
					if (m_eSendSupportValidation == ESendSupportValidation.Ok)
					{
						// Add unit to selection
						SupportUnitItemEntry supportUnit = m_aSupportUnitItems.FirstOrDefault(u => u.ElementNodeName == eventData.Tag);
						if (supportUnit.SupportPoints <= AvailableSupportPoints && supportUnit.IsEnabled)
						{
							SupportUnitItemEntry selectedSupportUnit = m_aSelectedSupportUnitItems.FirstOrDefault(u => u.MDId == supportUnit.MDId && u.Level == supportUnit.Level);
							if (selectedSupportUnit != null)
							{
								selectedSupportUnit.UnitCount = selectedSupportUnit.UnitCount + 1;
								m_iCurrentSelectedSupportPoints = m_iCurrentSelectedSupportPoints + selectedSupportUnit.SupportPoints;

								m_SupportPoints.ValueDelta = m_SupportPoints.ValueDelta - selectedSupportUnit.SupportPoints;
								m_SupportPoints.StorageDelta = m_SupportPoints.StorageDelta - selectedSupportUnit.SupportPoints;

								NuiManager.Instance.SendUpdate
								(
									(_factory) =>
									{
										selectedSupportUnit.UpdateUIElement(_factory, Name + ".lstSupportUnits");
										selectedSupportUnit.PlayCountAnimation(_factory, Name + ".lstSupportUnits");
										UpdateSupportUnits(_factory);
									}
								);
							}
							else
							{
								m_iCurrentSelectedSupportPoints = m_iCurrentSelectedSupportPoints + supportUnit.SupportPoints;
								m_SupportPoints.ValueDelta = m_SupportPoints.ValueDelta - supportUnit.SupportPoints;
								m_SupportPoints.StorageDelta = m_SupportPoints.StorageDelta - supportUnit.SupportPoints;
								SupportUnitItemEntry newUnit = new SupportUnitItemEntry(this, supportUnit.MDUnit, m_aDeployedSupportUnitItems.Count, true, false, true);
								m_aDeployedSupportUnitItems.Add(newUnit);
								m_aSelectedSupportUnitItems.Add(newUnit);

								NuiManager.Instance.SendUpdate
								(
									(_factory) =>
									{
										UpdateDeployedSupportUnits(_factory);
										UpdateSupportUnits(_factory);
										newUnit.PlayFlyInAnimation(_factory, Name + ".lstSupportUnits");
									}
								);
							}
						}
						else if (!supportUnit.IsEnabled)
						{
							Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("SupportMenuWindowUnitNotAvailable"), "CodeRed");
						}
						else if (supportUnit.SupportPoints > m_ownPlayer.GetResourceCount(EResourceType.SupportPoints))
						{
							Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("SupportMenuWindowNotEnoughSupports"), "CodeRed");
						}
						else if (supportUnit.SupportPoints > AvailableSupportPoints)
						{
							Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("SupportMenuWindowNotEnoughSupportPointStorage"), "CodeRed");
						}
					}
					else
					{
						Application.Instance.MainUI.ShowFadingErrorText(GetErrorMessage(m_eSendSupportValidation), "CodeRed");
					}
				}
				else
				{
					// Remove unit from selection
					SupportUnitItemEntry selectedSupportUnit = m_aSelectedSupportUnitItems.FirstOrDefault(u => u.ElementNodeName == eventData.Tag);
					if (selectedSupportUnit != null)
					{
						selectedSupportUnit.UnitCount = selectedSupportUnit.UnitCount - 1;
						m_iCurrentSelectedSupportPoints = m_iCurrentSelectedSupportPoints - selectedSupportUnit.SupportPoints;

						m_SupportPoints.ValueDelta = m_SupportPoints.ValueDelta + selectedSupportUnit.SupportPoints;
						m_SupportPoints.StorageDelta = m_SupportPoints.StorageDelta + selectedSupportUnit.SupportPoints;

						if (selectedSupportUnit.UnitCount <= 0)
						{
							m_aDeployedSupportUnitItems.Remove(selectedSupportUnit);
							m_aSelectedSupportUnitItems.Remove(selectedSupportUnit);
							NuiManager.Instance.SendUpdate
							(
								(factory) =>
								{
									UpdateDeployedSupportUnits(factory);
									UpdateSupportUnits(factory);
								}
							);
						}
						else
						{
							NuiManager.Instance.SendUpdate
							(
								(factory) =>
								{
									selectedSupportUnit.UpdateUIElement(factory, Name + ".lstSupportUnits");
									UpdateSupportUnits(factory);
									selectedSupportUnit.PlayCountAnimation(factory, Name + ".lstSupportUnits");
								}
							);
						}
					}
					else
					{
						selectedSupportUnit = m_aDeployedSupportUnitItems.FirstOrDefault(u => u.ElementNodeName == eventData.Tag && u.IsDeployed);
						if (selectedSupportUnit != null)
						{
							m_CurrentSelectedSupportUnit = selectedSupportUnit;
							if (ViewType == View.EViewType.Base)
							{
								((BaseUI)UI).OpenScrapSupportConfirmationWindow(OnScrapUnitConfirmed);
							}
							else
							{
								((RegionUI)UI).OpenScrapSupportConfirmationWindow(OnScrapUnitConfirmed);
							}
						}
					}
				}
				UpdateWindow();
			}
			else if (_eventProperties.SourceName == "btnSendSupport")
			{
				SendSupport(false);
			}
			else if (_eventProperties.SourceName == "btnSendSupportRefill")
			{
				SendSupport(true);
			}
			else if (_eventProperties.SourcePath.Contains("SupportPoints"))
			{
				if (_eventProperties.SourceName == "btnStartProduction")
				{
					m_SupportPoints.StartProduction(() => { UpdateSendSupportEnabledState(); });
				}
				else if (_eventProperties.SourceName == "btnSpeedUp")
				{
					m_SupportPoints.FinishProduction(() => { UpdateWindow(); });
				}
			}
			else if (_eventProperties.SourceName == "btnSupportStrength")
			{
				if (ViewType == View.EViewType.Base)
				{
					long iBaseId = m_iCurrentTargetBaseId;
					SimulationShared.Combat.CombatSetup.ETargetType eType = CurrentBaseType;
					((BaseUI)UI).OpenSupporterListWindow(m_iCurrentTargetBaseId, CurrentBaseType, m_sWindowTitle, m_ownPlayer, m_targetPlayerState,
						() =>
						{
							Open(iBaseId, eType);
						}
					);
					Close();
				}
				else
				{
					VisEntity entity = m_VisEntity;
					((RegionUI)UI).OpenSupporterListWindow(m_iCurrentTargetBaseId, CurrentBaseType, m_sWindowTitle, m_ownPlayer, m_targetPlayerState,
						() =>
						{
							Open(entity);
						}
					);
					Close();
				}
			}
			else if (_eventProperties.SourceName == "btnOpenSupportStrengthTooltip")
			{
				string sTargetType = "";
				if (CurrentBaseType == SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase)
				{
					sTargetType = Localization.Translate("Base");
				}
				else if (m_eCamptype == SimulationShared.ECampType.Fort)
				{
					sTargetType = Localization.Translate("Fort");
				}
				else if (m_eCamptype == SimulationShared.ECampType.Outpost)
				{
					sTargetType = Localization.Translate("Outpost");
				}

				string title = Localization.Translate("SupportStrengthToolTipTitle");
				string body = Localization.TranslateFormat("SupportStrengthToolTipDescription", sTargetType);

				ButtonEventData eventData = (ButtonEventData)_eventProperties.Data;
				int iX = eventData.X - (int)(m_Rect.Center.X);
				int iY = eventData.Y - (int)(m_Rect.Center.Y);

				Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.Description, iX, iY, title, body, EBasicToolTipPosition.Bottom);
			}
			else if (_eventProperties.SourceName == "btnSupportCapacityTooltip")
			{
				string title = Localization.Translate("SupportMenuSupportCapacityToolTipTitle");
				string body = Localization.TranslateFormat("SupportMenuSupportCapacityToolTipDescription");

				ButtonEventData eventData = (ButtonEventData)_eventProperties.Data;
				int iX = eventData.X - (int)(m_Rect.Center.X);
				int iY = eventData.Y - (int)(m_Rect.Center.Y);

				Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.Description, iX, iY, title, body, EBasicToolTipPosition.Bottom);
			}
		}

		/// <summary>
		/// Explains why the disabled send button cannot be used. An empty selection gets a hint;
		/// otherwise the top validation error is shown, and nothing is shown when no flag is set.
		/// </summary>
		private void OnControlDisabledClicked(EventProperties _eventProperties)
		{
			if (Version.UseOldVersion)
			{
				OnControlDisabledClickedOld(_eventProperties);
				return;
			}

			if (_eventProperties.SourcePath.Contains("btnSendSupport"))
			{
				if (m_aSelectedSupportUnitItems.Count == 0)
				{
					Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("Please select support units to send"), "CodeRed");
				}
				else
				{
					string sErrorMsg = GetErrorMessage(m_eSendSupportValidation);
					if (!String.IsNullOrEmpty(sErrorMsg))
					{
						Application.Instance.MainUI.ShowFadingErrorText(sErrorMsg, "CodeRed");
					}
				}
			}
		}

		/// <summary>
		/// Same as OnControlDisabledClicked, but passes the error message on without checking it
		/// for empty.
		/// </summary>
		private void OnControlDisabledClickedOld(EventProperties _eventProperties)
		{
			if (_eventProperties.SourcePath.Contains("btnSendSupport"))
			{
				if (m_aSelectedSupportUnitItems.Count == 0)
				{
					Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("Please select support units to send"), "CodeRed");
				}
				else
				{
					Application.Instance.MainUI.ShowFadingErrorText(GetErrorMessage(m_eSendSupportValidation), "CodeRed");
				}
			}
		}

		private void OnSizeChanged(EventProperties _eventProperties)
		{
			// Only the window's own size event updates the rectangle used for tooltip placement.
			if(_eventProperties.SourceName == Name)
			{
				WindowSizeEventData eventData = (WindowSizeEventData)_eventProperties.Data;
				m_Rect = Matrix3x2.TransformRect(eventData.NodeToScreenMatrix, eventData.BoundingRectLocal);
			}
		}

		/// <summary>
		/// Applies a successful support-info result; results with a non-zero CommandResult are
		/// ignored. It stores free capacity, for example limit 100 - sent 70 = 30, and takes the
		/// server's target defense level. It then rebuilds the deployed rows, ends the loading view
		/// and refreshes everything, including the strength display.
		/// </summary>
		private void OnGetSupportInfo(GameStateServer.SupportInfoResult _supportResult)
		{
			if (_supportResult.CommandResult == 0)
			{
				m_CurrentSupportInfo = _supportResult;
				m_iAvailableSupportPoints = _supportResult.SupportLimit - _supportResult.SupportSent;
				m_iTargetDefenseBuildingLevel = _supportResult.TargetDefenseHQLevel;

				NuiManager.Instance.SendUpdate
				(
					(_factory) =>
					{
						// Rebuilding from the server list keeps the pending selection, which is
						// appended again.
						CreateDeployedSupportUnits(_factory, _supportResult.MySupportUnits);
						UpdateSupportUnits(_factory);
				
						SwitchProxy loadingGroup = _factory.Create<SwitchProxy>(Name + "@loadingGroup");
						loadingGroup.CurrentIndex = 1;

						foreach (SupportUnitItemEntry sue in m_aSupportUnitItems)
						{
							sue.PlayBlinkAnimation(_factory, Name + ".lstDefenseUnits");
						}
					}
				);
				UpdateWindow();
				UpdateSendSupportEnabledState();
				UpdateSupportStrength(_supportResult.SupportStrengthPercent);
			}
		}

		/// <summary>
		/// Clears the in-flight flag before applying the result so the buttons can enable again. On
		/// success it confirms and closes; on failure the window stays open.
		/// </summary>
		private void OnSendSupport(GameStateServer.SupportInfoResult _supportResult)
		{
			m_CommandSendSupport = null;
			OnGetSupportInfo(_supportResult);
			if (_supportResult.CommandResult == 0)
			{
				Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("SupportSentSuccessMessage"), "CodeWhite");
				Close();
			}
		}

		/// <summary>
		/// Storage production starts with the confirmed premium limit only after the server accepts
		/// the send.
		/// </summary>
		private void OnSendSupportRefill(GameStateServer.SupportInfoResult _supportResult, long _premiumSpendingLimit)
		{
			if (_supportResult.CommandResult == 0)
			{
				m_SupportPoints.StartProductionDirectly(_premiumSpendingLimit);
			}
			OnSendSupport(_supportResult);
		}

		/// <summary>
		/// Clears the in-flight flag and applies the returned support info, which rebuilds the
		/// deployed list.
		/// </summary>
		private void OnScrapSupport(GameStateServer.SupportInfoResult _supportResult)
		{
			m_CommandScrapSupport = null;
			OnGetSupportInfo(_supportResult);
		}

		/// <summary>
		/// Answer passed back by the scrap confirmation window.
		/// </summary>
		public enum EScrapCommand
		{
			Cancel = 0,
			ScrapAll,
			ScrapSingle
		}

		/// <summary>
		/// Cancel and any other value do nothing.
		/// </summary>
		private void OnScrapUnitConfirmed(EScrapCommand _scrapCommand)
		{
			switch (_scrapCommand)
			{
				case EScrapCommand.ScrapSingle:
					ScrapUnitConfirmed(m_CurrentSelectedSupportUnit);
					break;
				case EScrapCommand.ScrapAll:
					ScrapAllUnitsConfirmed();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Own resource or state changes can alter costs and point limits, so the whole window
		/// refreshes.
		/// </summary>
		private void OnOwnPlayerChanged(ChangeReason reason)
		{
			UpdateWindow();
		}

		/// <summary>
		/// Re-reads the under-attack flag for the current target type and closes if no target state
		/// is held. It then requests fresh support info and refreshes.
		/// </summary>
		private void OnTargetBaseChanged(ChangeReason reason)
		{
			if (CurrentBaseType == SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase)
			{
				if (m_targetBaseState != null)
				{
					m_bTargetUnderAttack = m_targetBaseState.IncomingAttackId > 0;
				}
				else
				{
					// After this Close, Clear has nulled both target states, so no support info is
					// requested below and UpdateWindow does nothing.
					Close();
				}
			}
			else
			{
				if (m_targetNPCBaseState != null)
				{
					m_bTargetUnderAttack = m_targetNPCBaseState.IncomingAttackId > 0;
				}
				else
				{
					Close();
				}
			}
			if (m_targetBaseState != null)
			{
				m_targetBaseState.GetSupportInfo(m_iCurrentTargetBaseId, (byte)CurrentBaseType, OnGetSupportInfo);
			}
			else if (m_targetNPCBaseState != null)
			{
				m_targetNPCBaseState.GetSupportInfo(m_iCurrentTargetBaseId, (byte)CurrentBaseType, OnGetSupportInfo);
			}
			UpdateWindow();
		}

		private void OnOwnBaseChanged(ChangeReason reason)
		{
			UpdateWindow();
		}

		/// <summary>
		/// Entity changes can switch the under-attack flag and re-request target state.
		/// </summary>
		private void OnStateUpdated(VisEntity _visEntity)
		{
			UpdateFromVisEntity();
			UpdateWindow();
		}

		/// <summary>
		/// Marks the target invalid, which is the top-priority error, so sending stays disabled for
		/// the rest of this opening.
		/// </summary>
		private void OnEntityDisposed(VisObject _visObject)
		{
			m_bTargetIsInvalid = true;
			UpdateSendSupportEnabledState();
			UpdateWindow();
		}

		private void OnPlayerChange(ChangeReason reason)
		{
			UpdateWindow();
		}

		/// <summary>
		/// Tells the achievement controller that this window is open while it is registered as a
		/// provider.
		/// </summary>
		GameStaticData.MDGuidedAchievementStepConditionUIWindowOpen Frontend.Achievements.StepConditions.IAchievementDataProviderUIWindowOpen.GetUIWindowOpen()
		{
			return new GameStaticData.MDGuidedAchievementStepConditionUIWindowOpen
			{
				UIWindow = GameStaticData.MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow.SupportMenuWinow
			};
		}

		/// <summary>
		/// Lets the support-point container advance its own per-frame state.
		/// </summary>
		public override void OnNextFrame(float _deltaTime)
		{
			base.OnNextFrame(_deltaTime);
			m_SupportPoints.OnNextFrame(_deltaTime);
		}

		/// <summary>
		/// While support points are producing, the unit entries and the refill cost are refreshed
		/// each UI tick, since both depend on the changing stock.
		/// </summary>
		public override void OnUIUpdateTick()
		{
			m_SupportPoints.OnUIUpdateTick();
			if (m_SupportPoints.IsProducing)
			{
				NuiManager.Instance.SendUpdate(UpdateSupportUnits);
				UpdateSendSupportRefillButton();
			}
		}

		/// <summary>
		/// The back button closes immediately, without deferring.
		/// </summary>
		void IBtnBackBehaviour.OnBtnBackPressed()
		{
			Close(false);
		}

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
