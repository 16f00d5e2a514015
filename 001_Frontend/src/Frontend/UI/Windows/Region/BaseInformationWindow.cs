/*
 * Shows a region popup for one player's base: the owner's name and alliance, player and alliance
 * rank, HQ level, a spinning base mesh tinted by the viewer's relation to the owner, and the
 * protection or HP boost state, plus buttons to travel there, message, share, invite or open
 * rankings. Opening by base id or player id clears the cached data, puts the proxies into a
 * loading state and asks GameStateAccess for fresh state. OnGetBasesState and OnGetPlayersState
 * each request the other record if it is still missing, and UpdateLayout runs once both are known
 * or a request returns null. The fields m_Base, m_Player and m_AllianceOfViewingPlayer are shared
 * by these callbacks, the click handlers and the per-tick protection timer. Child windows opened
 * from here get a close callback that reopens this window, and while Version.UseOldVersion is set
 * the open, click and proxy-setup paths go to the _Old variants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Util;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using Messenger.Shared;
using GameState;
using Frontend.Data;
using SimulationShared;
using Messenger;
using MessengerFrontend;
using GameStaticData;
using Frontend.Data.Rankings;
using Frontend.Helper;
using Frontend.UI.Util;
using Frontend.View;
using Frontend.DataExtensions;
using Time = Frontend.UI.Util.Time;

namespace Frontend.UI.Windows.Region
{
	using Messenger.Shared;

	/// <summary>
	/// Window that also tells the achievement controller which UI window is open and handles the
	/// hardware back button.
	/// </summary>
	public class BaseInformationWindow : Window<RegionUI>, IAchievementDataProviderUIWindowOpen, IBtnBackBehaviour
	{
		/// <summary>
		/// Grid cell of the shown base, set in OnGetBasesState and used by GoHere to switch to or
		/// focus the region view.
		/// </summary>
		private IntVector2						m_GridPosition;
		/// <summary>
		/// Cleared on every open. The window counts as loaded only when both this and m_Player are
		/// set (TargetDataReceived).
		/// </summary>
		private IBase							m_Base;
		private IPlayer							m_Player;
		/// <summary>
		/// Display name used in labels, messages and the context menu. For another player who is
		/// concealed it holds a localized placeholder instead of the real name.
		/// </summary>
		private string							m_sPlayerName;
		/// <summary>
		/// The viewing player's own alliance, looked up only when the viewer has an AllianceId
		/// above zero. It decides whether the invite button is offered.
		/// </summary>
		private IAlliance						m_AllianceOfViewingPlayer;
		/// <summary>
		/// When set, the window shows its back-button variant and calls this once on back, then
		/// clears it.
		/// </summary>
		private Action							m_BackBtnCallback;
		/// <summary>
		/// Base to reopen after a child window closes. It is recorded only when the window was
		/// opened without a back callback.
		/// </summary>
		private long							m_InitialBaseId;
		/// <summary>
		/// Lets the loaded group controllers be built once, on the first CreateWindowObjects. Later
		/// opens only put them back into loading state.
		/// </summary>
		private bool							m_bGroupControllersInitialised;
		/// <summary>
		/// Set when a fresh fetch for GoHere or ShareWindow finds no base, so that clicks on the
		/// now disabled buttons can explain why. Open resets it.
		/// </summary>
		private bool							m_bBaseNoLongerExists;
		/// <summary>
		/// Player id passed to OpenPlayerId, zeroed by Open. CreateWindowObjects uses it to pick
		/// the send-message variant before any data arrives.
		/// </summary>
		private long							m_playerId;

		/// <summary>
		/// These controllers are put into loading state when the window reopens, and UpdateLayout
		/// takes them out of it as data is filled in.
		/// </summary>
		private LoadedGroupController			m_lgPlayerName;
		private LoadedGroupController			m_lgPlayerRank;
		private LoadedGroupController			m_lgAllianceRank;
		private LoadedGroupController			m_lgAllianceButton;
		private LoadedGroupController			m_lgMesh;

		// The UI components that should NOT be accessible when FTUE is not complete. Components get enabled when corresponding FTUE values are complete.
		private Dictionary<string, EUIUnlockableComponents> m_dUnlockableButtons = new Dictionary<string, EUIUnlockableComponents>() 
		{
			{ "btnGoHere", EUIUnlockableComponents.PlayerInfoScreenButtonsExceptAlliance },
			{ "btnPlayerRankings", EUIUnlockableComponents.PlayerInfoScreenButtonsExceptAlliance },
			{ "btnShareWindow", EUIUnlockableComponents.PlayerInfoScreenButtonsExceptAlliance },
			{ "btnJoinCreate", EUIUnlockableComponents.AllianceInterface }
		};

		/// <summary>
		/// Binds the window to the same layout file that PreloadElements registers, so both paths
		/// must stay in step.
		/// </summary>
		public BaseInformationWindow(RegionUI _regionUI) : base(_regionUI, "GUI/Region/BaseInformationWindow.raw.nui", EWindowLayer.InformationWindow, "", true)
		{
		}

		/// <summary>
		/// Registers this window's layout template with the preload tracker ahead of the first
		/// open.
		/// </summary>
		public static void PreloadElements(PreloadTracker _tracker)
		{
			AddTemplate(_tracker, "GUI/Region/BaseInformationWindow.raw.nui", false);
		}

		/// <summary>
		/// Opens the window for a base id. A base id of zero or less skips the fetch, so the window
		/// stays in its loading state with only btnClose active.
		/// </summary>
		public void Open(long _baseId, Action _backButtonCallback = null)
		{
			if (Version.UseOldVersion)
			{
				Open_Old(_baseId, _backButtonCallback);
				return;
			}
			
			// reset
			m_playerId = 0;

			// Store IDs to re-open the windows.
			m_BackBtnCallback = _backButtonCallback;
			// A new open gives GoHere and ShareWindow a clean start after an earlier base was
			// reported missing.
			m_bBaseNoLongerExists = false;

			// If we have a valid Base ID:
			if (_baseId > 0)
			{
				// Store the initial Base ID only if we don't have access to a BackBtnCallback function.
				if (m_BackBtnCallback == null)
					m_InitialBaseId = _baseId;

				// Get the latest Base Data since we want to be able to re-open this window with fresh data. 
				GameStateAccess.GetBasesState(_baseId, false, OnGetBasesState);
			}

			// Generic operations for opening windows, which need to be performed after we know the desired Base ID. (master + sub-case)
			OnWindowOpen();
			// OnWindowOpen clears m_Base and m_Player before the window opens. The state callbacks
			// drop any result that arrives while IsOpen is false.
			base.Open(true);
			// Sets the same click handlers as OnWindowOpen again, registers the achievement
			// provider and refreshes the current achievement.
			ListenForEvent(true);
		}

		/// <summary>
		/// Opens the window starting from a player. OnGetPlayersState then fetches that player's
		/// MainBase, so both records load one after the other.
		/// </summary>
		public void OpenPlayerId(long _playerId, Action _backBtnCallback)
		{
			if (Version.UseOldVersion)
			{
				OpenPlayerId_Old(_playerId, _backBtnCallback);
				return;
			}
			
			// Store IDs to re-open the windows.
			m_BackBtnCallback = _backBtnCallback;
			// Stored before OnWindowOpen so that CreateWindowObjects shows send-message variant 1
			// right away when the id is the viewer's own.
			m_playerId = _playerId;

			// Get the latest Base Data since we want to be able to re-open this window with fresh data. 
			GameStateAccess.GetPlayersState(_playerId, false, OnGetPlayersState);

			// Generic operations for opening windows, which need to be performed after we know the desired Base ID. (master + sub-case)
			OnWindowOpen();
			base.Open(true);
			ListenForEvent(true);
		}

		/// <summary>
		/// Shows a counter-attack camp with its attacker name and level without fetching any state.
		/// Because OnWindowOpen is not called, the buttons only act if m_Base and m_Player are
		/// still set from an earlier open; otherwise only btnClose works.
		/// </summary>
		public void OpenCounterAttack(string _sDisplayNameAttacker, int _iLevel)
		{
			// Builds the group controllers on first use, because the update below writes through
			// m_lgPlayerName.
			CreateWindowObjects();

			NuiManager.Instance.SendUpdate(factory =>
			{
				SwitchProxy		swt = factory.Create<SwitchProxy>(string.Format("{0}@swtBaseFound", Name));
				// Index 2 on both switches selects the counter-attack layout of the found-state
				// and title areas.
				swt.CurrentIndex = 2;

				swt = factory.Create<SwitchProxy>(string.Format("{0}@swtTitle", Name));
				swt.CurrentIndex = 2;

				LabelProxy		lbl = factory.Create<LabelProxy>(string.Format("{0}@lblRegimeAllianceName", Name));
				lbl.Text = _sDisplayNameAttacker;

				lbl = factory.Create<LabelProxy>(string.Format("{0}@lblTechLevel", Name));
				lbl.Text = _iLevel.ToString();

				m_lgPlayerName.SetText(Localization.TranslateFormat("Counter attack title text", new object[] { _sDisplayNameAttacker }), factory);

				MeshProxy		msh = factory.Create<MeshProxy>(string.Format("{0}@mshBaseInformationAsset", Name));
				// The camp mesh is looked up at level 0, and below it is coloured as an enemy
				// alliance whatever the viewer's relations are.
				MDMeshInfo		meshSpin = ((MDRegionObjectBase)MDMain.Instance.Region.Objects.GetByKey(ERegionObjectType.CounterAttackCamp)).GetUIMesh(0, EAssetType.None);

				// Without a file name the mesh keeps the empty paths that CreateWindowObjects set.
				if (meshSpin != null && !string.IsNullOrWhiteSpace(meshSpin.FileName))
				{
					msh.Path = meshSpin.FileName;
					msh.EffectSetPath = meshSpin.EffectSet;
					msh.FactionColor = NUIColors.ConvertAssetTypeToColor(EAssetType.EnemyAlliance);

					// A skeleton and the idle animation are only set when the mesh has a skeleton
					// file.
					if (!string.IsNullOrEmpty(meshSpin.SkeletonFileName))
					{
						msh.SkeletonPath = meshSpin.SkeletonFileName;
						msh.Animation = "idle_v00";
					}
				}
			});

			// Registered here by hand, because this path skips OnWindowOpen, which would otherwise
			// do it.
			BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
			base.Open(true);
			ListenForEvent(true);
		}

		/// <summary>
		/// Undoes the open in reverse order. Navigation to another window passes false; the close
		/// button keeps the default deferred close.
		/// </summary>
		public void Close(bool _bDeferred = true)
		{
			OnWindowClose();
			ListenForEvent(false);
			base.Close(_bDeferred);
		}

		/// <summary>
		/// Counts down the timed newbie protection once per UI tick. For example, with
		/// ProtectionEndStep 1100 and current step 1000, the 100 steps go to GetSecondsForSteps and
		/// the label shows that time. When no positive seconds remain, UpdateProtectedTimer hands
		/// over to the full label update, and from the next step on the condition here fails, so
		/// ticking stops.
		/// </summary>
		public override void OnUIUpdateTick()
		{
			long		currentServerStep = DataManager.GetCurrentServerStep();

			// Ticks only for the timed newbie protection (ProtectionEndStep still ahead and
			// IsProtected false). Level-based protection has no countdown. The difference in
			// server steps is converted to seconds.
			if (m_Base != null && m_Player != null && m_Base.ProtectionEndStep >= currentServerStep && !m_Base.IsProtected)
			{
				// Base has no HP Boost but it is newbie protected so update the timer.
				NuiManager.Instance.SendUpdate(factory => UpdateProtectedTimer(DataManager.GetSecondsForSteps(m_Base.ProtectionEndStep - currentServerStep), factory));
			}
		}

		/// <summary>
		/// Returns every proxy to the state it has before any data arrives. The old-version check
		/// runs inside the update so that CreateWindowObjects_Old can use the same factory.
		/// </summary>
		private void CreateWindowObjects()
		{
			NuiManager.Instance.SendUpdate(factory =>
			{
				if (Version.UseOldVersion)
				{
					CreateWindowObjects_Old(factory);
					return;
				}
				
				// Fetch proxies from NUI.
				SwitchProxy swtHpBoostOrProtection = factory.Create<SwitchProxy>(Name + "@swtHPBoostOrProtection");
				SwitchProxy swtBackButton = factory.Create<SwitchProxy>(Name + "@swtBackButton");
				ButtonProxy btnGoHere = factory.Create<ButtonProxy>(Name + "@btnGoHere");
				ButtonProxy btnSendMessage = factory.Create<ButtonProxy>(Name + "@btnSendMessage");
				ButtonProxy btnShareWindow = factory.Create<ButtonProxy>(Name + "@btnShareWindow");
				SwitchProxy	swtTitle = factory.Create<SwitchProxy>(Name + "@swtTitle");
				SwitchProxy	swtBaseFound = factory.Create<SwitchProxy>(Name + "@swtBaseFound");
				MeshProxy	mshSpin = factory.Create<MeshProxy>(Name + "@mshBaseInformationAsset");
				
				// Code to deal with NUI Proxies. No real need to refactor.
				if (!m_bGroupControllersInitialised)
				{
					// First call only: wraps the title, ranks, alliance button and mesh groups so
					// they can switch between loading and loaded.
					m_lgPlayerName = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Label, factory, Name + "@winPopup.lgTitle", Name + "@winPopup.lblTitle");
					m_lgPlayerRank = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Label, factory, Name + "@lgPlayerRank", null);
					m_lgAllianceRank = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Label, factory, Name + "@lgAllianceRank", Name + "@lblAllianceRank");
					m_lgAllianceButton = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Custom, factory, Name + "@lgAllianceButton", null);
					m_lgMesh = new LoadedGroupController (LoadedGroupController.ELoadedGroupControllerType.Custom, factory, Name + "@lgMesh", null);
					m_bGroupControllersInitialised = true;
				}
				else
				{
					// On later opens the groups show loading again, so the last base's data is not
					// shown until UpdateLayout replaces it.
					m_lgPlayerName.ShowLoadingState(true, factory);
					m_lgPlayerRank.ShowLoadingState(true, factory);
					m_lgAllianceRank.ShowLoadingState(true, factory);
					m_lgAllianceButton.ShowLoadingState(true, factory);
					m_lgMesh.ShowLoadingState(true, factory);
				}

				// Code that relates to NUI behaviour in the window only. No real need to refactor.
				
				swtTitle.CurrentIndex = 2;
				swtHpBoostOrProtection.CurrentIndex = 2;
				// Variant 1 shows the back button only when there is a callback to return to.
				swtBackButton.CurrentIndex = m_BackBtnCallback != null ? 1 : 0;
				// Action buttons stay disabled until UpdateLayout has both records.
				// TryCheckUIUnlocks may disable some of them again for FTUE.
				btnGoHere.Enabled = false;
				btnSendMessage.Enabled = false;
				btnShareWindow.Enabled = false;
				swtBaseFound.CurrentIndex = 0;

				// Clears the model so the earlier base's mesh is not shown while the new one
				// loads.
				mshSpin.Path = "";
				mshSpin.SkeletonPath = "";
				mshSpin.EffectSetPath = "";
				mshSpin.Animation = "";

				SwitchProxy swtSendMessageBtn = factory.Create<SwitchProxy>(string.Format("{0}@swtBtnSendMessageVisible", Name));
				// Variant 1 only when opened by player id for the viewer's own id. Open sets
				// m_playerId to zero, so it always gets variant 0 here.
				swtSendMessageBtn.CurrentIndex = (m_playerId > 0 && DataManager.OwnPlayer.PlayerId == m_playerId) ? 1 : 0;
			});
		}

		/// <summary>
		/// Issued as its own update. OnWindowOpen disables the button when the player cannot join
		/// or create an alliance, and OnWindowClose always enables it again.
		/// </summary>
		private void SetBtnJoinCreateAllianceEnabled(bool _bEnabled)
		{
			NuiManager.Instance.SendUpdate(factory =>
			{
				ButtonProxy	btn = factory.Create<ButtonProxy>(string.Format("{0}@btnJoinCreate", Name));
				btn.Enabled = _bEnabled;
			});
		}

		/// <summary>
		/// Variant 1 of the switch is the protection panel. Once no positive seconds remain, the
		/// full label logic picks the right panel instead.
		/// </summary>
		private void UpdateProtectedTimer(long _secondsProtected, ProxyFactory _factory)
		{
			SwitchProxy swtHpBoostOrProtection = _factory.Create<SwitchProxy>(Name + "@swtHPBoostOrProtection");
			
			// If the player is still protected, show the information button and set the timer label.
			if (_secondsProtected > 0)
			{
				swtHpBoostOrProtection.CurrentIndex = 1;
			
				LabelProxy lblInfo = _factory.Create<LabelProxy>(Name + "@lblProtection");
				lblInfo.Text = Localization.TranslateFormat("ProtectedFromAttacksForX", new object[] { Time.FormatSeconds(_secondsProtected, false, false) });
			}
			else 
			{
				UpdateHPBoostOrProtectionLabels(_factory);
			}
		}
		
		/// <summary>
		/// Picks one panel in this order: level-based protection, timed protection, a positive HP
		/// boost, then nothing (variant 2). The boost is sampled at the current server step.
		/// </summary>
		private void UpdateHPBoostOrProtectionLabels(ProxyFactory _factory)
		{
			if (m_Base != null)
			{
				long	serverStepNow = DataManager.GetCurrentServerStep();
				double	boost = m_Base.GetDefenseBoostInfo().GetValue(serverStepNow);
				SwitchProxy	swtHpBoostOrProtection = _factory.Create<SwitchProxy>(Name + "@swtHPBoostOrProtection");

				if (m_Base.IsProtected)
				{
					swtHpBoostOrProtection.CurrentIndex = 1;

					LabelProxy		lblInfo = _factory.Create<LabelProxy>(Name + "@lblProtection");
					// The level shown comes from the global ProtectionEndLevel in master data, not
					// from the base.
					lblInfo.Text = Localization.TranslateFormat("ProtectedFromAttacksUntilLevel", new object[] { MDMain.Instance.Base.ProtectionEndLevel });
				}
				else if (m_Base.ProtectionEndStep > serverStepNow)
				{
					swtHpBoostOrProtection.CurrentIndex = 1;

					LabelProxy		lblInfo = _factory.Create<LabelProxy>(Name + "@lblProtection");
					lblInfo.Text = Localization.TranslateFormat("ProtectedFromAttacksForX", new object[] { Time.FormatSeconds(DataManager.GetSecondsForSteps(m_Base.ProtectionEndStep - serverStepNow), false, false) });
				}
				else if (boost > 0)
				{
					SwitchProxy		swtDecliningBoost = _factory.Create<SwitchProxy>(Name + "@swtDecliningBoost");
					LabelProxy		lblHpBoost = _factory.Create<LabelProxy>(Name + ".grpHPBoost@lblHPBoost");

					swtHpBoostOrProtection.CurrentIndex = 0;
					// The boost is rounded for display, so a value of 12.6 shows as 13.
					lblHpBoost.Text = Localization.TranslateFormat("PlusXHPBoost", new object[] { Numbers.Format(boost, Numbers.ERoundingMode.Round) });

					// Shows the floor the boost declines to. For example, a boost of 40 with
					// DefenseBoostMin 10 shows "10%" in variant 0. When the minimum is not below
					// the current boost, variant 1 hides the decline hint.
					if (m_Base.DefenseBoostMin < boost)
					{
						LabelProxy	lblDeclining = _factory.Create<LabelProxy>(Name + ".swtDecliningBoost@lblDecliningBoost");
						swtDecliningBoost.CurrentIndex = 0;					
						lblDeclining.Text = string.Format("{0}%", Numbers.Format(m_Base.DefenseBoostMin, Numbers.ERoundingMode.Round));
					}
					else
					{
						swtDecliningBoost.CurrentIndex = 1;
					}
				}
				else
				{
					// No protection and no boost, so variant 2 hides both panels.
					swtHpBoostOrProtection.CurrentIndex = 2;
				}
			}
		}

		/// <summary>
		/// Fills the window from m_Base and m_Player, or shows the not-found view when either is
		/// still null after a callback. It ends by reapplying FTUE locks.
		/// </summary>
		private void UpdateLayout()
		{
			if (m_Base != null && m_Player != null) // Base and player info
			{
				// NPC is only a starting value; every branch below overwrites it.
				EAssetType	factionType = EAssetType.NPC;

				if (m_Player.PlayerId == DataManager.OwnPlayer.PlayerId)
				{
					factionType = EAssetType.Player1;
				}
				else if (DataManager.OwnPlayer.AllianceId > 0 && DataManager.OwnPlayer.AllianceId == m_Player.AllianceId)
				{
					// The check that the viewer's AllianceId is above zero stops two unallied
					// players, both with id 0, from counting as allies.
					factionType = EAssetType.Alliance1;
				}
				else
				{
					factionType = EAssetType.Player2;

					if (m_Player.AllianceId > 0)
					{
						IAlliance	ownAlliance = DataManager.OwnPlayer.GetAlliance();

						// Alliance2 stays when the viewer has no alliance object or the relation
						// is none of the three handled cases.
						factionType = EAssetType.Alliance2;

						if (ownAlliance != null)
						{
							switch (ownAlliance.GetAllianceRelation(m_Player.AllianceId))
							{
							case EAllianceRelation.Allied:
								factionType = EAssetType.AlliedAlliance;
								break;
							case EAllianceRelation.Enemy:
								factionType = EAssetType.EnemyAlliance;
								break;
							case EAllianceRelation.NAP:
								factionType = EAssetType.NAP;
								break;
							}
						}
					}
				}

				// Local copy read by the deferred update lambda.
				EAssetType	assetTypeForFaction = factionType;
				
				NuiManager.Instance.SendUpdate(factory =>
				{
					m_lgMesh.ShowLoadingState(false, factory);

					// Fetch proxies from NUI.
					MeshProxy mshSpin = factory.Create<MeshProxy>(Name + "@mshBaseInformationAsset");
					// The base mesh is chosen by the owner's HQ level, so its look follows
					// PlayerHqLevel.
					MDMeshInfo	mesh = ((MDRegionObjectBase)MDMain.Instance.Region.Objects.GetByKey(ERegionObjectType.PlayerBase)).GetUIMesh(m_Base.PlayerHqLevel, EAssetType.None);

					// Code that relates to the UI windows only.
					if (mesh != null && !string.IsNullOrWhiteSpace(mesh.FileName))
					{
						mshSpin.Path = mesh.FileName;
						mshSpin.EffectSetPath = mesh.EffectSet;
						mshSpin.FactionColor = NUIColors.ConvertAssetTypeToColor(assetTypeForFaction);
	
						if (!string.IsNullOrEmpty(mesh.SkeletonFileName))
						{
							mshSpin.SkeletonPath = mesh.SkeletonFileName;
							mshSpin.Animation = "idle_v00";
						}
					}

					// Set player and alliance info
					if (m_Player.AllianceId > 0)
					{
						// Title becomes "name of alliance" when the owner is in an alliance.
						m_lgPlayerName.SetText(Localization.TranslateFormat("XofY", new object[] { m_sPlayerName, m_Player.AllianceName }), factory);
					}
					else
					{
						m_lgPlayerName.SetText(m_sPlayerName, factory);
					}
					
					SwitchProxy swtPlayerContextVisible = factory.Create<SwitchProxy>(string.Format("{0}@swtPlayerContextVisible", Name));
					// Context menu variant 0 for other players, 1 for the viewer's own base.
					swtPlayerContextVisible.CurrentIndex = DataManager.OwnPlayer.PlayerId != m_Player.PlayerId ? 0 : 1;

					m_lgPlayerRank.ShowLoadingState(false, factory);
					
					LabelProxy lblPlayerRank = factory.Create<LabelProxy>(Name + "@lblPlayerRankings");
					lblPlayerRank.Text = Numbers.Format(m_Player.Rank);
					m_lgAllianceButton.ShowLoadingState(false, factory);
					
					// Variant 0 shows the alliance rank; variant 1 is used when the owner has no
					// alliance.
					SwitchProxy swtAllianceRank = factory.Create<SwitchProxy>(string.Format("{0}@swtAllianceRank", Name));
					if (m_Player.AllianceId > 0)
					{
						swtAllianceRank.CurrentIndex = 0;
						m_lgAllianceRank.SetText(Numbers.Format(m_Player.AllianceRank), factory);
					}
					else
					{
						swtAllianceRank.CurrentIndex = 1;
					}
					
					// Alliance area variants: 1 shows the owner's alliance name, 0 is the viewer's
					// own base without an alliance, 2 offers an invite, and 3 offers nothing.
					SwitchProxy swtAllianceButton = factory.Create<SwitchProxy>(Name + "@swtAllianceButton");
					if (m_Player.AllianceId > 0)
					{
						swtAllianceButton.CurrentIndex = 1;
						
						if (m_Player.AllianceName != null)
						{
							LabelProxy lblAllianceName = factory.Create<LabelProxy>(Name + "@lblAllianceName");
							lblAllianceName.Text = m_Player.AllianceName;
						}
						
					}
					else if (m_Player.PlayerId == DataManager.OwnPlayer.PlayerId)
					{
						swtAllianceButton.CurrentIndex = 0;
					}
					else if (m_AllianceOfViewingPlayer != null)
					{
						IAllianceMember allViewPlayerMember = null;
						// The invite variant is the default. It is downgraded below when the
						// viewer's role cannot invite.
						swtAllianceButton.CurrentIndex = 2;

						foreach (IAllianceMember member in m_AllianceOfViewingPlayer.AllMembers)
						{
							if (member.PlayerId == DataManager.OwnPlayer.PlayerId)
							{
								allViewPlayerMember = member;
								break;
							}
						}
						
						// Only members who are not officers or leaders lose the invite. If the
						// viewer is not found in the member list, the button is still enabled.
						if (allViewPlayerMember != null && (EAllianceRole)allViewPlayerMember.Role != EAllianceRole.Officer && (EAllianceRole)allViewPlayerMember.Role != EAllianceRole.Leader)
						{
							swtAllianceButton.CurrentIndex = 3;
						}
						else
						{
							ButtonProxy btnInviteToAlliance = factory.Create<ButtonProxy>(Name + "@btnInviteToAlliance");
							btnInviteToAlliance.Enabled = true;
							// Issues a separate update to reset the invite spinner to its idle
							// variant.
							SetInviteLoadingState(false);
						}
					}
					else
					{
						swtAllianceButton.CurrentIndex = 3;
					}
					
					m_lgAllianceButton.ShowLoadingState(false, factory);
					
					// Create proxies only
					ButtonProxy btnSendMessage = factory.Create<ButtonProxy>(Name + "@btnSendMessage");
					// A player cannot message themselves, so the button is disabled on their own
					// base.
					btnSendMessage.Enabled = !(DataManager.OwnPlayer.PlayerId == m_Player.PlayerId);

					SwitchProxy	swtSendMessageButton = factory.Create<SwitchProxy>(string.Format("{0}@swtBtnSendMessageVisible", Name));
					swtSendMessageButton.CurrentIndex = (DataManager.OwnPlayer.PlayerId != m_Player.PlayerId) ? 0 : 1;

					SwitchProxy swtBaseFound = factory.Create<SwitchProxy>(Name + "@swtBaseFound");
					swtBaseFound.CurrentIndex = 0;
					
					ButtonProxy btnShareWindow = factory.Create<ButtonProxy>(Name + "@btnShareWindow");
					btnShareWindow.Enabled = true;

					ButtonProxy btnGoHere = factory.Create<ButtonProxy>(Name + "@btnGoHere");
					// Travel is blocked during an outgoing attack; OnControlDisabledClicked tells
					// the player why.
					btnGoHere.Enabled = !DataManager.OwnPlayer.HasOutgoingAttack();
					
					LabelProxy lblTechLevel = factory.Create<LabelProxy>(Name + "@lblTechLevel");
					lblTechLevel.Text = m_Base.PlayerHqLevel.ToString();
					
					// Update first correctly with this call, since it doesn't involve tooltips:
					UpdateHPBoostOrProtectionLabels(factory);
				});
			}
			else // No longer available
			{
				NuiManager.Instance.SendUpdate(factory =>
                {
					// Reached when a fetch returned null or the viewer's OwnPlayer was missing, so
					// the window reports that the base is gone.
					SwitchProxy swtBaseFound = factory.Create<SwitchProxy>(Name + "@swtBaseFound");
					swtBaseFound.CurrentIndex = 1;
                    m_lgPlayerName.SetText(Localization.Translate("BaseNotFoundTitle"), factory);

					SwitchProxy swtTitle = factory.Create<SwitchProxy>(Name + "@swtTitle");
					swtTitle.SetCurrentIndexByChildName("grpTitle");
                });
			}

			// Runs after the layout update is issued, so FTUE locks override the Enabled values
			// set above.
			TryCheckUIUnlocks();
		}

		/// <summary>
		/// Only while FTUE is incomplete: each mapped button is enabled exactly when its component
		/// is unlocked. This is read from DataManager rather than from NUI's lock state.
		/// </summary>
		private void TryCheckUIUnlocks()
		{
			if (IsOpen && DataManager.OwnPlayer != null && !DataManager.OwnPlayer.HasFTUECompleted())
			{
                NuiManager.Instance.SendUpdate(factory =>
                {
                    ButtonProxy buttonProxy;

                    // Go through all components that can be locked and check if they are unlocked. Enable or disable accordingly.
                    // Use instead of NUI's IsLocked, since NUI uses its own state whereas all other platforms use DataManager.
                    foreach (KeyValuePair<string, EUIUnlockableComponents> componentData in m_dUnlockableButtons)
                    {
                        // Checked again for each entry inside the update before touching
                        // OwnPlayer.
                        if (IsOpen && DataManager.OwnPlayer != null)
                        {
                            buttonProxy = factory.Create<ButtonProxy>(Name + "@" + componentData.Key);
                            buttonProxy.Enabled = DataManager.OwnPlayer.HasFTUEComponentUnlocked(componentData.Value);
                        }
                    }

                    // Alliance Interface section:
                    // Disable/enable join/create button but keep its template ID
                    buttonProxy = factory.Create<ButtonProxy>(Name + "@btnJoinCreate");
                    // Overrides the value the loop gave btnJoinCreate, using the alliance-feature
                    // unlock instead.
                    buttonProxy.Enabled = DataManager.OwnPlayer.HasAllianceFeatureUnlocked();
                });
            }
		}

		/// <summary>
		/// Shared setup for the open paths. Clearing the cached records makes the callbacks fetch
		/// the missing half again instead of reusing the last base or player.
		/// </summary>
		private void OnWindowOpen()
		{
			m_Base = null;
			m_Player = null;
			m_AllianceOfViewingPlayer = null;

			// Join/create stays disabled for players who cannot join or create an alliance.
			// OnWindowClose enables it again.
			if (!DataManager.OwnPlayer.CanJoinOrCreateAlliance())
			{
				SetBtnJoinCreateAllianceEnabled(false);
			}

			CreateWindowObjects();
			EventHandlers[EventType.ControlClicked] = OnButtonClicked;
			EventHandlers[EventType.ControlDisabledClicked] = OnControlDisabledClicked;

			// Tutorial:
			AchievementController.Instance.RegisterDataProvider(this);
			// The provider is registered before the achievement refresh so the refresh can see
			// this window.
			AchievementController.Instance.UpdateCurrentAchievement(false);
			BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
		}

		/// <summary>
		/// Mirror of OnWindowOpen. The join/create button is enabled again whatever state it was
		/// left in.
		/// </summary>
		private void OnWindowClose()
		{
			SetBtnJoinCreateAllianceEnabled(true);
			EventHandlers[EventType.ControlClicked] = null;
			EventHandlers[EventType.ControlDisabledClicked] = null;
			
			// Tutorial:
			AchievementController.Instance.DeregisterDataProvider(this);
			AchievementController.Instance.UpdateCurrentAchievement(false);
			BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
		}

		/// <summary>
		/// Stores the fetched base and either fetches its owner or, once the owner is known, lays
		/// out. A null result lays out at once with m_Base still null, which shows the not-found
		/// view.
		/// </summary>
		private void OnGetBasesState(IBase _baseData)
		{
			if (IsOpen)
			{
				bool	bCallUpdateLayout = false;

				if (_baseData != null)
				{
					m_Base = _baseData;

					// The base position is truncated to a grid cell for GoHere.
					m_GridPosition = new IntVector2((int)_baseData.Position);
					
					// Owner not loaded yet: the layout waits for OnGetPlayersState, which sees
					// m_Base is set and lays out then.
					if (m_Player == null)
					{
						GameStateAccess.GetPlayersState(_baseData.PlayerId, false, OnGetPlayersState);
					}
					else
					{
						bCallUpdateLayout = true;
					}
				}
				else
				{
					bCallUpdateLayout = true;
				}
				
				if (bCallUpdateLayout)
					UpdateLayout();
			}
		}

		/// <summary>
		/// Counterpart of OnGetBasesState for the player record. When m_Base is still null it
		/// fetches the player's MainBase, recording that id as m_InitialBaseId when there is no
		/// back callback; otherwise it lays out. It also records a WatchedPlayerInfo interaction
		/// with the messenger.
		/// </summary>
		private void OnGetPlayersState(IPlayer _playerData)
		{
			if (IsOpen)
			{
				bool	bCallUpdateLayout = false;

				if (_playerData != null && DataManager.OwnPlayer != null)
				{
					m_Player = _playerData;
					// The real name is kept for the viewer's own base even when concealed.
					m_sPlayerName = m_Player.Name;

					if (m_Player.PlayerId != DataManager.OwnPlayer.PlayerId)
					{
						if (m_Player.IsConcealed)
						{
							m_sPlayerName = Localization.Translate("Concealed Newbie Name");
						}
					}
					
					// Tutorial:
					AchievementController.Instance.UpdateCurrentAchievement(false);
					
					// Server side and local recently interacted with:
					Application.Instance.Messenger.AddRecentInteraction(m_Player.PlayerId, EInteractionType.WatchedPlayerInfo);
					
					// Get alliance info:
					if (DataManager.OwnPlayer.AllianceId > 0)
					{
						// Needed by UpdateLayout and the invite click to check role and member
						// count.
						m_AllianceOfViewingPlayer = DataManager.World.GetAlliances(DataManager.OwnPlayer.AllianceId);
					}
					
					// Player coordinates are listed in Player information so just request data asynchronously, then update layout.
					if (m_Base == null)
					{
						// Existing base coordinates are replaced by local browsing view coordinates
						long baseId = _playerData.MainBase;
						
						// Store the initial Base ID only if we don't have access to a BackBtnCallback function.
						if (m_BackBtnCallback == null)
							m_InitialBaseId = baseId;
						
						// Just to be sure we are always getting latest Base Data since we want to be able to re-open this window with fresh data. 
						GameStateAccess.GetBasesState(baseId, false, OnGetBasesState);
					}
					else
					{
						bCallUpdateLayout = true;
					}
				}
				else
				{
					// A missing player, or a missing OwnPlayer, shows the not-found view.
					bCallUpdateLayout = true;
				}
				
				if (bCallUpdateLayout)
					UpdateLayout();
			}
		}

		/// <summary>
		/// Same as the btnBack click. The window closes first because the callback may open another
		/// window, and the callback is cleared so it runs only once.
		/// </summary>
		void IBtnBackBehaviour.OnBtnBackPressed()
		{
			Close(false);
			
			if (m_BackBtnCallback != null)
			{
				m_BackBtnCallback();
				m_BackBtnCallback = null;
			}
		}

		/// <summary>
		/// Routes button clicks by control name. Most actions close this window before opening
		/// another, passing a close callback that reopens it.
		/// </summary>
		private void OnButtonClicked(EventProperties _eventProperties)
		{
			if (Version.UseOldVersion)
			{
				OnButtonClicked_Old(_eventProperties);
				return;
			}
			
			// Until both base and player have loaded, every button except btnClose is ignored.
			if (!TargetDataReceived() && _eventProperties.SourceName != "btnClose")
				return;

			MainUI	mainUI = Application.Instance.MainUI;

			switch (_eventProperties.SourceName)
			{
				case "btnClose":
					Close();
					break;

				case "btnBack":
					// Its Definitely not an X button:
					Close(false);

					// Go back if we have a function to do so.
					if (m_BackBtnCallback != null)
					{
						m_BackBtnCallback();
						m_BackBtnCallback = null;
					}
					break;

				// OnJoinCreateWindowClose reopens this window on the current base once the
				// alliance window closes.
				case "btnJoinCreate":
					if (m_Base != null)
					{
						Close(false);
						mainUI.OpenAllianceJoinCreateWindow(OnJoinCreateWindowClose);
					}
					break;

				case "btnOpenAlliance":
					if (m_Player != null && m_Base != null)
					{
						if (m_Player.AllianceId > 0)
						{
							Close(false);
							mainUI.OpenAllianceInformationWindow(m_Player.AllianceId, OnAllianceInformationWindowClose);
						}
					}
					break;

				case "btnInviteToAlliance":
					// Invites only below the member limit. For example, with a limit of 50, an
					// alliance of 50 members gets the "full" error instead.
					if (m_AllianceOfViewingPlayer != null)
					{
						int allianceMemberCount = m_AllianceOfViewingPlayer.AllMembers.Count();

						if (allianceMemberCount < MDMain.Instance.Globals.AllianceMemberLimit)
						{
							SetInviteLoadingState(true);
							AllianceExtensions.InviteToAlliance(m_Player.PlayerId, OnInviteToAlliance);
						}
						else
						{
							Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("Alliance_CannotInviteAllianceFull"), "CodeRed");
						}
					}
					break;

				case "btnSendMessage":
					Close(false);
					Application.Instance.Messenger.OpenPlayerConversation(m_Player.PlayerId, m_sPlayerName);
					break;

				case "btnGoHere":
						// The base is fetched again so that GoHere acts on current data, such as
						// ghost status.
						GameStateAccess.GetBasesState(m_Base.Id, false, GoHere);
					break;

				case "btnShareWindow":
					GameStateAccess.GetBasesState(m_Base.Id, false, ShareWindow);
					break;

				case "btnHPBoostInfo":
					// The current boost and its minimum are rounded to whole numbers for the
					// tooltip, for example 12.6 becomes 13.
					if (m_Base != null)
						mainUI.OpenHPBoostToolTip((int)Math.Round(m_Base.GetDefenseBoostInfo().GetValue(DataManager.GetCurrentServerStep())), (int)Math.Round(m_Base.DefenseBoostMin), true);
					break;

				case "btnProtectionInfo":
					if (m_Base != null)
						mainUI.OpenProtectionTooltip(m_Base.IsProtected, m_Base.ProtectionEndStep, true);
					break;

				case "btnPlayerRankings":
					Close(false);
					// Passes 0 when no player is loaded.
					mainUI.OpenRankingsWindow(ERankingType.Player, m_Player != null ? m_Player.PlayerId : 0, OnRankingsWindowClose);
					break;

				case "btnAllianceRankings":
					Close(false);
					mainUI.OpenRankingsWindow(ERankingType.Alliance, m_Player != null ? m_Player.AllianceId : 0, OnRankingsWindowClose);
				break;

				case "btnPlayerContext":
					if (m_Player != null)
					{
						// Handle custom context menus:
						ButtonEventData eventData = (ButtonEventData)_eventProperties.Data;
						// The context menu opens at the click position, offering friend and ignore
						// actions for that player.
						int xPos = eventData.X;
						int yPos = eventData.Y;

						List<EMessengerContextAction> messengerContexts = null;
						messengerContexts = Application.Instance.Messenger.GetFriendIgnoreContextEntries(m_Player.PlayerId);
						
						Application.Instance.Messenger.OpenContextMenu(m_sPlayerName, m_Player.PlayerId, xPos, yPos, EContextPosition.TopLeft, messengerContexts, Application.Instance.Messenger.ParseContextMenuAction);
					}
					break;
			}
		}

		/// <summary>
		/// Explains why a disabled control was clicked. FTUE-locked buttons get the generic
		/// not-unlocked message and nothing else.
		/// </summary>
		private void OnControlDisabledClicked(EventProperties _eventProperties)
		{
			if (!DataManager.OwnPlayer.HasFTUECompleted())
			{
				EUIUnlockableComponents	unlockedComponent = EUIUnlockableComponents.None;
				
				// See if the right component based on the name is unlocked. If from the correct list, but unlocked state is false, error that it's hidden by FTUE.
				if (m_dUnlockableButtons.TryGetValue(_eventProperties.SourceName, out unlockedComponent) 
				    && !DataManager.OwnPlayer.HasFTUEComponentUnlocked(unlockedComponent))
				{
					Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("FTUEErrorNotUnlocked"), "CodeRed");
					return;
				}
			}
			
			switch (_eventProperties.SourceName)
			{
			case "btnGoHere":
				// Travel disabled because of an attack takes priority over the missing-base
				// message.
				if (DataManager.OwnPlayer.HasOutgoingAttack())
				{
					Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("CannotGoHereBecauseAttacking"), "CodeRed");
				}
				else if (m_bBaseNoLongerExists)
				{
					Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("GoHereFailedBaseNotFound"), "CodeRed");
				}
				break;

			case "btnShareWindow":
				if (m_bBaseNoLongerExists)
				{
					Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("ShareWindowFailedBecauseTargetDestroyed"), "CodeRed");
				}
				break;

			case "btnJoinCreate":
				// Every disabled join/create click gets this message.
				Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("Error: Cannot join or create alliance in combat mode"), "CodeRed");
				break;
			}
		}

		/// <summary>
		/// Reopens on the current base without a back callback, which also makes that base the new
		/// m_InitialBaseId.
		/// </summary>
		private void OnJoinCreateWindowClose()
		{
			Open(m_Base.Id);
		}

		/// <summary>
		/// The alliance membership flag is ignored. Without a back callback the window returns to
		/// the base it was first opened on; otherwise to the current base.
		/// </summary>
		private void OnAllianceInformationWindowClose(bool bIsPlayerInAlliance)
		{
			if (m_BackBtnCallback == null)
			{
				Open(m_InitialBaseId, null);
				return;
			}

			Open(m_Base.Id);
		}

		/// <summary>
		/// Shared error handling runs first, then the spinner is reset. Only on success is the
		/// invite button disabled and a confirmation shown.
		/// </summary>
		private void OnInviteToAlliance(ESimulationErrorCode _simResult)
		{
			ErrorHandling.OnInviteToAlliance(_simResult);
			SetInviteLoadingState(false);
			
			if (_simResult == ESimulationErrorCode.Success)
			{
				Application.Instance.MainUI.ShowFadingErrorText(Localization.TranslateFormat("AlliancePlayerInvited", new object[]{m_sPlayerName}), "CodeWhite");
				
				NuiManager.Instance.SendUpdate(factory =>
				{
					ButtonProxy btnInviteToAlliance = factory.Create<ButtonProxy>(Name + "@btnInviteToAlliance");
					btnInviteToAlliance.Enabled = false;
				});
			}
		}

		/// <summary>
		/// Variant 1 shows the spinner and starts its animation. Clearing the loading state does
		/// not re-enable the invite button.
		/// </summary>
		private void SetInviteLoadingState(bool _bLoading)
		{
			NuiManager.Instance.SendUpdate(factory =>
			{
				SwitchProxy swtInviteLoading = factory.Create<SwitchProxy>(Name + "@swtInviteLoading");
				swtInviteLoading.CurrentIndex = _bLoading ? 1 : 0;

				if (_bLoading)
				{
					AnimationProxy aniInviteLoading = factory.Create<AnimationProxy>(Name + "@aniInviteLoading");
					ButtonProxy btnInviteToAlliance = factory.Create<ButtonProxy>(Name + "@btnInviteToAlliance");
					
					aniInviteLoading.CurrentState = new AnimationProxy.State() { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom0Begin };
					btnInviteToAlliance.Enabled = false;
				}
			});
		}

		/// <summary>
		/// Travels to the freshly fetched base. A ghosted base shows an error; during an outgoing
		/// attack nothing happens. Otherwise it switches to or focuses the region view at
		/// m_GridPosition and closes this window, the combat report and both rankings windows.
		/// </summary>
		private void GoHere(IBase	_baseData)
		{
			if (_baseData != null)
			{
				if (_baseData.IsGhost)
				{
					Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("GoHereFailedBaseGhosted"), "CodeRed");
				}
				else if (!DataManager.OwnPlayer.HasOutgoingAttack()) // This check needs to be here, since you can't call FocusGridPosition if you're space-building and trying to go to an enemy base to attack.
				{
					Application data = Application.Instance;

					if (data.CurrentViewType != EViewType.Region)
					{
						Application.Instance.SwitchToView(EViewType.Region, new RegionViewParameter(m_GridPosition, true));
					}
					else
					{
						UI.View.FocusGridPosition(m_GridPosition, true);
					}
					Close();
					data.MainUI.CombatReportWindow.Close();
					data.MainUI.CloseRankingsWindow(ERankingType.Player);
					data.MainUI.CloseRankingsWindow(ERankingType.Alliance);
				}
			}
			else
			{
				// Marks the base as gone so later clicks on the disabled buttons explain why.
				m_bBaseNoLongerExists = true;
				
				NuiManager.Instance.SendUpdate(factory =>
                {
					ButtonProxy btnGoHere = factory.Create<ButtonProxy>(Name + "@btnGoHere");
					ButtonProxy btnShareWindow = factory.Create<ButtonProxy>(Name + "@btnShareWindow");
					btnGoHere.Enabled = false;
					btnShareWindow.Enabled = false;
                });

				Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("GoHereFailedBaseNotFound"), "CodeRed");
			}
		}

		/// <summary>
		/// Lets the player pick a chat channel and posts a link to the base there; a channel id of
		/// zero or less sends nothing. The link uses m_Base.Id, the same id this base record was
		/// fetched with.
		/// </summary>
		private void ShareWindow(IBase	_baseData)
		{
			if (_baseData != null && _baseData.Id > 0)
			{

				Application.Instance.Messenger.OpenChannelSelection(_channelId => 
				{
					if (_channelId > 0)
					{
						DataManager.GameStateCommand(be => DataManager.GameStateChannel.BeginCreateLinkMessagePlayerBase(_channelId, m_Base.Id, be, null), (ae) => 
						{
							ESimulationErrorCode	simResult = (ESimulationErrorCode)DataManager.GameStateChannel.EndCreateLinkMessagePlayerBase(ae);
							
							// Only InvalidArguments gets its own message here; other results are
							// not reported.
							if (simResult == ESimulationErrorCode.InvalidArguments)
							{
								Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("SharedLinkErrorPlayerInvalid"), "CodeRed");
							}
						});
						
						Close();
					}
				});
			}
			else
			{
				// The base no longer exists (null or id of zero or less), so travel and share are
				// disabled together.
				m_bBaseNoLongerExists = true;

				NuiManager.Instance.SendUpdate(factory =>
                {
					ButtonProxy btnShareWindow = factory.Create<ButtonProxy>(Name + "@btnShareWindow");
					ButtonProxy btnGoHere = factory.Create<ButtonProxy>(Name + "@btnGoHere");
					btnShareWindow.Enabled = false;
					btnGoHere.Enabled = false;
                });
			
				Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("ShareWindowFailedBecauseTargetDestroyed"), "CodeRed");
			}
		}

		/// <summary>
		/// Switches the click handlers and the achievement provider on or off together, then
		/// refreshes the current achievement either way.
		/// </summary>
		private void ListenForEvent(bool _bListen)
		{
			if (_bListen)
			{
				EventHandlers[EventType.ControlClicked] = OnButtonClicked;
				EventHandlers[EventType.ControlDisabledClicked] = OnControlDisabledClicked;
				AchievementController.Instance.RegisterDataProvider(this);
			}
			else
			{
				EventHandlers[EventType.ControlClicked] = null;
				EventHandlers[EventType.ControlDisabledClicked] = null;
				AchievementController.Instance.DeregisterDataProvider(this);
			}

			AchievementController.Instance.UpdateCurrentAchievement(false);
		}

		/// <summary>
		/// True once both halves of the async load have arrived.
		/// </summary>
		private bool TargetDataReceived()
		{
			return m_Base != null && m_Player != null;
		}

		/// <summary>
		/// Same reopen rule as OnAllianceInformationWindowClose.
		/// </summary>
		private void OnRankingsWindowClose()
		{
			if (m_BackBtnCallback == null)
				Open (m_InitialBaseId);
			else
				Open(m_Base.Id);
		}

		// IAchievementDataProvider interface function.
		MDGuidedAchievementStepConditionUIWindowOpen IAchievementDataProviderUIWindowOpen.GetUIWindowOpen()
		{
			// Reports MeWindow when no player is loaded or the base is the viewer's own. For other
			// players UIWindow keeps its default value.
			MDGuidedAchievementStepConditionUIWindowOpen returnData = new MDGuidedAchievementStepConditionUIWindowOpen();
			
			if (m_Player == null)
			{
				returnData.UIWindow = MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow.MeWindow;
			}
			else if (m_Player.PlayerId == DataManager.OwnPlayer.PlayerId)
			{
				returnData.UIWindow = MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow.MeWindow;
			}
			
			return returnData;
		}

		/// <summary>
		/// Same flow as Open, except that m_playerId is left as it was.
		/// </summary>
		public void Open_Old(long _baseId, Action _backButtonCallback = null)
		{
			m_BackBtnCallback = _backButtonCallback;
			m_bBaseNoLongerExists = false;

			if (_baseId > 0)
			{
				if (m_BackBtnCallback == null)
					m_InitialBaseId = _baseId;

				GameStateAccess.GetBasesState(_baseId, false, OnGetBasesState);
			}

			OnWindowOpen();
			base.Open(true);
			ListenForEvent(true);
		}

		/// <summary>
		/// Same flow as OpenPlayerId, except that the player id is not stored in m_playerId.
		/// </summary>
		public void OpenPlayerId_Old(long _playerId, Action _backBtnCallback)
		{
			m_BackBtnCallback = _backBtnCallback;

			GameStateAccess.GetPlayersState(_playerId, false, OnGetPlayersState);

			OnWindowOpen();
			base.Open(true);
			ListenForEvent(true);
		}

		/// <summary>
		/// Same routing as OnButtonClicked. The gate at the top already guarantees that m_Base is
		/// set for the HP boost tooltip.
		/// </summary>
		private void OnButtonClicked_Old(EventProperties _eventProperties)
		{
			if (!TargetDataReceived() && _eventProperties.SourceName != "btnClose")
				return;

			MainUI	mainUI = Application.Instance.MainUI;

			switch (_eventProperties.SourceName)
			{
				case "btnClose":
					Close();
					break;

				case "btnBack":
					Close(false);

					if (m_BackBtnCallback != null)
					{
						m_BackBtnCallback();
						m_BackBtnCallback = null;
					}
					break;

				case "btnJoinCreate":
					if (m_Base != null)
					{
						Close(false);
						mainUI.OpenAllianceJoinCreateWindow(OnJoinCreateWindowClose);
					}
					break;

				case "btnOpenAlliance":
					if (m_Player != null && m_Base != null && m_Player.AllianceId > 0)
					{
						Close(false);
						mainUI.OpenAllianceInformationWindow(m_Player.AllianceId, OnAllianceInformationWindowClose);
					}
					break;

				case "btnInviteToAlliance":
					if (m_AllianceOfViewingPlayer != null)
					{
						int allianceMemberCount = m_AllianceOfViewingPlayer.AllMembers.Count();

						if (allianceMemberCount < MDMain.Instance.Globals.AllianceMemberLimit)
						{
							SetInviteLoadingState(true);
							AllianceExtensions.InviteToAlliance(m_Player.PlayerId, OnInviteToAlliance);
						}
						else
						{
							Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("Alliance_CannotInviteAllianceFull"), "CodeRed");
						}
					}
					break;

				case "btnSendMessage":
					Close(false);
					Application.Instance.Messenger.OpenPlayerConversation(m_Player.PlayerId, m_sPlayerName);
					break;

				case "btnGoHere":
					GameStateAccess.GetBasesState(m_Base.Id, false, GoHere);
					break;

				case "btnShareWindow":
					GameStateAccess.GetBasesState(m_Base.Id, false, ShareWindow);
					break;

				case "btnHPBoostInfo":
					mainUI.OpenHPBoostToolTip((int)Math.Round(m_Base.GetDefenseBoostInfo().GetValue(DataManager.GetCurrentServerStep())), (int)Math.Round(m_Base.DefenseBoostMin), true);
					break;

				case "btnProtectionInfo":
					if (m_Base != null)
						mainUI.OpenProtectionTooltip(m_Base.IsProtected, m_Base.ProtectionEndStep, true);
					break;

				case "btnPlayerRankings":
					Close(false);
					mainUI.OpenRankingsWindow(ERankingType.Player, m_Player != null ? m_Player.PlayerId : 0, OnRankingsWindowClose);
					break;

				case "btnAllianceRankings":
					Close(false);
					mainUI.OpenRankingsWindow(ERankingType.Alliance, m_Player != null ? m_Player.AllianceId : 0, OnRankingsWindowClose);
					break;

				case "btnPlayerContext":
					if (m_Player != null)
					{
						ButtonEventData eventData = (ButtonEventData)_eventProperties.Data;
						int xPos = eventData.X;
						int yPos = eventData.Y;

						List<EMessengerContextAction> messengerContexts = Application.Instance.Messenger.GetFriendIgnoreContextEntries(m_Player.PlayerId);

						Application.Instance.Messenger.OpenContextMenu(m_sPlayerName, m_Player.PlayerId, xPos, yPos, EContextPosition.TopLeft, messengerContexts, Application.Instance.Messenger.ParseContextMenuAction);
					}
					break;
			}
		}

		/// <summary>
		/// Runs inside the caller's update and resets the same proxies as CreateWindowObjects, but
		/// always uses send-message variant 0.
		/// </summary>
		private void CreateWindowObjects_Old(ProxyFactory factory)
		{
			SwitchProxy swtHpBoostOrProtection = factory.Create<SwitchProxy>(Name + "@swtHPBoostOrProtection");
			SwitchProxy swtBackButton = factory.Create<SwitchProxy>(Name + "@swtBackButton");
			ButtonProxy btnGoHere = factory.Create<ButtonProxy>(Name + "@btnGoHere");
			ButtonProxy btnSendMessage = factory.Create<ButtonProxy>(Name + "@btnSendMessage");
			ButtonProxy btnShareWindow = factory.Create<ButtonProxy>(Name + "@btnShareWindow");
			SwitchProxy	swtTitle = factory.Create<SwitchProxy>(Name + "@swtTitle");
			SwitchProxy	swtBaseFound = factory.Create<SwitchProxy>(Name + "@swtBaseFound");
			MeshProxy	mshSpin = factory.Create<MeshProxy>(Name + "@mshBaseInformationAsset");

			if (!m_bGroupControllersInitialised)
			{
				m_lgPlayerName = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Label, factory, Name + "@winPopup.lgTitle", Name + "@winPopup.lblTitle");
				m_lgPlayerRank = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Label, factory, Name + "@lgPlayerRank", null);
				m_lgAllianceRank = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Label, factory, Name + "@lgAllianceRank", Name + "@lblAllianceRank");
				m_lgAllianceButton = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Custom, factory, Name + "@lgAllianceButton", null);
				m_lgMesh = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Custom, factory, Name + "@lgMesh", null);
				m_bGroupControllersInitialised = true;
			}
			else
			{
				m_lgPlayerName.ShowLoadingState(true, factory);
				m_lgPlayerRank.ShowLoadingState(true, factory);
				m_lgAllianceRank.ShowLoadingState(true, factory);
				m_lgAllianceButton.ShowLoadingState(true, factory);
				m_lgMesh.ShowLoadingState(true, factory);
			}

			swtTitle.CurrentIndex = 2;
			swtHpBoostOrProtection.CurrentIndex = 2;
			swtBackButton.CurrentIndex = m_BackBtnCallback != null ? 1 : 0;
			btnGoHere.Enabled = false;
			btnSendMessage.Enabled = false;
			btnShareWindow.Enabled = false;
			swtBaseFound.CurrentIndex = 0;

			mshSpin.Path = "";
			mshSpin.SkeletonPath = "";
			mshSpin.EffectSetPath = "";
			mshSpin.Animation = "";

			SwitchProxy swtSendMessageBtn = factory.Create<SwitchProxy>(string.Format("{0}@swtBtnSendMessageVisible", Name));
			swtSendMessageBtn.CurrentIndex = 0;
		}

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
