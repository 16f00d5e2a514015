/*
 * Shows the ban notice. Open reads the auth token's expiration date to choose between a permanent
 * and a timed message, fills the description label and opens the window. Any click in the window
 * opens the Helpshift FAQ, tagged with the first account's id when one exists.
 */
using System;
using System.Collections.Generic;
using Frontend.Data;
using Frontend.UI.Util;
using GameStateServer;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.CustomerSupport.Helpshift;
using SyraLin.Localization;
using SyraLin.Util;

namespace Frontend.UI.Windows
{
	class PlayerBannedWindow : Window<IntroUI>
	{
		public static void PreloadElements(PreloadTracker _tracker)
		{
			AddTemplate(_tracker, "GUI/Intro/PlayerBannedWindow.raw.nui");
		}

		public PlayerBannedWindow(IntroUI _UI) : base(_UI, "GUI/Intro/PlayerBannedWindow.raw.nui", EWindowLayer.SystemInformation)
		{
			EventHandlers[EventType.ControlClicked] = OnButtonClicked;
		}

		public override void OnUIUpdateTick()
		{
			base.OnUIUpdateTick();
		}

		public void Open()
		{
			AuthTokenResult tokenResult = DataManager.AuthToken;

			// A missing token or an expiration date of DateTime.MinValue keeps the ban permanent;
			// any later date makes it timed and is stored for display.
			m_bPermaBan = true;

			if (tokenResult != null)
			{
				DateTime expirationDate = tokenResult.ExpirationDate;
				if (tokenResult.ExpirationDate > DateTime.MinValue)
				{
					m_bPermaBan = false;
					m_BanExpirationDate = tokenResult.ExpirationDate;
				}
			}

			UpdateUI();

			Open(false);
		}

		private void UpdateUI()
		{
			AuthTokenResult tokenResult = DataManager.AuthToken;

			NuiManager.Instance.SendUpdate(factory =>
			{
				// With Version.UseOldVersion set, old_update fills the label instead and passes
				// the game title as well as the date to TimedBanDescription; here only the date is
				// passed.
				if (Version.UseOldVersion)
				{
					old_update(factory);
					return;
				}

				LabelProxy proxy_description = factory.Create<LabelProxy>(Name + "@lblBannedDescription");

				if (m_bPermaBan)
				{
					proxy_description.Text = Localization.TranslateFormat("PermaBanDescription", Localization.Translate("GameTitle"));
				}
				else
				{
					// The stored expiration is converted to local time before formatting.
					proxy_description.Text = Localization.TranslateFormat("TimedBanDescription", Time.FormatDateTimeShort(m_BanExpirationDate.ToLocalTime()));
				}
			});
		}

		/// <summary>
		/// Every click lands here regardless of the source element, so each button opens the FAQ;
		/// account_id is added only when the accounts array is non-empty.
		/// </summary>
		private void OnButtonClicked(EventProperties _eventProperties)
		{
			Dictionary<string, string> custom_metadata = new Dictionary<string, string>();
			if (DataManager.Accounts != null && DataManager.Accounts.Length > 0)
			{
				custom_metadata.Add("account_id", DataManager.Accounts[0].Id.ToString());
			}

			Helpshift.ShowFAQs(custom_metadata);
		}

		private void old_update(ProxyFactory factory)
		{
			LabelProxy proxy_description = factory.Create<LabelProxy>(Name + "@lblBannedDescription");

			if (m_bPermaBan)
			{
				proxy_description.Text = Localization.TranslateFormat("PermaBanDescription", Localization.Translate("GameTitle"));
			}
			else
			{
				proxy_description.Text = Localization.TranslateFormat("TimedBanDescription",
					Localization.Translate("GameTitle"),
					Time.FormatDateTimeShort(m_BanExpirationDate.ToLocalTime()));
			}
		}

		private bool m_bPermaBan = true;
		private DateTime m_BanExpirationDate = DateTime.MinValue;
	}
}
