/*
 * Keeps one CollectSupportRewardMarker per integer coordinate for the region view and drives the
 * collection of support rewards. ShowMarker creates or reopens markers while the current view is
 * Region, and queues requests in m_PendingPositions at other times; OnViewChanged replays that
 * queue on entering Region and disposes every marker on leaving it. CollectSingleReward and
 * CollectAllRewards take a snapshot of the player's rewards into m_CollectedRewards before they
 * send the collect request. On success the callbacks remove or clear markers, play effects with
 * the snapshot amounts and show the summed total as fading text.
 */
using System.Collections.Generic;
using System.Linq;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.View;
using SyraLin.Math;
using SimulationShared;
using GameState;
using System;
using SyraLin.Util;
using SyraLin.Localization;

namespace Frontend.UI.Windows.Region
{
    public class CollectSupportRewardMarkerController
    {
        #region Fields

        /// <summary>
        /// Snapshot of the rewards being collected, taken just before each request and read by the
        /// callbacks for amounts and the total; null until the first collect.
        /// </summary>
        private List<ISupportReward> m_CollectedRewards;

        /// <summary>
        /// Markers keyed by the same integer coordinate that each marker reports as Position.
        /// </summary>
        private Dictionary<int, CollectSupportRewardMarker> m_LookupCollectResourceIcons = new Dictionary<int, CollectSupportRewardMarker>();
        /// <summary>
        /// Coordinate to pin flag, queued while the view is not Region; the first request per
        /// coordinate is kept and later ones are ignored.
        /// </summary>
        private Dictionary<int, bool> m_PendingPositions = new Dictionary<int,bool>();

        private RegionUI m_RegionUI;
        #endregion

        #region Construction and Destruction

        /// <param name="_regionUI">An attached Region UI object.</param>
        public CollectSupportRewardMarkerController(RegionUI _regionUI)
        {
            m_RegionUI = _regionUI;
            Application.Instance.ViewChanged += OnViewChanged;
        }
        #endregion 

        #region Event Handlers
        /// <summary>
        /// Replaying the queue works because the view is now Region, so ShowMarker creates or opens
        /// the markers straight away before the queue is emptied.
        /// </summary>
        private void OnViewChanged(object sender, EventArgs e)
        {
            if (Application.Instance.CurrentViewType == EViewType.Region)
            {
                foreach (var pair in m_PendingPositions)
                {
                    this.ShowMarker(pair.Key, pair.Value);
                }

                m_PendingPositions.Clear();
            }
            else
                Clear();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Disposes every marker and empties the lookup and the snapshot; the pending queue is left
        /// as it is.
        /// </summary>
        public void Clear()
        {
            foreach (CollectSupportRewardMarker marker in m_LookupCollectResourceIcons.Values) 
            {
                marker.Dispose();
            }
            
            m_LookupCollectResourceIcons.Clear();

            if (m_CollectedRewards != null)
            {
                m_CollectedRewards.Clear();
            }
        }

        /// <summary>
        /// A new coordinate goes through CreateCollectSupportRewardMarker, which calls back into
        /// this method. That second call finds the marker and opens it.
        /// </summary>
        public void ShowMarker(int _iCoord, bool showPin)
        {
            if (Application.Instance.CurrentViewType == EViewType.Region)
            {
                CollectSupportRewardMarker marker = null;
                if (m_LookupCollectResourceIcons.TryGetValue(_iCoord, out marker) == true)
                {
                    if (marker.IsOpen == false)
                        marker.Open();

                    marker.UpdateUI(showPin);
                }
                else
                    CreateCollectSupportRewardMarker(_iCoord, showPin);
            }
            else
            {
                if (m_PendingPositions.ContainsKey(_iCoord) == false)
                    m_PendingPositions.Add(_iCoord, showPin);
            }
        }

        /// <summary>
        /// The marker stays in the lookup after it closes, so a later ShowMarker can reopen it.
        /// </summary>
        public void HideMarker(int _iCoord)
        {
            CollectSupportRewardMarker marker = null;
            if (m_LookupCollectResourceIcons.TryGetValue(_iCoord, out marker) == true)
            {
                if (marker.IsOpen == true)
                    marker.Close();
            }
        }

        /// <summary>
        /// The lookup key comes from the marker's own grid position, and only a marker that is
        /// still registered is closed, disposed and removed.
        /// </summary>
        public void RemoveMarker(CollectSupportRewardMarker _marker)
        {
            int iCoord = _marker.GridPosition.ToInt();

            if (m_LookupCollectResourceIcons.ContainsKey(iCoord) == true)
            {
                _marker.Close();
                _marker.Dispose();
                m_LookupCollectResourceIcons[iCoord] = null;
                m_LookupCollectResourceIcons.Remove(iCoord);
            }
        }

        /// <summary>
        /// The snapshot holds only rewards at this coordinate, and the result runs only on Success.
        /// </summary>
        public void CollectSingleReward(int _iMarkerCoord)
        {
            var player = DataManager.OwnPlayer;
            if (player != null)
            {
                m_CollectedRewards = player.AllSupportRewards.Where(el => el.Coord == _iMarkerCoord).ToList();
                player.CollectSupportReward(_iMarkerCoord, _eSimulationErrorCode =>
                {
                    if (_eSimulationErrorCode == ESimulationErrorCode.Success)
                    {
                        OnSingleRewardCollected(_iMarkerCoord);
                    }
                });
            }
        }

        /// <summary>
        /// The snapshot holds every reward, and -1 is passed as the coordinate.
        /// </summary>
        public void CollectAllRewards()
        {
            var player = DataManager.OwnPlayer;
            if(player != null)
            {
                m_CollectedRewards = player.AllSupportRewards.ToList();
                player.CollectSupportReward(-1, OnAllRewardsCollected);
            }
        }

        /// <summary>
        /// Returns Vector3.Zero when there is no player or no reward keys. The first key is always
        /// taken because the result is still zero, and later keys replace it only when strictly
        /// closer.
        /// </summary>
        public Vector3 GetNearestMarkerPositionFromGridPosition(IntVector2 _gridPosition)
        {
            Vector3 closestMarkerPosition = Vector3.Zero;
            double closestDistance = 0;

            if (DataManager.OwnPlayer != null)
            {
                foreach (int currentCoord in DataManager.OwnPlayer.AllSupportRewardsKeys)
                {
                    double distance = IntVector2.GetDistance(_gridPosition, new IntVector2(currentCoord));
                    
                    if (closestMarkerPosition == Vector3.Zero || distance < closestDistance)
                    {
                        closestDistance = distance;

                        var gridPosition = new IntVector2(currentCoord);
                        // The grid cell (3,5) becomes (3,0,5) scaled by GridResolution, and then Y
                        // is replaced by the terrain level of that cell.
                        closestMarkerPosition = new Vector3(gridPosition.X, 0, gridPosition.Y) * m_RegionUI.View.GridResolution;
                        closestMarkerPosition.Y = m_RegionUI.View.GetTerrainLevel(gridPosition.X, gridPosition.Y);
                    }
                }
            }

            return closestMarkerPosition;
        }
        #endregion

        #region Private

        /// <summary>
        /// If a marker exists at the coordinate, it is removed and then plays its effect with the
        /// snapshot amount. Otherwise, for coordinate 0, every marker whose coordinate is no longer
        /// among the player's reward keys is removed.
        /// </summary>
        private void OnSingleRewardCollected(int _iMarkerCoord)
        {
        if(Version.UseOldVersion){OnSingleRewardCollectedLegacy(_iMarkerCoord);return;}
            CollectSupportRewardMarker marker = null;
            GameState.ISupportReward collectedReward;
            List<int> keysToRemove;
            //after the collect
            if (DataManager.OwnPlayer != null)
            {
                if (m_LookupCollectResourceIcons.TryGetValue(_iMarkerCoord, out marker) == true)
                {
                    RemoveMarker(marker);

                    collectedReward = m_CollectedRewards.FirstOrDefault(el => el.Coord == _iMarkerCoord);
                    if (collectedReward != null) //Play the Collect resource effect on the markers
                        marker.PlayCollectEffect(GetDisplayAmount(collectedReward.Amount));
                }
                else
                {
                    if (_iMarkerCoord == 0)
                    {
                        keysToRemove = m_LookupCollectResourceIcons.Keys.Except(DataManager.OwnPlayer.AllSupportRewardsKeys).ToList();
                        foreach (int removeCoord in keysToRemove)
                        {
                            if (m_LookupCollectResourceIcons.TryGetValue(removeCoord, out marker) == true)
                                RemoveMarker(marker);
                        }
                    }
                }

                OnAfterCollect();

                // Runs after OnAfterCollect so that the total shown still counts this coordinate's
                // rewards.
                m_CollectedRewards.RemoveAll(el => el.Coord == _iMarkerCoord);
            }
        
        }

        /// <summary>
        /// Returns the amount unchanged.
        /// </summary>
        private int GetDisplayAmount(int _iAmount)
        {
            return _iAmount;
        }

        /// <summary>
        /// A failed request changes nothing. On success each marker that has a matching snapshot
        /// entry plays its effect, the total is shown, and Clear then disposes all markers and
        /// empties the snapshot.
        /// </summary>
        private void OnAllRewardsCollected(ESimulationErrorCode _eSimulationErrorCode)
        {
            if (_eSimulationErrorCode != ESimulationErrorCode.Success)
                return;
            if (Version.UseOldVersion){OnAllRewardsCollectedLegacy(_eSimulationErrorCode);return;}
            ISupportReward collectedReward;

            //Play the Collect resource effect on the markers
            foreach (var marker in m_LookupCollectResourceIcons.Values) 
            {
                collectedReward = m_CollectedRewards.FirstOrDefault(el => el.Coord == marker.Position);
                if (collectedReward != null)
                    marker.PlayCollectEffect(GetDisplayAmount(collectedReward.Amount));
            }

            OnAfterCollect();

            Clear();
        }

        /// <summary>
        /// Example: amounts 2 and 3 sum to 5 and use the plural text, a total of 1 uses the
        /// singular text, and 0 shows nothing.
        /// </summary>
        private void OnAfterCollect()
        {
        if(Version.UseOldVersion){OnAfterCollectLegacy();return;}
            if (m_CollectedRewards != null)
            {
                int collectedRewardsTotal = m_CollectedRewards.Select(a=>a.Amount).Sum();

                if (collectedRewardsTotal > 0)
                {
                    var text = collectedRewardsTotal <= 1
                                   ? Localization.TranslateFormat("XSupportRewardReceivedSingular", collectedRewardsTotal.ToString())
                                   : Localization.TranslateFormat("XSupportRewardReceivedPlural", collectedRewardsTotal.ToString());
                    Application.Instance.MainUI.ShowFadingErrorText(text, "CodeWhite");
                }
            }   
        }

        /// <summary>
        /// The marker is added before ShowMarker runs, so that call takes the existing-marker
        /// branch and opens it.
        /// </summary>
        private void CreateCollectSupportRewardMarker(int _coord, bool _showPin)
        {
            m_LookupCollectResourceIcons.Add(_coord, new CollectSupportRewardMarker(m_RegionUI, _coord, _showPin));
            ShowMarker(_coord, _showPin);
        }

        #endregion
        /// <summary>
        /// Like the main handler but without the coordinate-0 sweep or removal of snapshot entries.
        /// </summary>
        private void OnSingleRewardCollectedLegacy(int _iMarkerCoord)
        {
            CollectSupportRewardMarker marker = null;
            GameState.ISupportReward collectedReward;
            if (m_LookupCollectResourceIcons.TryGetValue(_iMarkerCoord, out marker) == true)
            {
                RemoveMarker(marker);
                collectedReward = m_CollectedRewards.FirstOrDefault(el => el.Coord == _iMarkerCoord);
                if (collectedReward != null) 
                    marker.PlayCollectEffect(GetDisplayAmount(collectedReward.Amount));
            }
            OnAfterCollect();
        }
        private void OnAllRewardsCollectedLegacy(ESimulationErrorCode _eSimulationErrorCode)
        {
            //Play the Collect resource effect on the markers
            foreach (var marker in m_LookupCollectResourceIcons.Values) 
            {
                var collectedReward = m_CollectedRewards.FirstOrDefault(el => el.Coord == marker.Position);
                if (collectedReward != null)
                    marker.PlayCollectEffect(GetDisplayAmount(collectedReward.Amount));
            }
            OnAfterCollect();
            Clear();
        }
        /// <summary>
        /// Shows the same total text, then sets the snapshot to null.
        /// </summary>
        private void OnAfterCollectLegacy()
        {
            if (m_CollectedRewards != null)
            {
                int collectedRewardsTotal = m_CollectedRewards.Select(el => el.Amount).Sum();
                if (collectedRewardsTotal > 0)
                {
                    var text = collectedRewardsTotal <= 1
                                   ? Localization.TranslateFormat("XSupportRewardReceivedSingular", collectedRewardsTotal.ToString())
                                   : Localization.TranslateFormat("XSupportRewardReceivedPlural", collectedRewardsTotal.ToString());
                    Application.Instance.MainUI.ShowFadingErrorText(text, "CodeWhite");
                }
                m_CollectedRewards = null;
            }   
        }

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
