/*
 * Shows a confirmation popup built from the shared confirmation-window template on the Popup2
 * layer, and can be opened from either the base UI or the region UI. Each constructor records
 * which of the two views it belongs to. PreloadElements registers the same template with a preload
 * tracker ahead of use. Both ways of closing first remove the window from the back-button
 * controller.
 */
using System;
using Frontend.Helper;
using Frontend.View;
using Magma.NUI.Events;
using SyraLin.Util;

namespace Frontend.UI.Windows.Base
{
	public class OrderOffenseUnitConfirmationWindow : Window<UI>, IBtnBackBehaviour
	{
		private Action<bool, long> m_Callback;
		private EViewType m_ViewType;

		public OrderOffenseUnitConfirmationWindow(BaseUI _ui)
			: base(_ui, "GUI/ConfirmationWindow.raw.nui", EWindowLayer.Popup2, "", true)
		{
			ViewType = EViewType.Base;
		}

		public OrderOffenseUnitConfirmationWindow(RegionUI _ui)
			: base(_ui, "GUI/ConfirmationWindow.raw.nui", EWindowLayer.Popup2, "", true)
		{
			ViewType = EViewType.Region;
		}

		public static void PreloadElements(PreloadTracker _tracker)
		{
			Window<UI>.AddTemplate(_tracker, "GUI/ConfirmationWindow.raw.nui", false);
		}

		public void Close()
		{
			BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
			// Detaches the click handler before closing, so this window no longer answers clicks.
			EventHandlers[EventType.ControlClicked] = null;
			Close(false);
		}

		void IBtnBackBehaviour.OnBtnBackPressed()
		{
			BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
			if (m_Callback != null)
			{
				// A back press counts as declining, so the callback gets false and a zero value.
				m_Callback(false, 0L);
			}
			Close(true);
		}

		private EViewType ViewType
		{
			set{ m_ViewType = value;}
		}

		/// <summary>
		/// Holder of OrderOffenseUnitConfirmationWindow's cached delegates for VersionManager; nothing is kept in source form.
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
	}
}
