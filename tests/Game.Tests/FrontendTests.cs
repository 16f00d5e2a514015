using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Frontend;
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;
using Frontend.Helper;
using Frontend.UI.Windows;
using GameStaticData;
using Xunit;

namespace Game.Tests
{
	[Collection(StaticStateCollection.Name)]
	public class FrontendTests
	{
		private class BackWindow : IBtnBackBehaviour
		{
			public List<string> Log;
			public string Name;

			public void OnBtnBackPressed()
			{
				Log.Add(Name);
				BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
			}
		}

		// The back button goes to the window opened last; a window registered again moves to the top;
		// with none left the button is not consumed.
		[Fact]
		public void BackButtonGoesToTheLastRegisteredWindow()
		{
			var log = new List<string>();
			var a = new BackWindow { Log = log, Name = "a" };
			var b = new BackWindow { Log = log, Name = "b" };
			var ctrl = BtnBackController.Instance;
			ctrl.RegisterBtnBackBehaviourWindow(a);
			ctrl.RegisterBtnBackBehaviourWindow(b);
			ctrl.RegisterBtnBackBehaviourWindow(a);

			Assert.True(ctrl.HandleBtnBack(null));
			Assert.True(ctrl.HandleBtnBack(null));
			Assert.False(ctrl.HandleBtnBack(null));
			Assert.Equal(new[] { "a", "b" }, log);
		}

		// A building confirmation that needs no window (here an unknown building id, which builds at once) does
		// not take the back button: a later back press is not consumed and answers the build no second time.
		[Fact]
		public void BuildingConfirmationThatNeverOpensLeavesTheBackButton()
		{
			MDMain md = MDMain.Instance;
			MDMain.Instance = LoadMasterData();
			var window = (Frontend.UI.Windows.Base.BuildingCreateConfirmationWindow)System.Runtime.CompilerServices.RuntimeHelpers
				.GetUninitializedObject(typeof(Frontend.UI.Windows.Base.BuildingCreateConfirmationWindow));
			typeof(Window<Frontend.UI.BaseUI>).GetField("m_NUIWindow", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(window, new Magma.NUI.Window());
			var answers = new List<bool>();
			try
			{
				window.Open(-1, (bool _result, long _premium) => answers.Add(_result));
				Assert.False(BtnBackController.Instance.HandleBtnBack(null));
				Assert.Equal(new[] { true }, answers);
			}
			finally
			{
				BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(window);
				MDMain.Instance = md;
			}
		}

		// The messenger takes the back button once slid in (the end of the slide-in, after its channel selection
		// closes), and keeps it through a touch, whose CloseAnyOpenToolTip closes the messenger's context menu.
		[Fact]
		public void SlidInMessengerKeepsTheBackButton()
		{
			var app = (Application)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Application));
			var queue = new Queue<System.Action>();
			typeof(Application).GetField("m_ActionQueue", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(app, queue);
			FieldInfo instance = typeof(Application).GetField("m_Instance", BindingFlags.NonPublic | BindingFlags.Static);
			var messenger = new MessengerFrontend.MessengerWindow();
			typeof(MessengerFrontend.MessengerWindow).GetField("m_bMessengerSlidingIn", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(messenger, true);
			instance.SetValue(null, app);
			try
			{
				messenger.OnNextFrame(0.25f);
				while (queue.Count > 0)
					queue.Dequeue()();
				messenger.MessengerContextMenuClose();
				Assert.True(BtnBackController.Instance.HandleBtnBack(null));
			}
			finally
			{
				instance.SetValue(null, null);
				BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(messenger);
			}
		}

		// The account-link conflict's dialog cannot be closed (AccountLinking opens it so): the back button
		// leaves it up, still holding the back button, until the player chooses.
		[Fact]
		public void BackButtonLeavesTheNonCloseableAccountLinkDialogUp()
		{
			var dialog = (Frontend.UI.Windows.AccountLinking.AccountLinkConfirmationWindow)System.Runtime.CompilerServices.RuntimeHelpers
				.GetUninitializedObject(typeof(Frontend.UI.Windows.AccountLinking.AccountLinkConfirmationWindow));
			var answers = new List<bool>();
			typeof(Frontend.UI.Windows.AccountLinking.AccountLinkConfirmationWindow).GetField("m_Context", BindingFlags.NonPublic | BindingFlags.Instance)
				.SetValue(dialog, new Frontend.UI.Windows.AccountLinking.AccountLinkConfirmationContext(answers.Add, "Link device?", "", "Confirm link", "Decline link", false));
			var ctrl = BtnBackController.Instance;
			ctrl.RegisterBtnBackBehaviourWindow(dialog);
			try
			{
				Assert.True(ctrl.HandleBtnBack(null));
				Assert.True(ctrl.HandleBtnBack(null));
				Assert.Empty(answers);
			}
			finally
			{
				ctrl.DeregisterBtnBackBehaviourWindow(dialog);
			}
		}

		// A hardware keyboard's 1 (Android key code 8) reaches the game as the digit, not as key data 0x08,
		// which the back button controller and the views take for the back button.
		[Fact]
		public void HardwareDigitKeyIsNotTheBackButton()
		{
			var keyboard = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(SyraLin.Input.Android.Keyboard));
			var data = new List<int>();
			SyraLin.Input.EventHandler handler = e => { if (e.Source == SyraLin.Input.InputType.Keyboard) data.Add(e.Data); };
			SyraLin.Input.InputManager.OnEvent += handler;
			try
			{
				typeof(SyraLin.Input.Android.Keyboard).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(keyboard, new object[] { Android.Views.Keycode.Num1, new Android.Views.KeyEvent(Android.Views.KeyEventActions.Up, Android.Views.Keycode.Num1) });
				SyraLin.Input.InputManager.DispatchAll();
				Assert.Equal(new[] { (int)'1' }, data);
			}
			finally
			{
				SyraLin.Input.InputManager.OnEvent -= handler;
			}
		}

		// A sort button tapped in the alliance's POI list before its first overview arrived is kept for that
		// result, as the window's sort does for later ones.
		[Fact]
		public void POIListSortTappedBeforeTheOverviewIsKept()
		{
			var list = (Frontend.UI.Windows.Alliance.AlliancePOIListWindow)System.Runtime.CompilerServices.RuntimeHelpers
				.GetUninitializedObject(typeof(Frontend.UI.Windows.Alliance.AlliancePOIListWindow));
			typeof(Frontend.UI.Windows.Alliance.AlliancePOIListWindow).GetMethod("OnButtonClicked", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(list, new object[] { new Magma.NUI.Events.EventProperties { SourceName = "btnSortByName", SourcePath = "AlliancePOIListWindow.btnSortByName" } });
			Assert.Equal("Name", typeof(Frontend.UI.Windows.Alliance.AlliancePOIListWindow)
				.GetField("m_eCurrentSortBy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list).ToString());
		}

		// The cheat console's load of a pasted report dump: clipboard text that is no dump loads nothing
		// instead of throwing out of the tap.
		[Fact]
		public void PastedTextThatIsNoReportDumpLoadsNothing()
		{
			var cheats = (CheatWindow)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(CheatWindow));
			typeof(CheatWindow).GetField("m_sReportDump", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cheats, "hello world");
			typeof(CheatWindow).GetMethod("TabMiscOnButtonClicked", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(cheats, new object[] { new Magma.NUI.Events.EventProperties { SourceName = "btnLoadReportDump", SourcePath = "CheatWindow.btnLoadReportDump" } });
		}

		// IntroView opens its system message again on every UI tick while the state lasts (no network: the
		// retry message); the message's close gives the input flags back as they were before it, not forced on.
		[Fact]
		public void SystemMessageOpenedEachTickGivesTheInputBackOnClose()
		{
			var app = (Application)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Application));
			typeof(Application).GetField("m_NUIManager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(app, Magma.NUI.NuiManager.Instance);
			FieldInfo instance = typeof(Application).GetField("m_Instance", BindingFlags.NonPublic | BindingFlags.Static);
			var window = (SystemMessageWindow<Frontend.UI.IntroUI>)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(SystemMessageWindow<Frontend.UI.IntroUI>));
			typeof(Window<Frontend.UI.IntroUI>).GetField("m_NUIWindow", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(window, new Magma.NUI.Window());
			instance.SetValue(null, app);
			try
			{
				for (int tick = 0; tick < 2; tick++)
					window.Open("SystemMessageNoNetworkTitle", "SystemMessageNoNetworkMessage", "SystemMessageNoNetworkButton", (bool _reload) => { });
				Assert.True(app.InputEventsEnabled);
				window.Close();
				Assert.False(app.InputEventsEnabled);
				Assert.False(app.NUIInputEventsEnabled);
			}
			finally
			{
				instance.SetValue(null, null);
				Magma.NUI.NuiManager.Reset();
			}
		}

		private class ViewTypeProvider : IAchievementDataProviderCurrentViewType
		{
			public MDGuidedAchievementStepConditionCurrentViewType.EViewType ViewType;

			public MDGuidedAchievementStepConditionCurrentViewType GetCurrentViewType()
			{
				return new MDGuidedAchievementStepConditionCurrentViewType { ViewType = ViewType };
			}
		}

		// A step whose completion condition is "current view is Region" completes once the registered
		// data provider reports the region view.
		[Fact]
		public void AchievementStepCompletesFromItsDataProvider()
		{
			var group = new MDGuidedAchievementStepConditionGroup();
			group.Steps.Add(new MDGuidedAchievementStepConditionCurrentViewType { ViewType = MDGuidedAchievementStepConditionCurrentViewType.EViewType.Region });
			var mdStep = new MDGuidedAchievementStep();
			mdStep.StepCompletionConditions.Add(group);
			var step = new AchievementStep(mdStep, null);
			var provider = new ViewTypeProvider { ViewType = MDGuidedAchievementStepConditionCurrentViewType.EViewType.Base };
			AchievementController.Instance.RegisterDataProvider(provider);
			try
			{
				bool bAsync;
				Assert.False(step.CheckCompletedContitionsTrue(out bAsync));
				provider.ViewType = MDGuidedAchievementStepConditionCurrentViewType.EViewType.Region;
				Assert.True(step.CheckCompletedContitionsTrue(out bAsync));
				Assert.False(bAsync);
			}
			finally
			{
				AchievementController.Instance.DeregisterDataProvider(provider);
			}
		}

		private class BuildingStateProvider : IAchievementDataProviderBaseBuildingConstructionState
		{
			public MDGuidedAchievementStepConditionBaseBuildingConstructionState GetBaseBuildingConstructionState()
			{
				return new MDGuidedAchievementStepConditionBaseBuildingConstructionState { MDBuildingId = 9001, Level = 1 };
			}
		}

		// A step asking for at most one building of a kind stays open while the base holds two: the
		// whole count is compared, not the count after the first building.
		[Fact]
		public void AtMostOneBuildingStepStaysOpenWithTwo()
		{
			var group = new MDGuidedAchievementStepConditionGroup();
			group.Steps.Add(new MDGuidedAchievementStepConditionBaseBuildingConstructionState { MDBuildingId = 9001,
				Selection = MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingSelection.Amount,
				AmountComparisonType = ENumericComparisonType.LessOrEqual, Amount = 1 });
			var mdStep = new MDGuidedAchievementStep();
			mdStep.StepCompletionConditions.Add(group);
			var step = new AchievementStep(mdStep, null);
			var first = new BuildingStateProvider();
			var second = new BuildingStateProvider();
			AchievementController.Instance.RegisterDataProvider(first);
			try
			{
				bool bAsync;
				Assert.True(step.CheckCompletedContitionsTrue(out bAsync));
				AchievementController.Instance.RegisterDataProvider(second);
				Assert.False(step.CheckCompletedContitionsTrue(out bAsync));
			}
			finally
			{
				AchievementController.Instance.DeregisterDataProvider(first);
				AchievementController.Instance.DeregisterDataProvider(second);
			}
		}

		// A guide left with its reward flag by a failed collect opens a step of another achievement
		// with no reward: that step shows no reward.
		[Fact]
		public void GuideStepOfAnotherAchievementTakesItsOwnRewardFlag()
		{
			var app = (Application)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Application));
			var ui = (Frontend.UI.MainUI)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Frontend.UI.MainUI));
			typeof(Frontend.UI.MainUI).GetField("m_MainWindow", BindingFlags.NonPublic | BindingFlags.Instance)
				.SetValue(ui, System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Frontend.UI.Windows.Main.MainWindow)));
			typeof(Application).GetField("m_MainUI", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(app, ui);
			FieldInfo instance = typeof(Application).GetField("m_Instance", BindingFlags.NonPublic | BindingFlags.Static);
			FieldInfo ownPlayer = typeof(Frontend.Data.DataManager).GetField("s_OwnPlayer", BindingFlags.NonPublic | BindingFlags.Static);
			var guide = (Frontend.UI.Windows.Achievements.AchievementGuideWindow)System.Runtime.CompilerServices.RuntimeHelpers
				.GetUninitializedObject(typeof(Frontend.UI.Windows.Achievements.AchievementGuideWindow));
			FieldInfo reward = typeof(Frontend.UI.Windows.Achievements.AchievementGuideWindow).GetField("m_bCollectReward", BindingFlags.NonPublic | BindingFlags.Instance);
			reward.SetValue(guide, true);
			typeof(Frontend.UI.Windows.Achievements.AchievementGuideWindow).GetField("m_CurrentAchievement", BindingFlags.NonPublic | BindingFlags.Instance)
				.SetValue(guide, EAchievement.TutUpgradeBase);
			MDMain.Instance = new MDMain { Achievements = new MDCollection<EAchievement, MDAchievement>() };
			MDMain.Instance.Achievements.Add(new MDAchievement { Id = EAchievement.TutCounterAttacks1, Reward = new MDResourceAmount { Id = EResourceType.Premium, Amount = 10 } });
			FieldInfo texts = typeof(SyraLin.Localization.Localization).GetField("m_TagTable", BindingFlags.NonPublic | BindingFlags.Static);
			instance.SetValue(null, app);
			ownPlayer.SetValue(null, new GameState.Shadow.Player().ClientObject);
			texts.SetValue(null, new Dictionary<string, string>());
			try
			{
				guide.Open(new AchievementStep(new MDGuidedAchievementStep(), new GuidedAchievement(new MDGuidedAchievement { Id = EAchievement.TutCounterAttacks1 }, null)), false);
				Assert.False((bool)reward.GetValue(guide));
			}
			finally
			{
				AchievementController.Instance.DeregisterDataProvider(guide);
				texts.SetValue(null, null);
				ownPlayer.SetValue(null, null);
				instance.SetValue(null, null);
				Magma.NUI.NuiManager.Reset();
			}
		}

		// An update that inserts an item into the player (ItemsInserted, then the item's MDItemId and
		// Amount) puts it into the player's items, as the inventory lists them.
		[Fact]
		public void ItemInsertedByAnUpdateIsAmongThePlayersItems()
		{
			var stream = new MemoryStream();
			var w = new BinaryWriter(stream);
			w.Write(551536201u); w.Write(7);          // ItemsInserted, id 7
			w.Write(1684556507u); w.Write(3);         // MDItemId
			w.Write(2299360628u); w.Write(2);         // Amount
			w.Write(0u); w.Write(0u);
			stream.Position = 0;

			var shadow = new GameState.Shadow.Player();
			typeof(GameState.Shadow.Player).GetMethod("ParseUpdateData", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(shadow, new object[] { new BinaryReader(stream), new HashSet<SyraLin.Network.ISync>() });

			GameState.IItem item = Assert.Single(((GameState.IPlayer)shadow.ClientObject).AllItems);
			Assert.Equal(3, item.MDItemId);
			Assert.Equal(2, item.Amount);
		}

		// A restart (build switch) drops the own base of the run, so the next login waits for its own
		// base (OnboardStep.WaitForBaseData) instead of completing on the old one.
		[Fact]
		public void SwitchDropsTheOwnBaseOfTheRun()
		{
			Assert.True(VersionManager.SwitchToVersion(VersionManager.GetSupportedVersions()[1]));
			typeof(Frontend.Data.DataManager).GetField("s_OwnBase", BindingFlags.NonPublic | BindingFlags.Static)
				.SetValue(null, new GameState.Shadow.Base().ClientObject);
			Assert.NotNull(Frontend.Data.DataManager.OwnPrimaryBase);

			Assert.True(VersionManager.SwitchToVersion(VersionManager.GetSupportedVersions()[1]));
			Assert.Null(Frontend.Data.DataManager.OwnPrimaryBase);
		}

		// ResearchUpgradeWindow reads every card's Grind cost without a check: each research level of the
		// shipped master data's units has one, or opening the research window throws.
		[Fact]
		public void EveryUnitResearchLevelCostsGrind()
		{
			foreach (MDUnit unit in LoadMasterData().Units)
				foreach (MDUnitLevelData level in unit.LevelInformation)
					Assert.NotNull(level.ResearchResourceRequirements.GetByKey(EResourceType.GrindResource));
		}

		// A sound load cancelled while it waits in the queue (a sound node disposed before its turn) has
		// unloaded its sample data when its turn comes; the loads queued after it still finish.
		[Fact]
		public void SoundLoadCancelledInTheQueueLetsTheNextLoadFinish()
		{
			FMOD.Studio.System system;
			FMOD.Studio.System.create(out system);
			system.initialize(128, FMOD.Studio.INITFLAGS.NORMAL, FMOD.INITFLAGS.NORMAL, System.IntPtr.Zero);
			System.Guid a = System.Guid.NewGuid(), b = System.Guid.NewGuid(), c = System.Guid.NewGuid();
			FMOD.Studio.Bank bank;
			system.loadBankMemory(System.Text.Encoding.UTF8.GetBytes(a + " event:/a\n" + b + " event:/b\n" + c + " event:/c\n"), FMOD.Studio.LOAD_BANK_FLAGS.NORMAL, out bank);
			var provider = new SyraLin.Sound.EventProvider(system);
			var loaded = new System.Threading.ManualResetEventSlim();
			// The queue's lock held here keeps the first load active until b is queued and cancelled.
			lock (typeof(SyraLin.Sound.EventProvider).GetField("s_QueueLock", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
			{
				provider.Load(new SyraLin.Sound.Identifier("a", a));
				SyraLin.Sound.EventProvider.Handle handle = provider.Load(new SyraLin.Sound.Identifier("b", b), _success => { });
				Assert.True(provider.Cancel(ref handle));
			}
			provider.Load(new SyraLin.Sound.Identifier("c", c), _success => loaded.Set());
			Assert.True(loaded.Wait(5000));
			system.release();
		}

		private class ScoutedUnit : GameState.INPCUnit
		{
			public long Id { get { return 1; } }
			public int MDUnitId { get; set; }
			public int Position { get { return 0; } }
			public short UpgradeLevel { get { return 2; } }
			public double HitpointRatio { get { return 1; } }
			public event SyraLin.Network.Change OnChange { add { } remove { } }
		}

		// The VisBuilding of a scouted defence unit that no building of MDMain.Instance lists.
		private static Frontend.View.Base.VisEntities.VisBuilding UnlistedUnitBuilding()
		{
			MDUnit unit = MDMain.Instance.Units.First(u => !MDMain.Instance.Buildings.Any(b => b.Unit == u.Id));
			var visBuilding = (Frontend.View.Base.VisEntities.VisBuilding)System.Runtime.CompilerServices.RuntimeHelpers
				.GetUninitializedObject(typeof(Frontend.View.Base.VisEntities.VisBuilding));
			visBuilding.UnitObject = new ScoutedUnit { MDUnitId = (int)unit.Id };
			return visBuilding;
		}

		// A scouted base's defence unit that no building of the shipped master data lists (its VisBuilding has
		// no MDBuilding) fills the scout panel, in both layouts, instead of throwing out of every UI tick.
		[Fact]
		public void ScoutPanelOfAUnitNoBuildingListsFills()
		{
			MDMain md = MDMain.Instance;
			bool bOldVersion = Frontend.Version.UseOldVersion;
			MDMain.Instance = LoadMasterData();
			try
			{
				Frontend.View.Base.VisEntities.VisBuilding visBuilding = UnlistedUnitBuilding();
				var window = (Frontend.UI.Windows.Base.BuildingInformationScoutWindow)System.Runtime.CompilerServices.RuntimeHelpers
					.GetUninitializedObject(typeof(Frontend.UI.Windows.Base.BuildingInformationScoutWindow));
				MethodInfo update = typeof(Frontend.UI.Windows.Base.BuildingInformationScoutWindow).GetMethod("UpdateBuilding", BindingFlags.NonPublic | BindingFlags.Instance);
				foreach (bool bOld in new[] { false, true })
				{
					Frontend.Version.UseOldVersion = bOld;
					update.Invoke(window, new object[] { visBuilding });
				}
			}
			finally
			{
				Frontend.Version.UseOldVersion = bOldVersion;
				MDMain.Instance = md;
			}
		}

		// A tap on such a unit in a scouted base picks its selection sound by type (the MDBuilding is null)
		// instead of reading the building type of the null MDBuilding.
		[Fact]
		public void TapOnAUnitNoBuildingListsPlaysItsSound()
		{
			MDMain md = MDMain.Instance;
			MDMain.Instance = LoadMasterData();
			var app = (Application)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Application));
			FieldInfo instance = typeof(Application).GetField("m_Instance", BindingFlags.NonPublic | BindingFlags.Static);
			instance.SetValue(null, app);
			try
			{
				Frontend.View.Base.VisEntities.VisBuilding visBuilding = UnlistedUnitBuilding();
				typeof(Frontend.View.Base.VisEntities.VisEntity).GetProperty("Type").SetValue(visBuilding, Frontend.View.Base.VisEntities.EEntityType.Building);
				var view = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Frontend.View.BaseView));
				typeof(Application).GetField("m_CurrentView", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(app, view);
				typeof(Frontend.View.BaseView).GetMethod("ClickedEntity", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { visBuilding });
			}
			finally
			{
				instance.SetValue(null, null);
				MDMain.Instance = md;
			}
		}

		private class CollectorBuilding : GameState.IBuilding
		{
			public GameState.IBuildingChangeable Changeable { get { return null; } }
			public long Id { get { return 1; } }
			public int Coord { get { return 0; } }
			public short UpgradeLevel { get { return 1; } }
			public int MDBuildingId { get; set; }
			public double HitpointRatio { get { return 1; } }
			public long BuildStartStep { get { return -1; } }
			public double ResourceAmount { get { return 50; } }
			public long ResourceStep { get { return 0; } }
			public double ResourceStorage { get { return 100; } }
			public double ResourceDelta { get { return 0; } }
			public bool SparklingNew { get { return false; } }
			public bool IsConstructionRunning { get { return false; } }
			public bool IsNewCreatedNotification { get { return false; } }
			public event SyraLin.Network.Change OnChange { add { } remove { } }
		}

		// A scouted base's resource building holding resources gets the plain HUD opened for a foreign base:
		// its UI tick leaves the collect bubble off (collect state NotCollectable), as Open does.
		[Fact]
		public void ForeignResourceBuildingHUDTickShowsNoCollectBubble()
		{
			MDMain md = MDMain.Instance;
			MDMain.Instance = LoadMasterData();
			FieldInfo world = typeof(Frontend.Data.DataManager).GetField("s_World", BindingFlags.NonPublic | BindingFlags.Static);
			FieldInfo player = typeof(Frontend.Data.DataManager).GetField("s_OwnPlayer", BindingFlags.NonPublic | BindingFlags.Static);
			world.SetValue(null, new GameState.Shadow.World().ClientObject);
			player.SetValue(null, new GameState.Shadow.Player().ClientObject);
			try
			{
				var visBuilding = (Frontend.View.Base.VisEntities.VisBuilding)System.Runtime.CompilerServices.RuntimeHelpers
					.GetUninitializedObject(typeof(Frontend.View.Base.VisEntities.VisBuilding));
				visBuilding.BuildingObject = new CollectorBuilding { MDBuildingId = (int)MDMain.Instance.Buildings.First(b => b.IsResourceProductionBuilding() && !b.IsNuclearPowerPlant()).Id };
				var ui = (Frontend.UI.BaseUI)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Frontend.UI.BaseUI));
				typeof(Frontend.UI.UI<Frontend.View.BaseView>).GetProperty("View").SetValue(ui, System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Frontend.View.BaseView)));
				var hud = (Frontend.UI.Windows.Base.DefaultHUD)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Frontend.UI.Windows.Base.DefaultHUD));
				typeof(Window<Frontend.UI.UI>).GetProperty("UI").SetValue(hud, ui);
				typeof(Frontend.UI.Windows.Base.BaseEntityInformationHUD).GetField("m_VisObject", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(hud, visBuilding);
				hud.OnUIUpdateTick();
				Assert.Equal(Frontend.DataExtensions.EBuildingCollectResourceState.NotCollectable, typeof(Frontend.UI.Windows.Base.BaseEntityInformationHUD)
					.GetField("m_eCollectState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hud));
			}
			finally
			{
				world.SetValue(null, null);
				player.SetValue(null, null);
				MDMain.Instance = md;
			}
		}

		// A level-up window queued while another shows (two unique buildings finishing together) opens when the
		// first closes and keeps its unlocks: a tap on one of its icons finds the entry for its tooltip.
		[Fact]
		public void QueuedLevelUpWindowKeepsItsUnlocks()
		{
			MDMain md = MDMain.Instance;
			MDMain.Instance = LoadMasterData();
			var view = (Frontend.View.BaseView)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Frontend.View.BaseView));
			var scene = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(SyraLin.Draw.Scene));
			((SyraLin.Scene.Scene)scene).Timer = new SyraLin.Base.Timer();
			typeof(Frontend.View.View).GetField("m_Scene", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(view, scene);
			var app = (Application)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Application));
			FieldInfo instance = typeof(Application).GetField("m_Instance", BindingFlags.NonPublic | BindingFlags.Static);
			typeof(Application).GetProperty("BaseView", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(app, view);
			typeof(Application).GetField("m_CurrentView", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(app, view);
			var ui = (Frontend.UI.BaseUI)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Frontend.UI.BaseUI));
			typeof(Frontend.UI.UI<Frontend.View.BaseView>).GetProperty("View").SetValue(ui, view);
			var window = (Frontend.UI.Windows.Base.BuildingLevelUpWindow)System.Runtime.CompilerServices.RuntimeHelpers
				.GetUninitializedObject(typeof(Frontend.UI.Windows.Base.BuildingLevelUpWindow));
			System.Type type = typeof(Frontend.UI.Windows.Base.BuildingLevelUpWindow);
			typeof(Window<Frontend.UI.BaseUI>).GetField("m_NUIWindow", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(window, new Magma.NUI.Window());
			typeof(Window<Frontend.UI.BaseUI>).GetProperty("UI").SetValue(window, ui);
			var lookup = new Dictionary<Frontend.UI.Windows.Base.UnlockedItemEntry.EUnlockedType, List<Frontend.UI.Windows.Base.UnlockedItemEntry>>();
			type.GetField("m_LookupUnlockItems", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(window, lookup);
			type.GetField("m_SlideAnimations", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(window, new List<System.Tuple<float, Frontend.UI.Windows.Base.UnlockedItemEntry>>());
			type.GetField("m_aAlreadyShownBuildings", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(window, new List<System.Tuple<int, int>>());
			FieldInfo tags = typeof(SyraLin.Localization.Localization).GetField("m_TagTable", BindingFlags.NonPublic | BindingFlags.Static);
			object oldTags = tags.GetValue(null);
			tags.SetValue(null, new Dictionary<string, string>());
			instance.SetValue(null, app);
			try
			{
				int iMDBuildingId = (int)MDMain.Instance.Buildings.First(b => b.IsUnique() && !b.IsHeadquarters()).Id;
				window.Open(iMDBuildingId, 1, 2, false);
				string sTag = lookup.Values.SelectMany(l => l).First().ElementNodeName;
				window.OpenOnClose(iMDBuildingId, 1, 2, false);
				window.Close();
				Assert.True(window.IsOpen);
				Assert.NotNull(type.GetMethod("GetUnlockedItemFromElementId", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { sTag }));
			}
			finally
			{
				instance.SetValue(null, null);
				tags.SetValue(null, oldTags);
				Magma.NUI.NuiManager.Reset();
				MDMain.Instance = md;
			}
		}

		/// <summary>The master data of data/Binary, read as DataManager reads it.</summary>
		private static MDMain LoadMasterData()
		{
			using (var reader = new BinaryReader(File.OpenRead(MasterDataFile())))
				return MDLoader.Load(reader);
		}

		private static string MasterDataFile([System.Runtime.CompilerServices.CallerFilePath] string source = null)
		{
			return Path.Combine(Path.GetDirectoryName(source), "..", "..", "data", "Binary", "MasterData.bin");
		}
	}
}
