/*
 * Shows a popup with a close button and a show-base button. Any click in it also calls the own
 * player's BaseRemoveIsRespawned once, and a flag blocks both a second call and reopening until
 * the callback runs. Show-base splits the main base's packed position into grid coordinates, then
 * either switches to the region view there or refocuses the current region view. Each path that
 * closes the window also deregisters it from the back-button controller that Open registered it
 * with.
 */
using Frontend.UI.Util;
using Frontend.View.Region;
using GameState;
using GameStateServer;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Math;
using SyraLin.Util;
using Frontend.Helper;
using Frontend.DataExtensions;
using Frontend.View;
using Frontend.Data;

namespace Frontend.UI.Windows.Region 
{
    public class RelocateBaseWindow : Window<RegionUI>, IBtnBackBehaviour
    {
        /// <summary>
        /// True from the BaseRemoveIsRespawned call until its callback runs; while set, Open does
        /// nothing and clicks send no second call.
        /// </summary>
        private bool m_bRespawnCommandSent;

        public RelocateBaseWindow(RegionUI _UI)
            : base(_UI, "GUI/RelocateBaseWindow.raw.nui", EWindowLayer.Popup2)
        {
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
        }
        
        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/RelocateBaseWindow.raw.nui");
        }

        /// <summary>
		/// Function: Open
		/// </summary>
        public void Open()
        {
            // While a call is pending the window stays shut, so it is not registered with the
            // back-button controller either.
            if(!m_bRespawnCommandSent)
            { 
                //register back button
                BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
                Open(true);
            }
        }
        
        /// <summary>
        /// The back button closes the window like btnClose but sends no respawn call, because it
        /// does not go through OnButtonClicked.
        /// </summary>
        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            //deregister back button
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

            Close(false);
        }

        private void OnButtonClicked(EventProperties _eventProperties) 
        {
            switch(_eventProperties.SourceName)
            {
                case "btnClose":
                    //deregister back button
                    BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
                    Close(false);
                    break;
                case "btnShowBase":
                    ShowBase();
                    break;
            }
            
            //send respawn command
            if(!m_bRespawnCommandSent)
            {
                // Reached after the switch for any clicked control: btnClose, btnShowBase or any
                // other name. The flag is set before the call so that a click arriving before the
                // callback sends nothing.
                m_bRespawnCommandSent = true;

                GameState.IPlayer OwnPlayer = DataManager.OwnPlayer;

                // The success and error branches both clear the flag, so whatever the result, the
                // next click or Open works again.
                OwnPlayer.BaseRemoveIsRespawned((SimulationShared.ESimulationErrorCode simresult) => {

                    if(simresult == SimulationShared.ESimulationErrorCode.Success)
                    {
                        //response received
                        m_bRespawnCommandSent = false;
                    }
                    else
                    {
                        //error response received
                        m_bRespawnCommandSent = false;
                    }
                });
            }
        }
        
        private void ShowBase()
        {          
            //check if player exist and has a base
            GameState.IPlayer ownplayer = DataManager.OwnPlayer;
            
            if(ownplayer != null)
            {
                GameState.IBase basedata = DataManager.World.GetBases(ownplayer.MainBase);
                
                if(basedata != null)
                {
                    // Position holds x above the low 16 bits and y in the low 16 bits; for example
                    // 0x00030005 gives x 3 and y 5.
                    IntVector2 regionPosition = new IntVector2((int)(basedata.Position >> 16), (int)(basedata.Position & 0xFFFF));

                    //if not in region view, jump to region
                    if(Application.Instance.CurrentViewType != EViewType.Region)
                    {
                        // Outside the region view, the switch carries the target position as a
                        // view parameter; inside it, only the focus moves.
                        Application.Instance.SwitchToView(EViewType.Region, new RegionViewParameter(regionPosition, true));
                    }
                    else
                    {
                        UI.View.FocusGridPosition(regionPosition, true);
                    }
                    // Only reached when a base was found; with no player or no base the window
                    // stays open and registered.
                    BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

                    Close(false);
                }
            }
        }
    }
}
