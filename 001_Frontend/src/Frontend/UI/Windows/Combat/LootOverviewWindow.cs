/*
 * Shows the resources looted in an attack on a player base or an NPC base, with an optional reward
 * item for NPC bases. The resource rows are handled by LootOverviewContainer; this window forwards
 * ticks, view changes and resource changes to it. Both Open overloads initialise the container,
 * store the compact flag and reward id, turn event listening on, lay out the window and open it.
 * Close cleans the container and turns listening off. Layout asks the reward item sub-window for a
 * size event. OnSizeChanged stores its screen rect, and a mouse-up or touch-end on the item uses
 * that rect to anchor a tooltip.
 */
using Magma.NUI;
using Magma.NUI.Proxy;
using System;
using System.Collections.Generic;
using GameState;
using SyraLin.Math;
using Frontend.UI.Util;
using Frontend.MDExtensions;

namespace Frontend.UI.Windows.Combat
{
    /// <summary>
    /// Resource earned from an in-combat attack (including the gold from attack on NPCs).
    /// </summary>
    public class LootOverviewWindow<T> : Window<T> where T : UI
    {
        /// <summary>
        /// Created once for this window's Name and reused across opens: Init runs on each Open and
        /// Clean on Close.
        /// </summary>
        private LootOverviewContainer m_LootOverviewContainer = null;
        
		/// <summary>
		/// These screen rects are filled by OnSizeChanged and stay empty until the first size
		/// event; they anchor the reward tooltip.
		/// </summary>
		private BoundingRect m_RectConsumableRewardItem = new BoundingRect();
        private BoundingRect m_RectUnlockedItem = new BoundingRect();
        /// <summary>
        /// Only ids above 0 show a reward; the base overload sets -1.
        /// </summary>
        private int m_iRewardItemMDId;
        private bool m_bCompactMode = false;

        public LootOverviewWindow(T _ui) : base(_ui, "GUI/Combat/LootOverviewWindow.raw.nui", EWindowLayer.MainUIOverlays)
        {
            m_LootOverviewContainer = new LootOverviewContainer(Name);
        }

        public static void PreloadElements(SyraLin.Util.PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Combat/LootOverviewWindow.raw.nui");
        }

        public void Open(INPCBase _iNPCBase, bool _bCompactMode)
        {
            m_LootOverviewContainer.Init(_iNPCBase);

            // Update the layout
            m_bCompactMode = _bCompactMode;
            // Must be set before InitLayout, because the layout lambda reads this field to pick
            // the reward display.
            m_iRewardItemMDId = _iNPCBase.IdMDItemLoot;

            // Handlers are registered before layout so that the size event requested in InitLayout
            // reaches OnSizeChanged.
            ListenForEvents = true;
            
			InitLayout(_bCompactMode);
			Open(false);
        }

		public void Open(IBase _iBase, bool _bCompactMode)
        {
			m_LootOverviewContainer.Init(_iBase);

            // Update the layout
            m_bCompactMode = _bCompactMode;
            // -1 fails every "> 0" test, so player bases show no reward item and request no item
            // rect.
            m_iRewardItemMDId = -1;

            ListenForEvents = true;

            InitLayout(_bCompactMode);
            Open(false);
        }

        public void Close()
        {
			m_LootOverviewContainer.Clean();
            ListenForEvents = false;

            Close(false);
        }

        private void InitLayout(bool _bCompactMode)
        {
            NuiManager.Instance.SendUpdate(_factory =>
            {
                // use only in neutral combat
                BevelProxy bvlBackDrop = _factory.Create<BevelProxy>(Name + "@bvlBackDrop");
                bvlBackDrop.Visible = !_bCompactMode;

                // display a reward icon only in non-compact mode
                bool bShowRewardIcon = false;
                SwitchProxy swtRewardInfo = _factory.Create<SwitchProxy>(Name, "swtRewardInfo@");

                // A reward id of 0 or below, or compact mode, selects grpEmpty.
                if (m_iRewardItemMDId > 0 && !_bCompactMode)
                {
                    bShowRewardIcon = true;
                    GameStaticData.MDItem mdItem = GameStaticData.MDMain.Instance.Items.GetById(m_iRewardItemMDId);
                    // Auto-consume items are shown as an unlock image; all other items use the
                    // inventory item layout under ".consumableRewardItem".
                    if (mdItem.IsCategoryAutoConsume)
                    {
                        swtRewardInfo.SetCurrentIndexByChildName("grpUnlockItem");
                        BitmapProxy bmpUnlockImage = _factory.Create<BitmapProxy>(Name + "@bmpUnlockImage");
                        bmpUnlockImage.Texture = mdItem.GetIconReference();
                    }
                    else
                    {
                        swtRewardInfo.SetCurrentIndexByChildName("grpConsumableItem");
                        Inventory.InventoryDisplayItem.UpdateLayout(_factory, Name + ".consumableRewardItem", m_iRewardItemMDId);
                    }
                    // Requests the item's size event so the tooltip anchor rect gets filled.
                    UpdateLootedItemRect(_factory);
                }
                else
                {
                    swtRewardInfo.SetCurrentIndexByChildName("grpEmpty");
                }

                SwitchProxy swtRemainingLootVisible = _factory.Create<SwitchProxy>(Name, "swtRemainingLootVisible@");

                // display the remaining/currently looted resources in compact mode by default
                // but display it temporary in non-compact mode (where the reward icon is shown at the same time)
                // hide for Progress Camp
                swtRemainingLootVisible.CurrentIndex = (bShowRewardIcon || m_LootOverviewContainer.IsProgressCamp) ? 0 : 1;
            });
        }

        public void UpdateLootDisplay(Dictionary<GameStaticData.EResourceType, long> _lootData)
        {
            m_LootOverviewContainer.UpdateLootDisplay(_lootData);
        }

        public override void OnUIUpdateTick()
        {
            base.OnUIUpdateTick();
            m_LootOverviewContainer.OnUIUpdateTick();
        }

        public void SetShowAvailable(bool _showAvailable)
        {
            m_LootOverviewContainer.SetShowAvailable(_showAvailable);
        }

        public void ModifyResource(GameStaticData.EResourceType _eType, long _iAmount)
        {
            m_LootOverviewContainer.ModifyResource(_eType, _iAmount);
        }

        /// <summary>
        /// View changes only refresh the container while the window is open.
        /// </summary>
        private void OnViewChanged(object sender, EventArgs e)
        {
            if (IsOpen)
            {
                m_LootOverviewContainer.UpdateLootDisplay();
            }
        }

		/// <summary>
		/// The source names match the sub-windows chosen in UpdateLootedItemRect. The local
		/// bounding rect is transformed to screen space with the node's matrix.
		/// </summary>
		private void OnSizeChanged(Magma.NUI.Events.EventProperties _eventProperties)
		{
            if (_eventProperties.SourceName == "InventoryDisplayItem")
            {
                Magma.NUI.Events.WindowSizeEventData eventData = (Magma.NUI.Events.WindowSizeEventData)_eventProperties.Data;
                m_RectConsumableRewardItem = Matrix3x2.TransformRect(eventData.NodeToScreenMatrix, eventData.BoundingRectLocal);
            }
            else if (_eventProperties.SourceName == "wndUnlockItem")
            {
                Magma.NUI.Events.WindowSizeEventData eventData = (Magma.NUI.Events.WindowSizeEventData)_eventProperties.Data;
                m_RectUnlockedItem = Matrix3x2.TransformRect(eventData.NodeToScreenMatrix, eventData.BoundingRectLocal);
            }
		}

		/// <summary>
		/// The anchor is relative to the main window's centre: x at the item's centre and y at its
		/// top edge. For example, an item centred at x 700 under a window centred at 640 gives
		/// fAnchorX 60.
		/// </summary>
		private void OnInputDeviceUp(Magma.NUI.Events.EventProperties _eventProperties)
		{
            bool bTriggerEvent = false;
            float fAnchorX = 0f;
            float fAnchorY = 0f;
            // Only presses whose source path lies inside one of the two reward sub-windows open
            // the tooltip.
            if (_eventProperties.SourcePath.Contains(".consumableRewardItem."))
            {
                fAnchorX = m_RectConsumableRewardItem.Center.X - Application.Instance.MainUI.MainWindow.Rect.Center.X;
				fAnchorY = m_RectConsumableRewardItem.TopLeft.Y - Application.Instance.MainUI.MainWindow.Rect.Center.Y;
                bTriggerEvent = true;
            }
            else if (_eventProperties.SourcePath.Contains(".wndUnlockItem."))
            {
                fAnchorX = m_RectUnlockedItem.Center.X - Application.Instance.MainUI.MainWindow.Rect.Center.X;
				fAnchorY = m_RectUnlockedItem.TopLeft.Y - Application.Instance.MainUI.MainWindow.Rect.Center.Y;
                bTriggerEvent = true;
            }
            if (bTriggerEvent)
            {
                Application.Instance.MainUI.ShowConsumableItemTooltip(m_iRewardItemMDId, fAnchorX, fAnchorY);
            }
		}

        private void UpdateLootedItemRect(ProxyFactory _factory)
        {
            string sSubPath = null;
            // Without a reward id above 0 no sub-window is chosen and no size event is requested.
            if (m_iRewardItemMDId > 0)
            {
                GameStaticData.MDItem mdItem = GameStaticData.MDMain.Instance.Items.GetById(m_iRewardItemMDId);
                sSubPath = mdItem.IsCategoryAutoConsume ? "@wndUnlockItem" : "@InventoryDisplayItem";
            }

            if (!string.IsNullOrEmpty(sSubPath))
            {
                WindowProxy wndConsumableRewardItem = _factory.Create<WindowProxy>(Name + sSubPath);
                wndConsumableRewardItem.SendSizeChangedEvent();
            }
        }

        /// <summary>
        /// Write-only switch: true adds the ViewChanged subscription and three input and size
        /// handlers, and false removes them all.
        /// </summary>
        private bool ListenForEvents
        {
            set
            {
                if (value)
                {
                    Application.Instance.ViewChanged += OnViewChanged;
					EventHandlers[Magma.NUI.Events.EventType.TouchEnd] = OnInputDeviceUp;
					EventHandlers[Magma.NUI.Events.EventType.MouseButtonUp] = OnInputDeviceUp;
                    EventHandlers[Magma.NUI.Events.EventType.SizeChanged] = OnSizeChanged;
                }
                else
                {
                    Application.Instance.ViewChanged -= OnViewChanged;
					EventHandlers[Magma.NUI.Events.EventType.TouchEnd] = null;
					EventHandlers[Magma.NUI.Events.EventType.MouseButtonUp] = null;
					EventHandlers[Magma.NUI.Events.EventType.SizeChanged] = null;
                }
            }
        }
    }
}
