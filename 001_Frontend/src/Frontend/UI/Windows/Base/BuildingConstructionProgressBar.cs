using System;
using SyraLin.Localization;
using SyraLin.Math;
using Magma.NUI;
using Magma.NUI.Events;
using Frontend.UI.Util;
using Frontend.View.Base.VisEntities;
using Frontend.Data;
using Frontend.Sound;
using GameStaticData;
using SyraLin.Sound;
using GameState;
using Frontend.DataExtensions;
using SyraLin.Util;
using Frontend.Helper;
using Node = SyraLin.Sound.Node;
using Time = Frontend.UI.Util.Time;

namespace Frontend.UI.Windows.Base
{
	/// <summary>
	/// Displays a countdown and a progress bar above a building that is under construction.
	/// </summary>
	public class BuildingConstructionProgressBar : Window<BaseUI>
	{
		private VisBuilding m_VisBuilding;
		private Node m_SoundNode;

		/// <summary>
		/// Initializes a new instance of the <see cref="Frontend.UI.Windows.Base.BuildingConstructionProgressBar"/> class.
		/// </summary>
		public BuildingConstructionProgressBar(BaseUI _baseUI, string _sPostfix) : base (_baseUI, "GUI/Base/BuildingConstructionProgressBar.raw.nui", EWindowLayer.GameOverlay, _sPostfix, true)
		{
		}
		
		/// <summary>
		/// Registers the UI component in the Preloader.
		/// </summary>
		/// <param name="_tracker">Preload tracker.</param>
		public static void PreloadElements(PreloadTracker _tracker)
		{
			AddTemplate(_tracker, "GUI/Base/BuildingConstructionProgressBar.raw.nui", true);
		}

		/// <summary>
		/// Opens the construction progress bar window above the specified building.
		/// </summary>
		/// <param name="_building">Building.</param>
		public void Open(VisBuilding _building)
		{
			if (Version.UseOldVersion)
			{
				OpenOldVersion(_building);
			}
			else
			{
				// The counter sound node is created lazily and reused while the window is open;
				// Close disposes of it and clears it.
				if (m_SoundNode == null)
				{
					m_SoundNode = new Node(UI.View.SoundScene, null, Node.EStopMode.KeyOff, Node.EStoppedBehavior.DoNothing);
					m_SoundNode.Load(AudioEvents.ui_counter);
				}

				m_VisBuilding = _building;
				// This handler must be removed in Close. Otherwise the building keeps calling into
				// this window after it closes.
				m_VisBuilding.PositionWorldChanged += OnPositionWorldChanged;

				// The building's own health bar and information HUD are hidden because this window
				// draws its own health bar in their place.
				m_VisBuilding.SetHealthbarVisibility(false);
				UI.HideBuildingInformationHUD(m_VisBuilding);

				Open(false);

				// The first values are pushed right after opening, so the window does not stay
				// empty until the first UI update tick.
				UpdateHealthbar();
				UpdateTimeLeft();
				UpdatePosition();
			}
		}

		/// <summary>
		/// Closes the construction progress bar window.
		/// </summary>
		public void Close()
		{
			if (Version.UseOldVersion)
			{
				CloseOldVersion();
			}
			else
			{
				if (m_VisBuilding != null)
				{
					m_VisBuilding.PositionWorldChanged -= OnPositionWorldChanged;
				}

				Close(false);

				if (m_SoundNode != null)
				{
					m_SoundNode.Dispose(false);
					m_SoundNode = null;
				}

				// The HUD is shown again after the window closes; this runs even if no building
				// was ever set.
				UI.ShowBuildingInformationHUD(m_VisBuilding);
			}
		}

		/// <summary>
		/// Raises the next frame event.
		/// </summary>
		/// <param name="_deltaTime">Delta time.</param>
		public override void OnNextFrame(float _deltaTime)
		{
		}

		/// <summary>
		/// Raises the UI update tick event.
		/// </summary>
		public override void OnUIUpdateTick()
		{
			UpdateTimeLeft();
			UpdateHealthbar();
		}

		/// <summary>
		/// Raises the camera zoom factor changed event.
		/// </summary>
		public override void OnCameraZoomFactorChanged()
		{
			base.OnCameraZoomFactorChanged();
			
			UpdatePosition();
		}
		
		/// <summary>
		/// Raises the camera position changed event.
		/// </summary>
		public override void OnCameraPositionChanged()
		{
			base.OnCameraPositionChanged();
			
			UpdatePosition();
		}

		/// <summary>
		/// Raises the position world changed event.
		/// </summary>
		private void OnPositionWorldChanged()
		{
			UpdatePosition();
		}

		/// <summary>
		/// Updates the position of the window.
		/// </summary>
		public void UpdatePosition()
		{
			// Position updates from camera or building movement are ignored while the window is
			// closed.
			if (IsOpen == false)
			{
				return;
			}

			// The window is anchored one grid cell above the building's world position, so it
			// floats over the building and not on it.
			Vector2 vScreenPosition = UI.View.ConvertWorldToScreen(m_VisBuilding.PositionWorld + new Vector3(0, UI.View.GridResolution.Y, 0));

			NuiManager.Instance.SendUpdate((_factory) =>
			{
				var grpWindow = _factory.Create<Magma.NUI.Proxy.GroupProxy>(Name + ".grpBuildingConstructionWindow@");
				grpWindow.TranslationX = new Magma.NUI.Measure() { Count = vScreenPosition.X, Unit = Magma.NUI.Unit.Pixel };
				grpWindow.TranslationY = new Magma.NUI.Measure() { Count = vScreenPosition.Y, Unit = Magma.NUI.Unit.Pixel };
			});
		}

		/// <summary>
		/// Updates the building health.
		/// </summary>
		private void UpdateHealthbar()
		{
			double fHitPointRatio = m_VisBuilding.HealthRatio;

			NuiManager.Instance.SendUpdate((_factory) =>
			{
				var swtShowHealthbar = _factory.Create<Magma.NUI.Proxy.SwitchProxy>(Name + "@swtShowHealthbar");
				swtShowHealthbar.CurrentIndex = 0;

				// The health slider is shown only for damaged buildings; at full health the switch
				// stays at index 0. A ratio of 0.456 is truncated to 45.
				if (fHitPointRatio < 1)
				{
					swtShowHealthbar.CurrentIndex = 1;

					var sliderHealthBar = _factory.Create<Magma.NUI.Proxy.SliderProxy>(Name + "@swtShowHealthbar.sliderHealthBar.sliderConstructionProgress");
					sliderHealthBar.Value = (int)(fHitPointRatio * 100);
				}

				var bvlBackGround = _factory.Create<Magma.NUI.Proxy.BevelProxy>(Name + "@swtShowHealthbar.sliderHealthBar.bvlBackGround");
				var bvlContructionProgress = _factory.Create<Magma.NUI.Proxy.BevelProxy>(Name + "@swtShowHealthbar.sliderHealthBar.sliderConstructionProgress.bvlFront");

				// The colour depends only on whose base is shown, not on the health value. The own
				// base is blue, a null game base is red and any other base is yellow.
				if (UI.View.IsOwnPlayerBase)
				{
					bvlBackGround.Texture = "HealthbarBlueFrame";
					bvlContructionProgress.Texture = "HealthbarBlue";
				}
				else if (UI.View.GameBase == null)
				{
					bvlBackGround.Texture = "HealthbarRedFrame";
					bvlContructionProgress.Texture = "HealthbarRed";
				}
				else
				{
					bvlBackGround.Texture = "HealthbarYellowFrame";
					bvlContructionProgress.Texture = "HealthbarYellow";
				}
			});
		}

		/// <summary>
		/// Updates the time left.
		/// </summary>
		private void UpdateTimeLeft()
		{
			IPlayer player = DataManager.OwnPlayer;
			IBase _base = player.GetBase(UI.View.CurrentBaseId);
			
			// Without a building object, no countdown, progress or sound update is sent.
			if (m_VisBuilding.BuildingObject != null)
			{
				int iRemainingTime = _base.GetBuildingConstructionTimeLeftForTechLevel(m_VisBuilding.BuildingObject, m_VisBuilding.BuildingObject.UpgradeLevel);
				// The value 1 is only a starting value, because the out argument always overwrites
				// it.
				int iCompleteProductionTime = 1;
				_base.GetBuildingConstructionCosts(m_VisBuilding.BuildingObject, out iCompleteProductionTime, 0);

				long iCostToSpeedUp = MDTimeExchange.GetConstructionPremiumExchange(iRemainingTime);

				NuiManager.Instance.SendUpdate((_factory) =>
				{
					var lblTimeLeft = _factory.Create<Magma.NUI.Proxy.LabelProxy>(Name + ".grpProgressBar@lblTimeLeft");
					lblTimeLeft.Text = Time.FormatSeconds(iRemainingTime);

					var sliderConstructionProgress = _factory.Create<Magma.NUI.Proxy.SliderProxy>(Name + ".grpProgressBar@sliderConstructionProgress");
					// A building with zero total construction time shows as complete; this also
					// keeps the division below from dividing by zero.
					if (iCompleteProductionTime == 0)
					{
						sliderConstructionProgress.Value = 100;
					}
					else
					{
						// Progress is the share of the total time already elapsed, rounded to the
						// nearest percent. With 30 of 120 seconds left, 30/120 = 0.25, so the
						// slider shows 100 - 25 = 75.
						sliderConstructionProgress.Value = 100 - Convert.ToInt32(((double)iRemainingTime / (double)iCompleteProductionTime) * 100);
					}

					var swtFreeSpeedup = _factory.Create<Magma.NUI.Proxy.SwitchProxy>(Name + "@swtFreeSpeedup");
					// Index 0 is shown while speeding up still costs premium currency; index 1 is
					// shown once the exchange price has dropped to zero.
					swtFreeSpeedup.CurrentIndex = (iCostToSpeedUp > 0) ? 0 : 1;
				});

				// The tick sound plays only while 1 to 3 seconds remain. Each UI tick restarts it,
				// so it sounds once per remaining second and never at zero.
				if (iRemainingTime <= 3 && iRemainingTime > 0)
				{
					m_SoundNode.Start(Node.EStartMode.RestartIfStarted);
				}
			}
		}

		/// <summary>
		/// Gets the associated building.
		/// </summary>
		/// <value>The visual building.</value>
		public VisBuilding VisBuilding
		{
			get
			{
				return m_VisBuilding;
			}
		}

		/// <summary>
		/// Opens the window above the specified building, closing its information HUD.
		/// </summary>
		/// <param name="_building">Building.</param>
		public void OpenOldVersion(VisBuilding _building)
		{
			if (m_SoundNode == null)
			{
				m_SoundNode = new Node(UI.View.SoundScene, null, Node.EStopMode.KeyOff, Node.EStoppedBehavior.DoNothing);
				m_SoundNode.Load(AudioEvents.ui_counter);
			}

			m_VisBuilding = _building;
			m_VisBuilding.PositionWorldChanged += OnPositionWorldChanged;

			m_VisBuilding.SetHealthbarVisibility(false);
			// This variant closes the information HUD instead of only hiding it.
			UI.CloseBuildingInformationHUD(m_VisBuilding);

			Open(false);

			UpdateHealthbar();
			UpdateTimeLeft();
			UpdatePosition();
		}

		/// <summary>
		/// Shows the building information HUD again and closes the window.
		/// </summary>
		public void CloseOldVersion()
		{
			// Here the HUD is shown before the window closes, which is the reverse of the order in
			// Close.
			UI.ShowBuildingInformationHUD(m_VisBuilding);

			if (m_VisBuilding != null)
			{
				m_VisBuilding.PositionWorldChanged -= OnPositionWorldChanged;
			}

			Close(false);

			if (m_SoundNode != null)
			{
				m_SoundNode.Dispose(false);
				m_SoundNode = null;
			}
		}
	}
}
