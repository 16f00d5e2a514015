/*
 * Controls one inventory button whose element paths all start with the given node path, including
 * four use-count icons built from a fixed path table. PlayAnimation starts the glow, disables each
 * icon and queues one timed activation per icon. OnNextFrame, called each frame, lights queued
 * icons as their time passes and, after the last one, refreshes the available item points when in
 * combat. UpdateItemAmount separately shows the inventory item count outside combat.
 */
using System;
using System.Collections.Generic;
using Frontend.View;
using Magma.NUI;
using Magma.NUI.Proxy;
using Frontend.UI.Util;

namespace Frontend.UI.Windows.Inventory
{
	public class InventoryAccessButton
	{
		public enum EUseCountIcon
		{
			None,
			Common0,
			Common1,
			Common2,
			Rare
		}

		public InventoryAccessButton(string _sNodePath)
		{
			m_sNodePath = _sNodePath;
			m_ItemUseCountIcons = new Dictionary<EUseCountIcon, ItemUseCountIcon>();
			foreach (KeyValuePair<EUseCountIcon, string> path in ITEM_USE_COUNT_ICON_ELEMENT_PATHS)
			{
				m_ItemUseCountIcons.Add(path.Key, new ItemUseCountIcon(m_sNodePath + path.Value));
			}
		}

		#region Public API
		public void SetUseCountIconState(EUseCountIcon _eIcon, ItemUseCountIcon.EUseCountIconState _eState, bool _bAnimate = true)
		{
			m_ItemUseCountIcons[_eIcon].SetState(_eState, _bAnimate);
		}

		public void PlayAnimation()
		{
			m_TimeAnimationStart = DateTime.UtcNow;
			NuiManager.Instance.SendUpdate(factory =>
			{
				AnimationProxy proxy_Animation = factory.Create<AnimationProxy>(string.Format("{0}@aniGlow", m_sNodePath));
				proxy_Animation.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom0Begin };
			});

			m_IconAnimation = new List<Tuple<double, EUseCountIcon>>();

			// The += inside the loop adds 250 before each entry is stored, so with four icons the
			// activations fall at 950, 1200, 1450 and 1700 ms after the start, in the dictionary's
			// enumeration order.
			double dStartAnimationTime = 700.0;

			foreach (var pair in m_ItemUseCountIcons)
			{
				SetUseCountIconState(pair.Key, ItemUseCountIcon.EUseCountIconState.Disabled, false);
				m_IconAnimation.Add(new Tuple<double, EUseCountIcon>(dStartAnimationTime += 250, pair.Key));
			}
		}

		/// <summary>
		/// At most one queued icon is handled per call, timed against the wall clock since
		/// PlayAnimation rather than the frame delta. The list is never empty while non-null, since
		/// it is set to null when its last entry is removed.
		/// </summary>
		public void OnNextFrame(float _fDeltaTime)
		{
			// Icon animation
			if (m_IconAnimation != null)
			{
				double dCurrentTime = (DateTime.UtcNow - m_TimeAnimationStart).TotalMilliseconds;

				if (m_IconAnimation[0].Item1 < dCurrentTime)
				{
					ItemUseCountIcon.EUseCountIconState eState = ItemUseCountIcon.EUseCountIconState.None;

					EUseCountIcon eIcon = m_IconAnimation[0].Item2;
					// Common icons light green and Rare lights purple; an icon with no matching
					// state is just dropped from the queue.
					switch (eIcon)
					{
						case EUseCountIcon.Common0:
						case EUseCountIcon.Common1:
						case EUseCountIcon.Common2:
							eState = ItemUseCountIcon.EUseCountIconState.EnabledGreen;
							break;
						case EUseCountIcon.Rare:
							eState = ItemUseCountIcon.EUseCountIconState.EnabledPurple;
							break;
					}
					if (eState != ItemUseCountIcon.EUseCountIconState.None)
						SetUseCountIconState(eIcon, eState);
					m_IconAnimation.RemoveAt(0);
					if (m_IconAnimation.Count == 0)
					{
						m_IconAnimation = null;

						// Update item count
						Application app = Application.Instance;
						if (app.CurrentViewType == EViewType.Combat && app.CombatView.CombatController != null)
							app.MainUI.UpdateAvailableItemPoints(app.CombatView.CombatController, true);

					}
				}
			}
		}

		/// <summary>
		/// In combat the count stays 0, so the count switch goes to index 0 and the label is left
		/// unchanged. Outside combat a total of, say, 5 selects index 1 and the label shows "5".
		/// </summary>
		public void UpdateItemAmount()
		{
			int iItemCount = 0;
			if (Application.Instance.CurrentViewType != EViewType.Combat)
				iItemCount = Application.Instance.PlayerInventory.GetTotalAmountItems();

			NuiManager.Instance.SendUpdate(factory =>
			{
				SwitchProxy proxy_switchItemCount = factory.Create<SwitchProxy>(string.Format("{0}@swtItemCountVisible", m_sNodePath));

				if (iItemCount > 0)
				{
					proxy_switchItemCount.CurrentIndex = 1;
					LabelProxy proxy_labelItemCount = factory.Create<LabelProxy>(string.Format("{0}@lblItemCount", m_sNodePath));
					proxy_labelItemCount.Text = "" + iItemCount;
				}
				else
				{
					proxy_switchItemCount.CurrentIndex = 0;
				}
			});
		}

		/// <summary>
		/// True from PlayAnimation until the last queued icon has been lit.
		/// </summary>
		public bool IsPlayingStartAnimation
		{
			get { return m_IconAnimation != null; }
		}

		#endregion

		#region Data
		/// <summary>
		/// Pending activations as (ms since m_TimeAnimationStart, icon), in ascending time; null
		/// when no animation runs.
		/// </summary>
		private List<Tuple<double, EUseCountIcon>> m_IconAnimation;
		private Dictionary<EUseCountIcon, ItemUseCountIcon> m_ItemUseCountIcons;
		private readonly Dictionary<EUseCountIcon, string> ITEM_USE_COUNT_ICON_ELEMENT_PATHS = new Dictionary<EUseCountIcon, string>
		{
			{EUseCountIcon.Common0,	"@ucincCommon0.ucicIcon@actInventoryAccessButtonCommon"},
			{EUseCountIcon.Common1,	"@ucincCommon1.ucicIcon@actInventoryAccessButtonCommon"},
			{EUseCountIcon.Common2,	"@ucincCommon2.ucicIcon@actInventoryAccessButtonCommon"},
			{EUseCountIcon.Rare,	"@ucincRare.ucicIcon@actInventoryAccessButtonRare"}
		};

		private DateTime m_TimeAnimationStart;
		private string m_sNodePath;
		private bool m_bEnabled;
		#endregion
	}
}
