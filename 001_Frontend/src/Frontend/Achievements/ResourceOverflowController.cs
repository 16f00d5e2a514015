/*
 * Tracks, for four recoverable resource types, the player's total overflow and the recovery values
 * of the main base's HQ tech level, and sorts each type into an overflow state. The constructor
 * takes a first snapshot. OnUIUpdateTick refreshes the data at most once per 60 seconds, and when
 * any type's state has risen since the last snapshot it plays the recoverable effect and marks the
 * recovery tab for highlighting. States are compared by the enum's underlying values.
 */
using System;
using System.Collections.Generic;
using Frontend.Data;
using Frontend.DataExtensions;
using GameStaticData;

namespace Frontend.Achievements
{
    public class ResourceOverflowController
    {
        Dictionary<EResourceType, double> m_dResourceOverflows;
        Dictionary<EResourceType, MDPlayerTechLevelResourceRecoveryValue> m_dResourceRecoveryValues;
        Dictionary<EResourceType, EOverflowState> m_dCurrentOverflowState;

        /// <summary>
        /// Time of the last refresh, in UTC.
        /// </summary>
        DateTime m_ChectTime;

        EResourceType[] m_RecoverableResourceTypes = new EResourceType[]
        {
            EResourceType.Coolant,
            EResourceType.GrindResource,
            EResourceType.ProgressResource,
            EResourceType.SpeedupResource
        };

        public ResourceOverflowController()
        {
            m_ChectTime = DateTime.UtcNow;
            UpdateResourceOverflows();
            UpdateCurrentOverflowStates();
        }

        public void OnUIUpdateTick()
        {
            // Calls that come within 60 seconds of the last refresh return without work.
            if ((DateTime.UtcNow - m_ChectTime).TotalSeconds > 60)
            {
                m_ChectTime = DateTime.UtcNow;
                UpdateResourceOverflows();

                foreach (var t in m_RecoverableResourceTypes)
                {
                    // The ContainsKey guard skips types that are missing from the previous
                    // snapshot.
                    if(m_dCurrentOverflowState.ContainsKey(t) && GetOverflowState(t) > m_dCurrentOverflowState[t])
                    {
                        Application.Instance.MainUI.MainWindow.PlayRecoverableEffect();
                        Application.Instance.MainUI.AchievementsWindow.HighlightRecoveryTabAtNextOpen = true;
                    }
                }
                // Taking the snapshot after the comparison makes the next tick compare against
                // this one, so one rise triggers the effect only once.
                UpdateCurrentOverflowStates();
            }    
        }


        void UpdateCurrentOverflowStates()
        {
            
            m_dCurrentOverflowState = new Dictionary<EResourceType, EOverflowState>();
            
            foreach (var t in m_RecoverableResourceTypes)
            {
                m_dCurrentOverflowState.Add(t, GetOverflowState(t));
            }
        }

        /// <summary>
        /// Rebuilds both dictionaries only when the player and the main base exist; otherwise they
        /// keep their previous contents, or stay null before the first successful build.
        /// </summary>
        public void UpdateResourceOverflows()
        {
            if (Frontend.Data.DataManager.OwnPlayer != null)
            {
                var mainBase = Frontend.Data.DataManager.OwnPlayer.GetMainBase();
                if (mainBase != null)
                {
                    m_dResourceOverflows = new Dictionary<EResourceType, double>();
                    m_dResourceRecoveryValues = new Dictionary<EResourceType, MDPlayerTechLevelResourceRecoveryValue>();
                    // Recovery values depend on the HQ level of the main base, so they change when
                    // that level changes.
                    var level = MDMain.Instance.PlayerTechLevels.GetById(mainBase.PlayerHqLevel);

                    
                    foreach (var t in m_RecoverableResourceTypes)
                    {
                        m_dResourceOverflows.Add(t, Frontend.Data.DataManager.OwnPlayer.GetTotalResourceOverflow(t));
                        m_dResourceRecoveryValues.Add(t, level.ResourceRecoveryValues.GetByKey(t));
                    }         
                }
            }
        }

        
        public Dictionary<EResourceType, double> ResourceOverflows
        {
            get { return m_dResourceOverflows; }
        }

        public Dictionary<EResourceType, MDPlayerTechLevelResourceRecoveryValue> ResourceRecoveryValues
        {
            get { return m_dResourceRecoveryValues; }
        }

        public EResourceType[] RecoverableResourceTypes
        {
            get { return m_RecoverableResourceTypes;}
        }

        /// <summary>
        /// PacketSize is tested first, and both tests are strictly greater. Example: with
        /// PacketSize 400 and Threshold 100, an overflow of 500 gives RecoverPackage, 200 gives
        /// RecoverAll and 100 gives None.
        /// </summary>
        public EOverflowState GetOverflowState(EResourceType _type)
        {
            var state = EOverflowState.None;
            if (ResourceOverflows[_type] > ResourceRecoveryValues[_type].PacketSize)
            {
                state = EOverflowState.RecoverPackage;
            }
            else if(ResourceOverflows[_type] > ResourceRecoveryValues[_type].Threshold)
            {
                state = EOverflowState.RecoverAll;
            }
            return state;    
        }
    }
}
