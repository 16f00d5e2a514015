/*
 * Shows a popup asking the player to confirm a long-distance base move and reports the answer
 * through a callback. Open registers the window with BtnBackController, installs the click handler
 * and fills the distance, cooldown and rule labels once. Close removes both the handler and the
 * registration, so a click or a back press ends in the same teardown.
 */
using System;
using Frontend.Helper;
using Frontend.UI.Util;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Util;

namespace Frontend.UI.Windows.Region
{
	public class LongDistanceMoveConfirmationWindow : Window<RegionUI>, IBtnBackBehaviour
	{
		private Action<bool> m_callback;

		public LongDistanceMoveConfirmationWindow(RegionUI _UI)
			: base(_UI, "GUI/Region/LongDistanceMoveConfirmationWindow.raw.nui", EWindowLayer.Popup2)
		{}

		public static void PreloadElements(PreloadTracker _tracker)
		{
			AddTemplate(_tracker, "GUI/Region/LongDistanceMoveConfirmationWindow.raw.nui");
		}

		public void Open(long _iCooldownSeconds, IntVector2 _sourceGridPosition, IntVector2 _targetGridPosition, Action<bool> _callback)
		{
			BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
			// Distance is rounded up to whole fields, so a grid distance of 3.2 is shown as 4.
			int iDistance = (int)Math.Ceiling(IntVector2.GetDistance(_sourceGridPosition, _targetGridPosition));
			EventHandlers[EventType.ControlClicked] = OnControlClicked;

			m_callback = _callback;

			// Send layout values once, so we don't have to update them while this window is open
			Magma.NUI.NuiManager.Instance.SendUpdate(factory =>
				{
					var lblDistance = factory.Create<LabelProxy>(Name + "@lblDistance");
					lblDistance.Text = Localization.TranslateFormat("DistanceInFields", iDistance);

					var lblCooldownTime = factory.Create<LabelProxy>(Name + "@lblCooldownTime");
					lblCooldownTime.Text = Localization.TranslateFormat("CoolDownTime:", Time.FormatSeconds((int)_iCooldownSeconds));

					var lblCooldownDescription = factory.Create<LabelProxy>(Name + "@lblCooldownDescription");
					lblCooldownDescription.Text = Localization.TranslateFormat("MoveBaseCoolDownDescription",
						Numbers.Format(Frontend.Data.DataManager.World.WorldConfig.PlayerBaseMoveCoolDownThresholdDistance, Numbers.ERoundingMode.Floor),
						Frontend.Data.DataManager.World.WorldConfig.PlayerBaseMoveCoolDownMinLevel);
				});

			Open();
		}

		public void Close()
		{
			EventHandlers[EventType.ControlClicked] = null;
			BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
			base.Close();
		}

		/// <summary>
		/// A back press closes the window without calling m_callback, so the caller gets no answer
		/// in this case.
		/// </summary>
		void IBtnBackBehaviour.OnBtnBackPressed()
		{
			Close();
		}

		/// <summary>
		/// Any click closes the window. The callback gets true only when the clicked control is
		/// btnMove, so every other control counts as a refusal.
		/// </summary>
		private void OnControlClicked(EventProperties _eventProperties)
		{
			if (m_callback != null)
			{
				m_callback(_eventProperties.SourceName == "btnMove");
			}
			Close();
		}
	}
}
