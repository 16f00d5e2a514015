/*
 * Base for shop windows that reveal item cards in a timed cascade. Open subscribes to window state
 * changes, clears pending reveals, scrolls the list to its start and opens the window. The
 * SetupShopItemCardEffect hook runs once the state moves from Opening to Opened. Each frame, due
 * entries play a card-show animation on the list named by m_sLastListName, and Close hides the
 * cards and unsubscribes.
 */
using System.Collections.Generic;
using Magma.NUI.Proxy;
using SyraLin.Util;
using Magma.NUI;

namespace Frontend.UI.Windows.Shop
{
	public abstract class VirtualShopWindow<S> : Window<S> where S : UI
	{
		#region VARIABLES

		protected string m_sLastListName = "";
		/// <summary>
		/// Each entry pairs a scene-timer time (Key) with a card index (Value), and the entry is
		/// removed once played.
		/// </summary>
		private List<KeyValuePair<float, int>> m_ItemCardCascadingEffect = new List<KeyValuePair<float, int>>();

		#endregion // VARIABLES

		#region INITIALIZATION

		public VirtualShopWindow(S _ui, string _sPostfix = null)
			: base(_ui, "GUI/Shop/VirtualShopWindow.raw.nui", EWindowLayer.Shop, _sPostfix, true)
		{
		}

		public static new void PreloadElements(PreloadTracker _tracker)
		{
			AddTemplate(_tracker, "GUI/Shop/VirtualShopWindow.raw.nui", false);
		}

		#endregion // INITIALIZATION

		public virtual void Open()
		{
			WindowStateChanged += OnWindowStateChanged;

			ClearCascadingEffect();

			// The scroll reset is sent before Open(true), so a reopened shop starts at the top of
			// its list.
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
			{
				ScrollGroupProxy scrollGroup = _factory.Create<ScrollGroupProxy>(Name + "@scrollGroupList");
				scrollGroup.ScrollToHome();
			});

			Open(true);

			Application.Instance.AnyCardShopWindowIsOpen = true;
		}

		public virtual void Close()
		{
			HideShopItemCards(true);

			// This undoes the += in Open. Without it, each reopen would add another subscription
			// and run the setup hook more than once.
			WindowStateChanged -= OnWindowStateChanged;
			Close(false);

			Application.Instance.AnyCardShopWindowIsOpen = false;
		}

		#region UPDATES

		public override void OnNextFrame(float _deltaTime)
		{
			base.OnNextFrame(_deltaTime);

			float lTime = Application.Instance.CurrentView.Scene.Timer.Time;

			// Iterates backwards so RemoveAt does not shift unvisited entries. With times 1.0 and
			// 2.0 and the timer at 1.5, only the first card plays and is removed.
			for (int lCounter = m_ItemCardCascadingEffect.Count - 1; lCounter >= 0; lCounter--)
			{
				KeyValuePair<float, int> itemCardEffect = m_ItemCardCascadingEffect[lCounter];
				if (itemCardEffect.Key <= lTime)
				{
					PlayShopItemCardShow(m_sLastListName, m_ItemCardCascadingEffect[lCounter].Value);
					m_ItemCardCascadingEffect.RemoveAt(lCounter);
				}
			}
		}

		#endregion // UPDATES

		#region HELPERS

		private void OnWindowStateChanged(EWindowState _oldState, EWindowState _newState)
		{
			if (_oldState == EWindowState.Opening && _newState == EWindowState.Opened)
			{
				SetupShopItemCardEffect();
			}
		}

		protected virtual void SetupShopItemCardEffect()
		{
		}

		protected virtual void HideShopItemCards(bool _bHideAll = false)
		{
		}

		protected void ClearCascadingEffect()
		{
			m_ItemCardCascadingEffect.Clear();
		}

		protected void PlayShopItemCardShow(string _sList, int _iCardIndex, bool _bShowInstant = false)
		{
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
			{
				VirtualListBoxProxy itemCardList = _factory.Create<VirtualListBoxProxy>(Name + "@" + _sList);
				AnimationProxy itemCardAnimation = itemCardList.GetItem<AnimationProxy>(_iCardIndex, "aniShopItemCard");

				// Setting both tracks jumps the card straight to its Custom0End pose. Setting only
				// NextTrack lets the animation run toward it.
				if (_bShowInstant)
				{
					itemCardAnimation.CurrentState = new AnimationProxy.State
					{
						StartTrack = EAnimationTrack.Custom0End,
						NextTrack = EAnimationTrack.Custom0End
					};
				}
				else
				{
					itemCardAnimation.CurrentState = new AnimationProxy.State
					{
						NextTrack = EAnimationTrack.Custom0End
					};
				}
			});
		}

		#endregion // HELPERS
	}
}
