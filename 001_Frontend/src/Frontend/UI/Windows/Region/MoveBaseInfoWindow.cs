/*
 * Runs a base-move info overlay showing the HP boost, the remaining long-move cooldown, the
 * distance to Washington, and speedup and premium resource bars. Open shows the window, refreshes
 * both ResourceContainers, resets the bar animation and slider, hooks clicks, and registers with
 * UIScreenManager as the provider of the wndResources restricted area; Close deregisters it. The
 * cooldown label is refreshed on every UI tick and after each UpdateLabels call. The area's screen
 * rectangle arrives through SizeChanged events and is kept in the two fields at the end of the
 * class.
 */
using System;
using System.Collections.Generic;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.UI.Util;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Util;

namespace Frontend.UI.Windows.Region
{
	public class MoveBaseInfoWindow : Window<RegionUI>, IUIScreenRestrictionProvider
	{
		/// <summary>
		/// Created lazily inside the first UpdateLabels update, because building it needs a proxy
		/// factory.
		/// </summary>
		private LoadedGroupController m_lgHPBoost;
		private ResourceContainer m_SpeedupResourceContainer;
		private ResourceContainer m_PremiumResourceContainer;

		public MoveBaseInfoWindow(RegionUI _regionUI)
			: base(_regionUI, "GUI/Region/MoveBaseInfoWindow.raw.nui", EWindowLayer.MainUIOverlays)
		{
			m_SpeedupResourceContainer = new ResourceContainer(Name + ".FillingBarLabelResourceSpeedUp", GameStaticData.EResourceType.SpeedupResource);
			m_PremiumResourceContainer = new ResourceContainer(Name + ".FillingBarLabelResourceCurrency", GameStaticData.EResourceType.Premium);

			// SizeChanged is handled from construction on, while ControlClicked is installed only
			// in Open.
			EventHandlers[EventType.SizeChanged] = OnSizeChanged;
		}

		public static void PreloadElements(PreloadTracker _tracker)
		{
			AddTemplate(_tracker, "GUI/Region/MoveBaseInfoWindow.raw.nui");
		}

		public void Open()
		{
			Open(false);

			m_SpeedupResourceContainer.Update(false, false);
			m_PremiumResourceContainer.Update(false, false);

			Magma.NUI.NuiManager.Instance.SendUpdate(factory =>
				{
					var aniBarOverglow = factory.Create<AnimationProxy>(Name + "@aniBarOverglow");
					aniBarOverglow.CurrentState = new AnimationProxy.State()
					{
						StartTrack = EAnimationTrack.None,
						NextTrack = EAnimationTrack.Custom0End
					};

					var fillingSlider = factory.Create<SliderProxy>(Name + "@FillingBarSlider");
					// Filling bar special case: border shine 
					fillingSlider.Value = 0;
				});

			UpdateRemainingCooldownTimer(Data.DataManager.OwnPlayer.GetRemainingMoveCooldownInSeconds());

			EventHandlers[EventType.ControlClicked] = OnControlClicked;
			// The area name is added before registering, so the first query already lists
			// wndResources once its rectangle is known.
			AddUIScreenRestrictionArea("wndResources");
			Application.Instance.UIScreenManager.RegisterProvider(this);
		}

		public void Close()
		{
			Close(false);

			Application.Instance.UIScreenManager.DeregisterProvider(this);
		}

		private void OnSizeChanged(EventProperties _eventProperties)
		{
			if (_eventProperties.SourceName == "wndResources")
			{
				var data = (WindowSizeEventData)_eventProperties.Data;
				// Converts the element's local bounds into screen space using its node-to-screen
				// matrix before storing them.
				var newRect = Matrix3x2.TransformRect(data.NodeToScreenMatrix, data.BoundingRectLocal);
				ChangeUIScreenRestrictionAreaSize(_eventProperties.SourceName, newRect);
			}
		}

		#region Update
		public override void OnUIUpdateTick()
		{
			base.OnUIUpdateTick();
			UpdateRemainingCooldownTimer(Data.DataManager.OwnPlayer.GetRemainingMoveCooldownInSeconds());

			m_SpeedupResourceContainer.OnUIUpdateTick();
			m_PremiumResourceContainer.OnUIUpdateTick();
		}

		public override void OnNextFrame(float _deltaTime)
		{
			base.OnNextFrame(_deltaTime);
			m_SpeedupResourceContainer.OnNextFrame(_deltaTime);
			m_PremiumResourceContainer.OnNextFrame(_deltaTime);
		}
		#endregion

		#region events
		private void OnControlClicked(EventProperties _eventProperties)
		{
			switch ((_eventProperties.SourceName))
			{
				case "btnSlideOutWindow":
					ResourceTooltipManager.HandleResourceToolTipClick(".ResourceSpeedUpToolTip", _eventProperties);
					break;

				case "btnPremiumCurrencyShop":
					Application.Instance.MainUI.OpenPremiumCurrencyShopWindow();
					break;
			}
		}
		#endregion

		public void UpdateLabels(double? _fHPBoost)
		{
			Magma.NUI.NuiManager.Instance.SendUpdate(
				factory =>
				{
					if (m_lgHPBoost == null)
					{
						m_lgHPBoost = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Label, factory, Name + "@lgHPBoost", Name + "@lblHPBoost");
					}

					// A null boost means the value is still loading, and a negative value shows
					// NoBoost. Otherwise the percentage is rounded, so 12.6 shows as 13%.
					if (_fHPBoost != null)
					{
						m_lgHPBoost.ShowLoadingState(false, factory);
						if (_fHPBoost.Value >= 0)
						{
							m_lgHPBoost.SetText(Localization.TranslateFormat("{0}%", Numbers.Format(_fHPBoost.Value, Numbers.ERoundingMode.Round)), factory);
						}
						else
						{
							m_lgHPBoost.SetText(Localization.Translate("NoBoost"), factory);
						}
					}
					else
					{
						m_lgHPBoost.ShowLoadingState(true, factory);
					}
				});

			long iRemainingMoveCooldown = Data.DataManager.OwnPlayer.GetRemainingMoveCooldownInSeconds();
			UpdateRemainingCooldownTimer(iRemainingMoveCooldown);
		}

		private void UpdateRemainingCooldownTimer(long _remainingCooldown)
		{
			Magma.NUI.NuiManager.Instance.SendUpdate(factory =>
			{
				var swtCoolDownActive = factory.Create<SwitchProxy>(Name + "@swtCoolDownActive");
				// Index 0 shows the blocked-for timer only while seconds remain. At zero or below,
				// index 1 is shown and the timer label is left as it was.
				swtCoolDownActive.CurrentIndex = _remainingCooldown > 0 ? 0 : 1;

				if (_remainingCooldown > 0)
				{
					var lblRemainingCooldownTimer = factory.Create<LabelProxy>(Name + "@lblRemainingCooldownTimer");
					lblRemainingCooldownTimer.Text = Localization.TranslateFormat("MoveBaseLongMoveBlockedFor", Time.FormatSeconds((int)_remainingCooldown));
				}
			});
		}

		/// <summary>
		/// Writes into the caller's factory instead of sending its own update, so it must run
		/// inside a SendUpdate, as the context menu's UpdatePosition does.
		/// </summary>
		public void UpdatePosition(Magma.NUI.Proxy.ProxyFactory _factory, Vector3 _positionWorld, IntVector2 _positionWashington)
		{
			//use washington as initial base instead of player current base. This way the player can see what needs to be done to be closer to washington
			float fDistance = DataManager.StaticWorldMap.GetDistance(UI.View.ConvertToGridPosition(_positionWorld), _positionWashington);

			LabelProxy lblDistanceProxy = _factory.Create<LabelProxy>(String.Format("{0}@lblDistanceToWashington", Name));
			lblDistanceProxy.Text = Numbers.FormatDistance(fDistance, true);
		}

		#region UIScreenManager
		/// <summary>
		/// Registered names decide which areas are published. Adding a name raises the change event
		/// only when its rectangle is already stored, because an area without a rectangle is not
		/// reported.
		/// </summary>
		private void AddUIScreenRestrictionArea(string _name)
		{
			if (!m_UIScreenRestrictionAreaNames.Contains(_name))
			{
				m_UIScreenRestrictionAreaNames.Add(_name);

				if (m_UIScreenRestrictionAreas.ContainsKey(_name))
				{
					if (UIScreenRestrictionAreasChanged != null)
					{
						UIScreenRestrictionAreasChanged();
					}
				}
			}
		}

		/// <summary>
		/// An identical rectangle returns early, so no event is raised. New rectangles are stored
		/// even for unregistered names, but listeners are notified only when the name is
		/// registered.
		/// </summary>
		private void ChangeUIScreenRestrictionAreaSize(string _name, BoundingRect _newRect)
		{
			if (m_UIScreenRestrictionAreas.ContainsKey(_name))
			{
				if (m_UIScreenRestrictionAreas[_name].Equals(_newRect))
				{
					return;
				}
			}
			m_UIScreenRestrictionAreas[_name] = _newRect;

			if (m_UIScreenRestrictionAreaNames.Contains(_name))
			{
				if (UIScreenRestrictionAreasChanged != null)
				{
					UIScreenRestrictionAreasChanged();
				}
			}
		}

		#region IUIScreenRestriction Members
		/// <summary>
		/// Returns areas in the order their names were added and leaves out names that have no
		/// rectangle yet.
		/// </summary>
		List<Tuple<string, BoundingRect>> IUIScreenRestrictionProvider.GetRestrictedAreas()
		{
			List<Tuple<string, BoundingRect>> outList = new List<Tuple<string, BoundingRect>>();
			foreach (string itName in m_UIScreenRestrictionAreaNames)
			{
				BoundingRect outRect;
				if (m_UIScreenRestrictionAreas.TryGetValue(itName, out outRect))
				{
					outList.Add(new Tuple<string, BoundingRect>(itName, outRect));
				}
			}
			return outList;
		}

		public event Frontend.Changed UIScreenRestrictionAreasChanged;
		#endregion

		private List<string> m_UIScreenRestrictionAreaNames = new List<string>();
		private Dictionary<string, BoundingRect> m_UIScreenRestrictionAreas = new Dictionary<string, BoundingRect>();
		#endregion
	}
}
