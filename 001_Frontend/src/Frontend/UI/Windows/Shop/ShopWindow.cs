/*
 * Base for shop windows that share one layout and show item cards one after another. Open clears
 * pending card animations, hides the cards, scrolls the list home and subscribes to state changes.
 * When the window reaches Opened, the SetupShopItemCardEffect hook runs. Entries it queues with
 * AddCascadingEffect play in OnNextFrame once scene time reaches them. Close unsubscribes and
 * clears the application-wide flag that Open sets.
 */
using System;
using System.Collections.Generic;
using SyraLin.Util;
using SyraLin.Math;

using Magma.NUI;
using Magma.NUI.Proxy;


namespace Frontend.UI.Windows.Shop
{
	public abstract class ShopWindow<S> : Window<S>
		where S : UI
	{
		public enum EHeaderType
		{
			None = 0,
			TrainingCenter = 1,
			DefenseAcademy = 2,
			CurrencyShop = 3,
			Buildings = 4,
		}

		/// <summary>
		/// Holds pending animations as pairs of the scene time to play and the card element name,
		/// in any order.
		/// </summary>
		private List<KeyValuePair<float, string>> m_ItemCardCascadingEffect = new List<KeyValuePair<float, string>>();

		public ShopWindow(S _ui, EWindowLayer _layer = EWindowLayer.Shop, string _sPostfix = null)
			: base(_ui, "GUI/Shop/BaseShopWindow.raw.nui", _layer, _sPostfix, true)
		{
		}

		public void SetHeaderType(EHeaderType _eHeaderType)
		{
			// None leaves the name null, so no update is sent and the header switch keeps its
			// previous state.
			string sSwitchChildName = null;
			switch (_eHeaderType)
			{
				case EHeaderType.Buildings:
					sSwitchChildName = "grpBuildings";
					break;
				case EHeaderType.CurrencyShop:
					sSwitchChildName = "grpCurrencyShop";
					break;
				case EHeaderType.DefenseAcademy:
					sSwitchChildName = "grpDefenseAcademy";
					break;
				case EHeaderType.TrainingCenter:
					sSwitchChildName = "grpTrainingCenter";
					break;
			}

			if (!string.IsNullOrEmpty(sSwitchChildName))
			{
				NuiManager.Instance.SendUpdate(factory =>
				{
					// The switch is addressed as the window Name plus "@swtHeaderShop".
					SwitchProxy switchProxy = factory.Create<SwitchProxy>(string.Format("{0}@swtHeaderShop", Name));
					switchProxy.SetCurrentIndexByChildName(sSwitchChildName);
				});
			}
		}

		public static new void PreloadElements(PreloadTracker _tracker)
		{
			AddTemplate(_tracker, "GUI/Shop/BaseShopWindow.raw.nui", false);
		}

		public virtual void Open()
		{
			// Each Open adds one subscription, so Open and Close must be paired or
			// SetupShopItemCardEffect runs once per extra subscription.
			WindowStateChanged += OnWindowStateChanged;

			ClearCascadingEffect();
			HideShopItemCards();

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
			WindowStateChanged -= OnWindowStateChanged;

			Close(false);
			Application.Instance.AnyCardShopWindowIsOpen = false;
		}

		public override void OnNextFrame(float _deltaTime)
		{
			base.OnNextFrame(_deltaTime);

			float fNow = Application.Instance.CurrentView.Scene.Timer.Time;

			// Walks backwards so RemoveAt does not shift entries still to be visited. For example,
			// with entries due at 1.0, 1.1 and 1.2 and a time of 1.05, only the first plays and
			// the rest wait.
			for (int i = m_ItemCardCascadingEffect.Count - 1; i >= 0; --i)
			{
				KeyValuePair<float, string> pair = m_ItemCardCascadingEffect[i];
				if (pair.Key <= fNow)
				{
					PlayShopItemCardShow(m_ItemCardCascadingEffect[i].Value);
					m_ItemCardCascadingEffect.RemoveAt(i);
				}
			}
		}

		private void OnWindowStateChanged(EWindowState _oldState, EWindowState _newState)
		{
			// Only the Opening to Opened transition queues the card effect, so queued times should
			// be absolute scene times taken from then.
			if (_oldState == EWindowState.Opening && _newState == EWindowState.Opened)
			{
				SetupShopItemCardEffect();
			}
		}

		protected virtual void SetupShopItemCardEffect()
		{
		}

		protected virtual void HideShopItemCards()
		{
		}

		protected void AddCascadingEffect(float _time, string _cardPath)
		{
			m_ItemCardCascadingEffect.Add(new KeyValuePair<float, string>(_time, _cardPath));
		}

		protected void ClearCascadingEffect()
		{
			m_ItemCardCascadingEffect.Clear();
		}

		/// <summary>
		/// The card's animation proxy is named after the card plus ".aniShopItemCard@", and the
		/// method requests the Custom0End track. When Version.UseOldVersion is set, the Legacy
		/// variant sends the update instead.
		/// </summary>
		protected void PlayShopItemCardShow(string _sItemCardName)
		{
			if(Version.UseOldVersion)
			{
				PlayShopItemCardShowLegacy(_sItemCardName);
				return;
			}
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
				{
					AnimationProxy anim = _factory.Create<AnimationProxy>(_sItemCardName + ".aniShopItemCard@");
					anim.CurrentState = new AnimationProxy.State()
					{
						NextTrack = EAnimationTrack.Custom0End
					};
				});
		}

		/// <summary>
		/// Hide clears the start track and requests Custom0Begin on the same proxy.
		/// </summary>
		protected void PlayShopItemCardHide(string _sItemCardName)
		{
			if(Version.UseOldVersion)
			{
				PlayShopItemCardHideLegacy(_sItemCardName);
				return;
			}

			NuiManager.Instance.SendUpdate(delegate (ProxyFactory _factory)
			{
				AnimationProxy anim = _factory.Create<AnimationProxy>(_sItemCardName + ".aniShopItemCard@");
				anim.CurrentState = new AnimationProxy.State()
				{
				    StartTrack = EAnimationTrack.None,
					NextTrack = EAnimationTrack.Custom0Begin
				};
			});
		}
		
		protected void PlayShopItemCardShowLegacy(string _sItemCardName)
		{
			NuiManager.Instance.SendUpdate(delegate (ProxyFactory factory)
			{
				AnimationProxy anim = factory.Create<AnimationProxy>(_sItemCardName + ".aniShopItemCard@");
				anim.CurrentState = new AnimationProxy.State()
				{
					NextTrack = EAnimationTrack.Custom0End
				};
			});
		}
		
		protected void PlayShopItemCardHideLegacy(string _sItemCardName)
		{
			NuiManager.Instance.SendUpdate(delegate (ProxyFactory factory)
			{
				AnimationProxy anim = factory.Create<AnimationProxy>(_sItemCardName + ".aniShopItemCard@");
				anim.CurrentState = new AnimationProxy.State()
				{
				    StartTrack = EAnimationTrack.None,
					NextTrack = EAnimationTrack.Custom0Begin
				};
			});
		}
	}
}
