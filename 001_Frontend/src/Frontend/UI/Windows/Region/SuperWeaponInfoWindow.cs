/*
 * Shows details for one super weapon type: its level, name, icon and description, whether the
 * player holds a charge, and alliance data on the next charge and any join penalty. Open fills the
 * fixed parts at once and, if the player has an alliance, asks that alliance for super weapon
 * info. OnSuperWeaponInfo stores a successful answer and derives the penalty and next-charge flags
 * from the current server step. OnUIUpdateTick then counts down the penalty first and the charge
 * production second, and asks again when the charge finishes. Player changes refresh the level,
 * and Close unsubscribes and cancels a pending request.
 */
using System;
using System.Linq;
using GameState;
using GameStaticData;
using GameStateServer;
using Magma.NUI;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Network;
using SyraLin.Util;
using Frontend.DataExtensions;
using Frontend.UI.Util;
using Frontend.Data;
using Time = Frontend.UI.Util.Time;

namespace Frontend.UI.Windows.Region
{
    public class SuperWeaponInfoWindow : Window<RegionUI>
    {
        /// <summary>
        /// True when the player's SuperWeaponTypes contains the type; it switches the title to the
        /// next-charge text.
        /// </summary>
        private bool m_bHasCharge = false;
        /// <summary>
        /// True while the alliance reports a charge in production that ends after the current
        /// server step.
        /// </summary>
        private bool m_bHasNextCharge = false;
        /// <summary>
        /// True while the alliance's join penalty step lies after the current server step; the tick
        /// clears it when the countdown reaches zero.
        /// </summary>
        private bool m_bHasPenalty = false;
        private string m_sSuperWeaponName;
        private int m_CurrentTypeLevel;
        /// <summary>
        /// Last penalty and charge seconds written to the labels; the tick resends a label only
        /// when the new value differs from these.
        /// </summary>
        private long m_JoinPenaltySeconds = 0;
        private long m_CurrentChargeProductionSeconds = 0;

        /// <summary>
        /// Null until a successful answer arrives for the opened type; the tick does nothing while
        /// it is null.
        /// </summary>
        private AllianceGetSuperWeaponInfoResult m_Info = null;
        private EPointOfInterestType m_eType;
        
        /// <summary>
        /// Handle of the request made in Open; the callback clears it, and Close cancels it if it
        /// is still set.
        /// </summary>
        private ICancelableAssyncResult m_CommandGetSuperWeaponInfo;



        public SuperWeaponInfoWindow(RegionUI _ui)
            : base(_ui, "GUI/Region/SuperWeaponInfoWindow.raw.nui", EWindowLayer.MainUIOverlays)
        {
        }

        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Region/SuperWeaponInfoWindow.raw.nui");
        }

        public void Open(EPointOfInterestType _eType)
        {
            m_eType = _eType;

            // Clearing the previous answer stops the tick from showing timers of an earlier type
            // before the new answer arrives.
            m_Info = null;

            bool bIsLevelClamped;
            m_CurrentTypeLevel = Data.DataManager.OwnPlayer.GetSuperWeaponLevel(m_eType, out bIsLevelClamped);
            
            MDPointOfInterestTypeData mdPOIdata = MDMain.Instance.PointOfInterestTypes.GetByKey(m_eType);

            m_sSuperWeaponName = "";
            string sIcon = null;
            // Only Nuke gets a name and icon; any other type keeps the empty name and a null icon.
            switch(m_eType)
            {
                case EPointOfInterestType.Nuke:
                    MDSuperWeaponVisuals mdNukeVis = MDMain.Instance.Nuke.Visuals;
                    m_sSuperWeaponName = Localization.DynamicTranslate(mdNukeVis.Name);
                    sIcon = mdNukeVis.Icon;
                    break;
            }
            
            m_bHasCharge = Data.DataManager.OwnPlayer.SuperWeaponTypes.Contains((byte)m_eType);
            m_bHasNextCharge = false;
            m_bHasPenalty = false;

            Data.DataManager.OwnPlayer.OnChange += OnOwnPlayerOnChange;

            IAlliance userAlliance = Data.DataManager.OwnPlayer.GetAlliance();
            if(userAlliance != null)
            {
                // The answer arrives later in OnSuperWeaponInfo; without an alliance no request is
                // made, so the timers never run.
                m_CommandGetSuperWeaponInfo = userAlliance.GetSuperWeaponInfo(m_eType, OnSuperWeaponInfo);
            }

            NuiManager.Instance.SendUpdate(_factory =>
            {
                SwitchProxy switch_LoadedGroup = _factory.Create<SwitchProxy>(Name + "@LoadedGroup");
                // LoadedGroup is index 0 while the alliance answer is pending and 1 without an
                // alliance; OnSuperWeaponInfo sets 1 once data is in. Likewise swtNextCharge below
                // shows index 2 without an alliance.
                switch_LoadedGroup.CurrentIndex = (userAlliance != null) ? 0 : 1;

                BitmapProxy icon = _factory.Create<BitmapProxy>(Name + "@imgSuperWeaponIcon");
                icon.Texture = sIcon;

                LabelProxy label = _factory.Create<LabelProxy>(Name + "@lblSuperWeaponName");
                label.Text = m_sSuperWeaponName;

                label = _factory.Create<LabelProxy>(Name + ".lblSuperWeaponLevel@lblTechLevel");
                label.Text = m_CurrentTypeLevel.ToString();

                label = _factory.Create<LabelProxy>(Name + "@lblTitle");
                // With a charge in hand the title announces the next charge; otherwise it shows
                // the weapon name.
                label.Text = !m_bHasCharge ? m_sSuperWeaponName : Localization.Translate("next charge");

                LabelProxy lblDescription = _factory.Create<LabelProxy>(Name + ".lblDescription@");
                lblDescription.Text = Localization.DynamicTranslate(mdPOIdata.Visuals.Description);

                switch_LoadedGroup = _factory.Create<SwitchProxy>(Name + "@swtCurrentCharge");
                switch_LoadedGroup.CurrentIndex = (m_bHasCharge) ? 1 : 0;

                switch_LoadedGroup = _factory.Create<SwitchProxy>(Name + ".swtNextCharge@");
                switch_LoadedGroup.CurrentIndex = (userAlliance != null) ? 0 : 2;

                switch_LoadedGroup = _factory.Create<SwitchProxy>(Name + ".swtPenalty@");
                switch_LoadedGroup.CurrentIndex = 0;

                switch_LoadedGroup = _factory.Create<SwitchProxy>(Name + ".swtLevelScaled@");
                // swtLevelScaled index 1 reflects the clamped flag returned by
                // GetSuperWeaponLevel.
                switch_LoadedGroup.CurrentIndex = bIsLevelClamped ? 1 : 0;
                } );

            Open(false);
            
            Application.Instance.MainUI.MainWindow.UpdateMilitaryInformation();
        }
        
        private void OnOwnPlayerOnChange(ChangeReason reason)
        {
            // The charge flag is refreshed on every change, but the labels and switches below are
            // resent only when the level differs from the one shown.
            m_bHasCharge = Data.DataManager.OwnPlayer.SuperWeaponTypes.Contains((byte)m_eType);

            bool bIsLevelClamped;
            int iCurrentTypeLevel = Data.DataManager.OwnPlayer.GetSuperWeaponLevel(m_eType, out bIsLevelClamped);

            if(iCurrentTypeLevel != m_CurrentTypeLevel)
            {
                m_CurrentTypeLevel = iCurrentTypeLevel;

                NuiManager.Instance.SendUpdate(_factory =>
                {
                    LabelProxy label = _factory.Create<LabelProxy>(Name + ".lblSuperWeaponLevel@lblTechLevel");
                    label.Text = m_CurrentTypeLevel.ToString();

                    SwitchProxy switch_current_charge = _factory.Create<SwitchProxy>(Name + "@swtCurrentCharge");
                    switch_current_charge.CurrentIndex = (m_bHasCharge) ? 1 : 0;

                    label = _factory.Create<LabelProxy>(Name + "@lblTitle");
                    label.Text = !m_bHasCharge ? m_sSuperWeaponName : Localization.Translate("next charge");

                    SwitchProxy switch_LoadedGroup = _factory.Create<SwitchProxy>(Name + ".swtLevelScaled@");
                    switch_LoadedGroup.CurrentIndex = bIsLevelClamped ? 1 : 0;
                } );
            }
        }
        
        public void Close()
        {
            if(Data.DataManager.OwnPlayer != null)
            {
                Data.DataManager.OwnPlayer.OnChange -= OnOwnPlayerOnChange;
            }
            
            // A request still pending is canceled and its handle cleared.
            if(m_CommandGetSuperWeaponInfo != null)
            {
                m_CommandGetSuperWeaponInfo.Cancel();
                m_CommandGetSuperWeaponInfo = null;
            }
            
            Close(false);
            
            Application.Instance.MainUI.MainWindow.UpdateMilitaryInformation();
        }

        public override void OnUIUpdateTick()
        {
            base.OnUIUpdateTick();

            // There is nothing to count down until a successful answer is stored.
            if(m_Info != null)
            {
                //check if penalty finished
                if(m_bHasPenalty && m_Info.JoinPenaltyStep > 0)
                {
                    // Steps left until the penalty ends, floored at 0. Example: a penalty step of
                    // 1000 at server step 940 leaves 60 steps, which are converted to seconds for
                    // the label.
                    long steps = Math.Max(0, m_Info.JoinPenaltyStep - Data.DataManager.GetCurrentServerStep());
                    if(steps >= 0)
                    {
                        long seconds = Data.DataManager.GetSecondsForSteps(steps);

                        // Ticks that fall within the same converted second send nothing.
                        if(m_JoinPenaltySeconds != seconds)
                        {
                            m_JoinPenaltySeconds = seconds;

                            NuiManager.Instance.SendUpdate(_factory =>
                            {
                                LabelProxy lbl_JoinPenalty = _factory.Create<LabelProxy>(Name + ".lblJoinPenalty@");

                                if(steps > 0)
                                {
                                    lbl_JoinPenalty.Text = Localization.TranslateFormat("SuperWeaponNukeJoinPenalty", Time.FormatSeconds(m_JoinPenaltySeconds, true, true));
                                }
                                else
                                {
                                    //remove penalty
                                    SwitchProxy switch_Penalty = _factory.Create<SwitchProxy>(Name + ".swtPenalty@");
                                    // At zero the penalty switch is hidden and, if a charge is in
                                    // production, the next-charge timer takes its place.
                                    switch_Penalty.CurrentIndex = 0;

                                    m_bHasPenalty = false;

                                    if(m_bHasNextCharge)
                                    {
                                            switch_Penalty = _factory.Create<SwitchProxy>(Name + ".swtNextCharge@");
                                            switch_Penalty.CurrentIndex = 1;
                                    }
                                }
                            } );
                        }
            
                        // While the penalty runs, the charge countdown below is skipped.
                        return;
                    }
                }
                
                //check if current charge has finished
                if(m_bHasNextCharge)
                {
                    // The same countdown as above, for the current charge production.
                    long steps = Math.Max(0, m_Info.CurrentChargeProductionStep - Data.DataManager.GetCurrentServerStep());
                    if(steps >= 0)
                    {
                        long seconds = Data.DataManager.GetSecondsForSteps(steps);

                        if(m_CurrentChargeProductionSeconds != seconds)
                        {
                            m_CurrentChargeProductionSeconds = seconds;

                            NuiManager.Instance.SendUpdate(_factory =>
                            {
                                LabelProxy lbl_ChargeTimer = _factory.Create<LabelProxy>(Name + ".lblChargeTimer@");
                                if(steps > 0)
                                {
                                    lbl_ChargeTimer.Text = Time.FormatSeconds(m_CurrentChargeProductionSeconds, true, true);
                                }
                                else
                                {
                                    // A finished charge triggers a fresh request. While steps stay
                                    // at 0 the converted seconds equal the cached value, so the
                                    // request goes out once rather than on every tick.
                                    IAlliance userAlliance = Data.DataManager.OwnPlayer.GetAlliance();
                                    if(userAlliance != null)
                                    {
                                        userAlliance.GetSuperWeaponInfo(m_eType, OnSuperWeaponInfo);
                                    }
                                }
                            } );
                        }
                    }
                }
            }
        }
        
        public void OnSuperWeaponInfo(AllianceGetSuperWeaponInfoResult _result)
        {
            // Only a non-null result with CommandResult 0 is taken; anything else keeps the
            // earlier state and only clears the handle.
            if(_result != null && _result.CommandResult == 0)
            {
                m_Info = _result;

                m_bHasPenalty = _result.JoinPenaltyStep > Data.DataManager.GetCurrentServerStep();
                m_bHasNextCharge = _result.CurrentChargeProductionStep > Data.DataManager.GetCurrentServerStep();
                
                NuiManager.Instance.SendUpdate(_factory =>
                {
                    //set states
                    SwitchProxy switch_Penalty = _factory.Create<SwitchProxy>(Name + ".swtPenalty@");
                    switch_Penalty.CurrentIndex = (m_bHasPenalty) ? 1 : 0;

                    switch_Penalty = _factory.Create<SwitchProxy>(Name + ".swtNextCharge@");
                    // The next-charge timer is shown only when there is no penalty; the tick
                    // switches it on when the penalty ends.
                    switch_Penalty.CurrentIndex = (m_bHasNextCharge && !m_bHasPenalty) ? 1 : 0;

                    LabelProxy label = _factory.Create<LabelProxy>(Name + ".lblChargeLevel@lblTechLevel");
                    label.Text = _result.CurrentChargeLevel.ToString();

                    SwitchProxy switch_LoadedGroup = _factory.Create<SwitchProxy>(Name + "@LoadedGroup");
                    // The data is in, so LoadedGroup moves to index 1.
                    switch_LoadedGroup.CurrentIndex = 1;
                } );

                // Running the tick at once fills the timer labels without waiting for the next UI
                // update.
                OnUIUpdateTick();
            }
			
            // The request has finished, so Close has nothing left to cancel.
            if(m_CommandGetSuperWeaponInfo != null)
            {
                m_CommandGetSuperWeaponInfo = null;
            }
        }
    }
}
