/*
 * Shows a popup that offers to refill command points or support points up to their maximum
 * storage. The player can pay with the grind resource, or with premium currency for the part their
 * grind cannot cover. Open works out the costs from the player's storage and the MDMain exchange
 * rules, builds the localized texts and sends them to the NUI proxies in one SendUpdate batch. It
 * then registers the window with the back-button and achievement controllers and shows it. Clicks
 * and the back button report the choice through the callback given to Open as a (confirmed, cost)
 * pair and close the window, and Close undoes what Open registered. When Version.UseOldVersion is
 * set, Open, Close and the click handler hand off to OpenOld, CloseOld and OnButtonClickedOld,
 * which skip the base-change subscription and the grind re-check.
 */
using System;
using System.Collections.Generic;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.UI.Util;
using GameState;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Network;
using SyraLin.Util;
using SimulationShared;
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;
using GameStaticData;
using Frontend.Helper;

namespace Frontend.UI.Windows.Main
{
    /// <summary>
    /// Popup on the Popup2 layer, built from the PointsConfirmationWindow NUI template. It also
    /// handles the back button and reports itself to the achievement system while open.
    /// </summary>
    public class PointsConfirmationWindow : Window<MainUI>, IAchievementDataProviderUIWindowOpen, IBtnBackBehaviour
    {
        /// <summary>
        /// Receives the outcome: (false, 0) on cancel or failure, (true, -1) when grind is chosen,
        /// and (true, m_PremiumCosts) when premium is chosen. Set by Open or OpenOld and read by
        /// every click path.
        /// </summary>
        private Action<bool, long> m_Callback;

        /// <summary>
        /// Texts are rebuilt on each Open. The goto-shop pair is used only by the premium button,
        /// which passes it on to the missing-currency window when spendable premium is too low.
        /// </summary>
        private string m_WindowMessageBody;
        private string m_WindowMessageTitle;
        private string m_WindowGotoShopBody;
        private string m_WindowGotoShopTitle;

        /// <summary>
        /// Premium price of the grind still missing after the player's own grind is used. It is
        /// shown on the premium button and compared with spendable premium currency on click.
        /// </summary>
        private long m_PremiumCosts;
        /// <summary>
        /// Grind the player can spend now, capped at what a full refill needs. Only Open sets it.
        /// OnBaseChanged and OnButtonClicked re-check that the player still holds this much.
        /// </summary>
        private double m_fGrindCost;

        public PointsConfirmationWindow(MainUI _UI)
            : base(_UI,
            "GUI/PointsConfirmationWindow.raw.nui",
            EWindowLayer.Popup2, "", true)
        {
            // Every control click in the window goes through one handler, which dispatches on the
            // source control name.
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
        }

        public static void PreloadElements(PreloadTracker _tracker)
        {
            // Adds the window's NUI template to the preload tracker under the same path the
            // constructor uses.
            AddTemplate(_tracker, "GUI/PointsConfirmationWindow.raw.nui", false);
        }

        /// <summary>
        /// Computes refill costs for _type, fills the window and shows it. Only CommandPoints and
        /// SupportPoints set a max storage and a research level; any other type keeps both at 0, so
        /// the missing amount is 0.
        /// </summary>
        public void Open(EResourceType _type, Action<bool, long> _callback)
        {
            if (Version.UseOldVersion)
            {
                OpenOld(_type, _callback);
                return;
            }

            // Registered first so the back button is routed to this window; Close and CloseOld
            // deregister it.
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            m_Callback = _callback;
            IPlayer OWN_PLAYER = Frontend.Data.DataManager.OwnPlayer;
            // Subscribing to the main base lets OnBaseChanged close the window if the player's
            // grind drops below m_fGrindCost. Close removes the same handler, so Open and Close
            // must stay paired or the handler is added more than once.
            if (OWN_PLAYER != null)
            {
                IBase BASE = OWN_PLAYER.GetMainBase();
                if (BASE != null)
                {
                    BASE.OnChange += OnBaseChanged;
                }
            }
            else
            {
                // With no own player there is nothing to price. The caller gets (false, 0) and the
                // window is not shown.
                if (_callback != null)
                {
                    _callback.Invoke(false, 0);
                }
                return;
            }

            // Current stored amount of the requested points. .Value expects the player to have
            // resource info for this type.
            ResourceInfo RESOURCE_INFO = OWN_PLAYER.GetResourceInfo(_type).Value;
            double fStorage = RESOURCE_INFO.Storage;
            Frontend.Data.DataManager.GetCurrentServerStep();

            // Level passed to every exchange call below: offense research for command points,
            // defense research for support points.
            int iAttackLevel = 0;

            double fMaxStorage = 0;
            switch (_type)
            {
                case EResourceType.CommandPoints:
                    {
                        fMaxStorage = OWN_PLAYER.CommandPointResourceMaxStorage;
                        iAttackLevel = OWN_PLAYER.GetMainBase().GetOffenseResearchLevel();
                    }
                    break;
                case EResourceType.SupportPoints:
                    {
                        fMaxStorage = OWN_PLAYER.SupportPointResourceMaxStorage;
                        iAttackLevel = OWN_PLAYER.GetMainBase().GetDefenseResearchLevel();
                    }
                    break;
            }

            // Grind the player holds now; this caps what the grind option can spend.
            double fCurrentGrind = OWN_PLAYER.GetResourceCount(EResourceType.GrindResource);
            // Cost chain, e.g. max 100 and storage 40 leave 60 points missing. These are converted
            // to grind and rounded up to whole grind; Math.Max turns storage above max into 0
            // missing. If that gives 30 grind and the player owns 20, m_fGrindCost is 20. Those 20
            // grind convert back to points, and the 10 grind still missing are priced in premium.
            double fPotentialGrind = (long)Math.Ceiling(MDMain.Instance.Exchange.GetExchangeAmount(_type,
                EResourceType.GrindResource, Math.Max(0, fMaxStorage - fStorage), iAttackLevel));
            m_fGrindCost = Math.Min(fCurrentGrind, fPotentialGrind);
            // Points the affordable grind buys, rounded down to a whole amount.
            long iPointsFromGrind = (long)Math.Floor(MDMain.Instance.Exchange.GetExchangeAmount(EResourceType.GrindResource,
                _type, m_fGrindCost, iAttackLevel));

            // Zero when the player's grind covers the whole refill; otherwise the grind that
            // premium has to pay for.
            double fRemainingPotentialGrind = fPotentialGrind - m_fGrindCost;

            m_PremiumCosts = MDMain.Instance.Exchange.GetPremiumCostForResource(EResourceType.GrindResource, fRemainingPotentialGrind, iAttackLevel);

            // The grind option shows only when affordable grind buys at least one whole point. The
            // premium option shows only when storage plus those points is still below max and
            // premium has a positive price. With 40 stored, 40 from grind and max 100, both show.
            bool bShowGrind = iPointsFromGrind >= 1;
            bool bShowPremium = (fStorage + iPointsFromGrind) < fMaxStorage && m_PremiumCosts > 0;

            // Picks the title, body and shop texts per points type. When premium shows, the body
            // is a missing-resources text; otherwise it is a refill text quoting the grind needed
            // for the whole missing amount.
            switch (_type)
            {
                case EResourceType.CommandPoints:
                    m_WindowMessageTitle = Localization.Translate("CommandPointsMissingResourcesTitle");
                    if (bShowPremium)
                    {
                        if (bShowGrind)
                        {
                            // Both options available: the text quotes the full missing points and
                            // the full grind need.
                            m_WindowMessageBody = Localization.TranslateFormat(
                          "CommandPointsMissingResourcesMessage",
                          Localization.DynamicTranslate(MDResourceType.GetDisplayName(_type)),
                          Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.GrindResource)),
                          Numbers.Format(fMaxStorage - fStorage, Numbers.ERoundingMode.Floor),
                          Numbers.Format(fPotentialGrind, Numbers.ERoundingMode.Floor));
                        }
                        else
                        {
                            // No grind option: the text quotes the grind still missing after the
                            // player's own grind instead of the full grind need.
                            m_WindowMessageBody = Localization.TranslateFormat(
                          "CommandPointsMissingResourcesNoGrindMessage",
                          Localization.DynamicTranslate(MDResourceType.GetDisplayName(_type)),
                          Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.GrindResource)),
                          Numbers.Format(fMaxStorage - fStorage, Numbers.ERoundingMode.Floor),
                          Numbers.Format(fRemainingPotentialGrind, Numbers.ERoundingMode.Floor));
                        }
                    }
                    else
                    {
                        m_WindowMessageBody = Localization.TranslateFormat(
                          "CommandPointsRefillXWithY",
                          Numbers.Format(fPotentialGrind, Numbers.ERoundingMode.Floor),
                          Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.GrindResource)),
                          Numbers.Format(fMaxStorage - fStorage, Numbers.ERoundingMode.Floor),
                          Localization.DynamicTranslate(MDResourceType.GetDisplayName(_type)));
                    }
                    // Shop texts name the premium currency and are shown only when the player
                    // cannot afford the premium price.
                    m_WindowGotoShopTitle = Localization.Translate("CommandPointsMissingResourcesGotoShopTitle");
                    m_WindowGotoShopBody = Localization.TranslateFormat(
                        "CommandPointsMissingResourcesGotoShopMessage",
                        Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium)));
                    break;

                case EResourceType.SupportPoints:
                    m_WindowMessageTitle = Localization.Translate("SupportPointsMissingResourcesTitle");
                    if (bShowPremium)
                    {
                        // Support points use one missing-resources text, whether or not the grind
                        // option shows.
                        m_WindowMessageBody = Localization.TranslateFormat(
                          "SupportPointsMissingResourcesMessage ",
                          Localization.DynamicTranslate(MDResourceType.GetDisplayName(_type)),
                          Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.GrindResource)),
                          Numbers.Format(fMaxStorage - fStorage, Numbers.ERoundingMode.Floor),
                          Numbers.Format(fPotentialGrind, Numbers.ERoundingMode.Floor));
                    }
                    else
                    {
                        m_WindowMessageBody = Localization.TranslateFormat(
                          "SupportPointsRefillXWithY ",
                          Numbers.Format(fPotentialGrind, Numbers.ERoundingMode.Floor),
                          Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.GrindResource)),
                          Numbers.Format(fMaxStorage - fStorage, Numbers.ERoundingMode.Floor),
                          Localization.DynamicTranslate(MDResourceType.GetDisplayName(_type)));
                    }
                    m_WindowGotoShopTitle = Localization.Translate("SupportPointsMissingResourcesGotoShopTitle");
                    m_WindowGotoShopBody = Localization.TranslateFormat(
                        "SupportPointsMissingResourcesGotoShopMessage",
                        Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium)));
                    break;
            }

            // All proxy changes go into one SendUpdate batch. The delegate captures the flags and
            // amounts computed above, so they must be final before this call.
            NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
                {
                    LabelProxy lblTitle = _factory.Create<LabelProxy>(Name + "@lblTitle");
                    lblTitle.Text = m_WindowMessageTitle;

                    LabelProxy lblMessage = _factory.Create<LabelProxy>(Name + "@lblMessage");
                    lblMessage.Text = m_WindowMessageBody;

                    // Each switch takes page 0 when its option applies and page 1 otherwise. The
                    // divider takes 0 only when both options are present.
                    SwitchProxy swtGrind = _factory.Create<SwitchProxy>(Name + ".swtGrind@");
                    swtGrind.CurrentIndex = bShowGrind ? 0 : 1;
                    swtGrind = _factory.Create<SwitchProxy>(Name + ".swtDivider@");
                    swtGrind.CurrentIndex = (bShowGrind && bShowPremium) ? 0 : 1;
                    swtGrind = _factory.Create<SwitchProxy>(Name + ".swtPremium@");
                    swtGrind.CurrentIndex = bShowPremium ? 0 : 1;

                    // Header icons show the points type being refilled.
                    SetResourceIcon(_factory, _type);

                    if (bShowGrind)
                    {
                        // The grind button's top label shows the points gained, and its resource
                        // list gets one grind entry with the grind that will be spent.
                        LabelProxy lblPointsGrind = _factory.Create<LabelProxy>(Name + ".lblPointsGrind@lblText");
                        lblPointsGrind.Text = Numbers.Format(iPointsFromGrind, Numbers.ERoundingMode.Floor);

                        List<ListBoxChild> _childrenPrem = new List<ListBoxChild>();
                        // The children list is attached first and filled afterwards. Entries are
                        // then reached by path, such as btnGrind.lstResources.lblGrind.
                        ListBoxProxy lstResourcesGrind = _factory.Create<ListBoxProxy>(Name + ".btnGrind@lstResources");
                        lstResourcesGrind.Children = _childrenPrem;

                        _childrenPrem.Add(new ListBoxChild("IconLabel", "lblGrind"));


                        lblPointsGrind = _factory.Create<LabelProxy>(Name + ".btnGrind.lstResources.lblGrind@lblText");
                        lblPointsGrind.Text = Numbers.Format(m_fGrindCost, Numbers.ERoundingMode.Floor);

                        BitmapProxy imgGrind = _factory.Create<BitmapProxy>(Name + ".btnGrind.lstResources.lblGrind@imgIcon");
                        imgGrind.Texture = MDResourceType.GetIcon(EResourceType.GrindResource);
                        // Icons inside the resource lists are fixed at 15 scaled points in each
                        // direction.
                        imgGrind.DesiredWidth = new Measure { Count = 15, Unit = Unit.ScaledPoint };
                        imgGrind.DesiredHeight = new Measure { Count = 15, Unit = Unit.ScaledPoint };
                    }

                    if (bShowPremium)
                    {
                        LabelProxy lblPointsPremium = _factory.Create<LabelProxy>(Name + ".lblPointsPremium@lblText");
                        // The premium button's top label shows the full missing amount, because
                        // premium together with the player's grind fills storage to max.
                        lblPointsPremium.Text = Numbers.Format(fMaxStorage - fStorage, Numbers.ERoundingMode.Floor);

                        List<ListBoxChild> _childrenPrem = new List<ListBoxChild>();
                        ListBoxProxy lstResourcesPremium = _factory.Create<ListBoxProxy>(Name + ".btnPremium@lstResources");
                        lstResourcesPremium.Children = _childrenPrem;

                        _childrenPrem.Add(new ListBoxChild("IconLabel", "lblPremium"));

                        lblPointsPremium = _factory.Create<LabelProxy>(Name + ".btnPremium.lstResources.lblPremium@lblText");
                        // The premium cost is rounded up for display, unlike the floored grind and
                        // point figures.
                        lblPointsPremium.Text = Numbers.Format(m_PremiumCosts, Numbers.ERoundingMode.Ceiling);

                        BitmapProxy imgPremium = _factory.Create<BitmapProxy>(Name + ".btnPremium.lstResources.lblPremium@imgIcon");
                        imgPremium.Texture = MDResourceType.GetIcon(EResourceType.Premium);
                        imgPremium.DesiredWidth = new Measure { Count = 15, Unit = Unit.ScaledPoint };
                        imgPremium.DesiredHeight = new Measure { Count = 15, Unit = Unit.ScaledPoint };
                        // Red marks a premium cost above the player's spendable premium currency.
                        // A click then opens the missing-currency window instead of paying.
                        if (m_PremiumCosts > DataManager.User.Inventory.GetSpendablePremiumCurrency())
                        {
                            lblPointsPremium.Color = "CodeRed";
                        }
                        else
                        {
                            lblPointsPremium.Color = "CodeWhite";
                        }

                        // When grind is also usable, the premium button lists the grind it spends
                        // as a second entry. This is because the premium price covers only what
                        // remains after m_fGrindCost.
                        if (bShowGrind)
                        {
                            _childrenPrem.Add(new ListBoxChild("IconLabel", "lblGrind"));

                            lblPointsPremium = _factory.Create<LabelProxy>(Name + ".btnPremium.lstResources.lblGrind@lblText");
                            lblPointsPremium.Text = Numbers.Format(m_fGrindCost, Numbers.ERoundingMode.Floor);

                            imgPremium = _factory.Create<BitmapProxy>(Name + ".btnPremium.lstResources.lblGrind@imgIcon");
                            imgPremium.DesiredWidth = new Measure { Count = 15, Unit = Unit.ScaledPoint };
                            imgPremium.DesiredHeight = new Measure { Count = 15, Unit = Unit.ScaledPoint };
                            imgPremium.Texture = MDResourceType.GetIcon(EResourceType.GrindResource);
                        }
                    }
                });

            // Registering as data provider and then updating lets the achievement system see this
            // window as open through GetUIWindowOpen. Close reverses this in the same order.
            AchievementController.Instance.RegisterDataProvider(this);
            AchievementController.Instance.UpdateCurrentAchievement();

            // Shown last, after the texts and proxies are set.
            Open();
        }

        /// <summary>
        /// Same cost calculation and layout as Open. The grind cost is kept in a local instead of
        /// m_fGrindCost, and no base-change handler is added.
        /// </summary>
        public void OpenOld(EResourceType _type, Action<bool, long> _callback)
        {
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            m_Callback = _callback;
            IPlayer OWN_PLAYER = Frontend.Data.DataManager.OwnPlayer;

            ResourceInfo RESOURCE_INFO = OWN_PLAYER.GetResourceInfo(_type).Value;
            double fStorage = RESOURCE_INFO.Storage;
            // The return value of this call is not used here.
            Frontend.Data.DataManager.GetCurrentServerStep();

            int iAttackLevel = 0;

            double fMaxStorage = 0;
            switch (_type)
            {
                case EResourceType.CommandPoints:
                    {
                        fMaxStorage = OWN_PLAYER.CommandPointResourceMaxStorage;
                        iAttackLevel = OWN_PLAYER.GetMainBase().GetOffenseResearchLevel();
                    }
                    break;
                case EResourceType.SupportPoints:
                    {
                        fMaxStorage = OWN_PLAYER.SupportPointResourceMaxStorage;
                        iAttackLevel = OWN_PLAYER.GetMainBase().GetDefenseResearchLevel();
                    }
                    break;
            }

            double fCurrentGrind = OWN_PLAYER.GetResourceCount(EResourceType.GrindResource);
            // Full refill need in whole grind, rounded up as in Open.
            double fPotentialGrind = (long)Math.Ceiling(MDMain.Instance.Exchange.GetExchangeAmount(_type,
                EResourceType.GrindResource, Math.Max(0, fMaxStorage - fStorage), iAttackLevel));
            double fGrindCost = Math.Min(fCurrentGrind, fPotentialGrind);
            long iPointsFromGrind = (long)Math.Floor(MDMain.Instance.Exchange.GetExchangeAmount(EResourceType.GrindResource,
                _type, fGrindCost, iAttackLevel));

            double fRemainingPotentialGrind = fPotentialGrind - fGrindCost;

            m_PremiumCosts = MDMain.Instance.Exchange.GetPremiumCostForResource(EResourceType.GrindResource, fRemainingPotentialGrind, iAttackLevel);

            // Same visibility rules as Open: at least one point from grind, and a shortfall with a
            // positive premium price.
            bool bShowGrind = iPointsFromGrind >= 1;
            bool bShowPremium = (fStorage + iPointsFromGrind) < fMaxStorage && m_PremiumCosts > 0;

            switch (_type)
            {
                case EResourceType.CommandPoints:
                    m_WindowMessageTitle = Localization.Translate("CommandPointsMissingResourcesTitle");
                    if (bShowPremium)
                    {
                        // This text takes the premium display name as an extra argument before the
                        // grind name, and has no separate no-grind variant.
                        m_WindowMessageBody = Localization.TranslateFormat(
                          "CommandPointsMissingResourcesMessage",
                          Localization.DynamicTranslate(MDResourceType.GetDisplayName(_type)),
                          Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium)),
                          Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.GrindResource)),
                          Numbers.Format(fMaxStorage - fStorage, Numbers.ERoundingMode.Floor),
                          Numbers.Format(fPotentialGrind, Numbers.ERoundingMode.Floor));
                    }
                    else
                    {
                        m_WindowMessageBody = Localization.TranslateFormat(
                          "CommandPointsRefillXWithY",
                          Numbers.Format(fPotentialGrind, Numbers.ERoundingMode.Floor),
                          Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.GrindResource)),
                          Numbers.Format(fMaxStorage - fStorage, Numbers.ERoundingMode.Floor),
                          Localization.DynamicTranslate(MDResourceType.GetDisplayName(_type)));
                    }
                    m_WindowGotoShopTitle = Localization.Translate("CommandPointsMissingResourcesGotoShopTitle");
                    m_WindowGotoShopBody = Localization.TranslateFormat(
                        "CommandPointsMissingResourcesGotoShopMessage",
                        Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium)));
                    break;

                case EResourceType.SupportPoints:
                    m_WindowMessageTitle = Localization.Translate("SupportPointsMissingResourcesTitle");
                    if (bShowPremium)
                    {
                        m_WindowMessageBody = Localization.TranslateFormat(
                          "SupportPointsMissingResourcesMessage ",
                          Localization.DynamicTranslate(MDResourceType.GetDisplayName(_type)),
                          Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium)),
                          Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.GrindResource)),
                          Numbers.Format(fMaxStorage - fStorage, Numbers.ERoundingMode.Floor),
                          Numbers.Format(fPotentialGrind, Numbers.ERoundingMode.Floor));
                    }
                    else
                    {
                        m_WindowMessageBody = Localization.TranslateFormat(
                          "SupportPointsRefillXWithY ",
                          Numbers.Format(fPotentialGrind, Numbers.ERoundingMode.Floor),
                          Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.GrindResource)),
                          Numbers.Format(fMaxStorage - fStorage, Numbers.ERoundingMode.Floor),
                          Localization.DynamicTranslate(MDResourceType.GetDisplayName(_type)));
                    }
                    m_WindowGotoShopTitle = Localization.Translate("SupportPointsMissingResourcesGotoShopTitle");
                    m_WindowGotoShopBody = Localization.TranslateFormat(
                        "SupportPointsMissingResourcesGotoShopMessage",
                        Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium)));
                    break;
            }

            // Same proxy layout as Open, filled from the locals of this method.
            NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
                {
                    LabelProxy lblTitle = _factory.Create<LabelProxy>(Name + "@lblTitle");
                    lblTitle.Text = m_WindowMessageTitle;

                    LabelProxy lblMessage = _factory.Create<LabelProxy>(Name + "@lblMessage");
                    lblMessage.Text = m_WindowMessageBody;

                    SwitchProxy swtGrind = _factory.Create<SwitchProxy>(Name + ".swtGrind@");
                    swtGrind.CurrentIndex = bShowGrind ? 0 : 1;
                    swtGrind = _factory.Create<SwitchProxy>(Name + ".swtDivider@");
                    swtGrind.CurrentIndex = (bShowGrind && bShowPremium) ? 0 : 1;
                    swtGrind = _factory.Create<SwitchProxy>(Name + ".swtPremium@");
                    swtGrind.CurrentIndex = bShowPremium ? 0 : 1;

                    SetResourceIcon(_factory, _type);

                    if (bShowGrind)
                    {
                        LabelProxy lblPointsGrind = _factory.Create<LabelProxy>(Name + ".lblPointsGrind@lblText");
                        lblPointsGrind.Text = Numbers.Format(iPointsFromGrind, Numbers.ERoundingMode.Floor);

                        // Single grind entry holding the local grind cost.
                        List<ListBoxChild> _childrenGrind = new List<ListBoxChild>();
                        ListBoxProxy lstResourcesGrind = _factory.Create<ListBoxProxy>(Name + ".btnGrind@lstResources");
                        lstResourcesGrind.Children = _childrenGrind;

                        _childrenGrind.Add(new ListBoxChild("IconLabel", "lblGrind"));

                        lblPointsGrind = _factory.Create<LabelProxy>(Name + ".btnGrind.lstResources.lblGrind@lblText");
                        lblPointsGrind.Text = Numbers.Format(fGrindCost, Numbers.ERoundingMode.Floor);

                        BitmapProxy imgGrind = _factory.Create<BitmapProxy>(Name + ".btnGrind.lstResources.lblGrind@imgIcon");
                        imgGrind.Texture = MDResourceType.GetIcon(EResourceType.GrindResource);
                        imgGrind.DesiredWidth = new Measure { Count = 15, Unit = Unit.ScaledPoint };
                        imgGrind.DesiredHeight = new Measure { Count = 15, Unit = Unit.ScaledPoint };
                    }

                    if (bShowPremium)
                    {
                        LabelProxy lblPointsPremium = _factory.Create<LabelProxy>(Name + ".lblPointsPremium@lblText");
                        lblPointsPremium.Text = Numbers.Format(fMaxStorage - fStorage, Numbers.ERoundingMode.Floor);

                        List<ListBoxChild> _childrenPrem = new List<ListBoxChild>();
                        ListBoxProxy lstResourcesPremium = _factory.Create<ListBoxProxy>(Name + ".btnPremium@lstResources");
                        lstResourcesPremium.Children = _childrenPrem;

                        _childrenPrem.Add(new ListBoxChild("IconLabel", "lblPremium"));

                        lblPointsPremium = _factory.Create<LabelProxy>(Name + ".btnPremium.lstResources.lblPremium@lblText");
                        // Premium cost rounded up; the colour below compares it with spendable
                        // premium currency.
                        lblPointsPremium.Text = Numbers.Format(m_PremiumCosts, Numbers.ERoundingMode.Ceiling);

                        BitmapProxy imgPremium = _factory.Create<BitmapProxy>(Name + ".btnPremium.lstResources.lblPremium@imgIcon");
                        imgPremium.Texture = MDResourceType.GetIcon(EResourceType.Premium);
                        imgPremium.DesiredWidth = new Measure { Count = 15, Unit = Unit.ScaledPoint };
                        imgPremium.DesiredHeight = new Measure { Count = 15, Unit = Unit.ScaledPoint };
                        if (m_PremiumCosts > DataManager.User.Inventory.GetSpendablePremiumCurrency())
                        {
                            lblPointsPremium.Color = "CodeRed";
                        }
                        else
                        {
                            lblPointsPremium.Color = "CodeWhite";
                        }

                        // The premium button also lists the grind it spends when the grind option
                        // applies.
                        if (bShowGrind)
                        {
                            _childrenPrem.Add(new ListBoxChild("IconLabel", "lblGrind"));

                            lblPointsPremium = _factory.Create<LabelProxy>(Name + ".btnPremium.lstResources.lblGrind@lblText");
                            lblPointsPremium.Text = Numbers.Format(fGrindCost, Numbers.ERoundingMode.Floor);

                            imgPremium = _factory.Create<BitmapProxy>(Name + ".btnPremium.lstResources.lblGrind@imgIcon");
                            imgPremium.DesiredWidth = new Measure { Count = 15, Unit = Unit.ScaledPoint };
                            imgPremium.DesiredHeight = new Measure { Count = 15, Unit = Unit.ScaledPoint };
                            imgPremium.Texture = MDResourceType.GetIcon(EResourceType.GrindResource);
                        }
                    }
                });

            // Achievement registration mirrors Open and is reversed in CloseOld.
            AchievementController.Instance.RegisterDataProvider(this);
            AchievementController.Instance.UpdateCurrentAchievement();

            Open();
        }

        /// <summary>
        /// Undoes what Open set up. It removes the base handler and the achievement provider, with
        /// an update so the current achievement reflects the closing. It then removes the
        /// back-button entry and closes through the base Close(false).
        /// </summary>
        public void Close()
        {
            if (Version.UseOldVersion)
            {
                CloseOld();
                return;
            }

            // The player and base are looked up again; if either is null, the unsubscribe is
            // skipped.
            IPlayer OWN_PLAYER = Frontend.Data.DataManager.OwnPlayer;
            if (OWN_PLAYER != null)
            {
                IBase BASE = OWN_PLAYER.GetMainBase();
                if (BASE != null)
                {
                    BASE.OnChange -= OnBaseChanged;
                }
            }
            AchievementController.Instance.DeregisterDataProvider(this);
            AchievementController.Instance.UpdateCurrentAchievement();
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            Close(false);
        }

        /// <summary>
        /// Pairs with OpenOld, which adds no base handler, so only the achievement and back-button
        /// registrations are undone.
        /// </summary>
        public void CloseOld()
        {
            AchievementController.Instance.DeregisterDataProvider(this);
            AchievementController.Instance.UpdateCurrentAchievement();
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            Close(false);
        }

        /// <summary>
        /// Both option headers use the icon of the points type being refilled, not the icon of the
        /// currency paid.
        /// </summary>
        private void SetResourceIcon(ProxyFactory _factory, EResourceType _type)
        {
            BitmapProxy imgGrind = _factory.Create<BitmapProxy>(Name + ".grpPointsGrind@imgIcon");
            imgGrind.Texture = MDResourceType.GetIcon(_type);
            BitmapProxy imgPremium = _factory.Create<BitmapProxy>(Name + ".grpPointsPremium@imgIcon");
            imgPremium.Texture = MDResourceType.GetIcon(_type);
        }

        /// <summary>
        /// Runs on each main base change while subscribed. If the window is open and the player no
        /// longer holds m_fGrindCost grind, the window closes without invoking the callback. A zero
        /// grind cost never triggers the close.
        /// </summary>
        private void OnBaseChanged(ChangeReason reason)
        {
            if (IsOpen && Frontend.Data.DataManager.OwnPlayer != null && m_fGrindCost > 0.0 && !Frontend.Data.DataManager.OwnPlayer.HasResources(EResourceType.GrindResource, (float)m_fGrindCost))
            {
                Close();
            }
        }

        #region IBtnBackBehaviour implementation

        /// <summary>
        /// The back button counts as a cancel: it reports (false, 0) and then closes.
        /// </summary>
        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            if (m_Callback != null)
            {
                m_Callback.Invoke(false, 0);
            }
            Close();
        }

        #endregion

        /// <summary>
        /// Grind is re-checked at click time because the player's grind may have changed since
        /// Open. A zero grind cost always passes the check.
        /// </summary>
        private void OnButtonClicked(EventProperties _eventProperties)
        {
            if (Version.UseOldVersion)
            {
                OnButtonClickedOld(_eventProperties);
                return;
            }
            IPlayer OWN_PLAYER = Frontend.Data.DataManager.OwnPlayer;
            if (OWN_PLAYER != null)
            {
                bool bSufficientResources = true;
                if (m_fGrindCost > 0.0)
                {
                    bSufficientResources = OWN_PLAYER.HasResources(EResourceType.GrindResource, (float)m_fGrindCost);
                }
                switch (_eventProperties.SourceName)
                {
                    // The close button cancels with (false, 0).
                    case ("btnClose"):
                        if (m_Callback != null)
                        {
                            m_Callback.Invoke(false, 0);
                        }
                        Close();
                        break;

                    // The grind path reports (true, -1); -1 carries no premium cost.
                    case ("btnGrind"):
                        if (bSufficientResources)
                        {
                            if (m_Callback != null)
                            {
                                m_Callback.Invoke(true, -1);
                            }
                        }
                        else
                        {
                            // When grind fell short, a fading error is shown and failure is
                            // reported. The window closes either way.
                            Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("Please try again later."), "CodeRed");
                            if (m_Callback != null)
                            {
                                m_Callback.Invoke(false, 0);
                            }
                        }
                        Close();
                        break;

                    case ("btnPremium"):
                        // The premium path also needs the grind, since the premium price covers
                        // only the remainder after m_fGrindCost.
                        if (bSufficientResources)
                        {
                            long premiumCurrency = Frontend.Data.DataManager.User.Inventory.GetSpendablePremiumCurrency();
                            // With too little spendable premium, the missing-currency window opens
                            // for the shortfall and this window stays open. For example, a cost of
                            // 50 with 30 owned asks for 20.
                            if (premiumCurrency < m_PremiumCosts)
                            {
                                GameStaticData.MDResourceAmount resourceAmount = new GameStaticData.MDResourceAmount();
                                resourceAmount.Id = EResourceType.Premium;
                                resourceAmount.Amount = m_PremiumCosts - premiumCurrency;
                                UI.OpenMissingCurrencyWindow(m_WindowGotoShopTitle, m_WindowGotoShopBody, resourceAmount, null);
                            }
                            else
                            {
                                // With enough premium, the callback gets the premium cost as its
                                // second value and the window closes.
                                m_Callback.Invoke(true, m_PremiumCosts);
                                Close();
                            }
                        }
                        else
                        {
                            Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("Please try again later."), "CodeRed");
                            if (m_Callback != null)
                            {
                                m_Callback.Invoke(false, 0);
                            }
                            Close();
                        }
                        break;
                }
            }
            else
            {
                // With no own player, every button cancels and closes.
                if (m_Callback != null)
                {
                    m_Callback.Invoke(false, 0);
                }
                Close();
            }
        }

        /// <summary>
        /// Same button dispatch, but with no own-player guard and no grind re-check. The premium
        /// check uses the m_PremiumCosts set by OpenOld.
        /// </summary>
        private void OnButtonClickedOld(EventProperties _eventProperties)
        {
            switch (_eventProperties.SourceName)
            {
                case ("btnClose"):
                    if (m_Callback != null)
                    {
                        m_Callback.Invoke(false, 0);
                    }
                    Close();
                    break;

                case ("btnGrind"):
                    if (m_Callback != null)
                    {
                        // Grind is reported as (true, -1) without checking current grind.
                        m_Callback.Invoke(true, -1);
                    }
                    Close();
                    break;

                case ("btnPremium"):
                    long premiumCurrency = Frontend.Data.DataManager.User.Inventory.GetSpendablePremiumCurrency();
                    // Shortfall handling matches OnButtonClicked: the missing-currency window
                    // opens for the difference and this window stays open.
                    if (premiumCurrency < m_PremiumCosts)
                    {
                        GameStaticData.MDResourceAmount resourceAmount = new GameStaticData.MDResourceAmount();
                        resourceAmount.Id = EResourceType.Premium;
                        resourceAmount.Amount = m_PremiumCosts - premiumCurrency;
                        UI.OpenMissingCurrencyWindow(m_WindowGotoShopTitle, m_WindowGotoShopBody, resourceAmount);
                    }
                    else
                    {
                        m_Callback.Invoke(true, m_PremiumCosts);
                        Close();
                    }
                    break;
            }
        }

        #region IAchievementDataProviderUIWindowOpen implementation

        /// <summary>
        /// While registered, tells the achievement controller that the open window is
        /// CombatPointsConfirmationWindow. The same value is returned for both points types.
        /// </summary>
        MDGuidedAchievementStepConditionUIWindowOpen IAchievementDataProviderUIWindowOpen.GetUIWindowOpen()
        {
            return new MDGuidedAchievementStepConditionUIWindowOpen()
            {
                UIWindow = MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow.CombatPointsConfirmationWindow
            };
        }

        #endregion
    }
}
