/*
 * Follows the locally owned player object from DataManager.OwnPlayer, the alliance it belongs to
 * and that alliance's relations, and re-raises their changes as static events. Init attaches to
 * the current player. OnChanged notices alliance id changes and looks the alliance up in the
 * world; if the alliance is not loaded yet, it waits for PlayerExtensions.OwnPlayerAllianceLoaded.
 * InitAlliance then syncs the relation list and raises AllianceIdChanged. OnAllianceChanged
 * compares the tracked relations with the alliance's current ones and reports removals and
 * additions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyraLin.Network;
using Frontend.DataExtensions;

namespace Frontend.Data
{
    public static class OwnPlayer
    {
        public static event Changed Changed;
        public static event Changed<long, long> AllianceIdChanged;
        public static event Changed<GameState.IAllianceRelation> AllianceRelationAdded;
        public static event Changed<GameState.IAllianceRelation> AllianceRelationRemoved;
        public static event Changed<GameState.IAllianceRelation> AllianceRelationChanged;

        private static GameState.IPlayer s_IPlayer = null;
        private static GameState.IAlliance s_IAlliance = null;
        /// <summary>
        /// Kept in step with s_IAllianceRelationOnChange: the handler at each index is the closure
        /// subscribed to the relation at the same index.
        /// </summary>
        private static List<GameState.IAllianceRelation> s_IAllianceRelations = new List<GameState.IAllianceRelation>();
        /// <summary>
        /// The closures must be stored so that the exact delegate can later be removed from a
        /// relation's OnChange.
        /// </summary>
        private static List<SyraLin.Network.Change> s_IAllianceRelationOnChange = new List<SyraLin.Network.Change>();

        private static long s_LastAllianceId = 0;
        private static long s_AllianceId = 0;

        public static void Init()
        {
        	// Acts only when the player object differs from the one already tracked, so calling
        	// Init again with the same player does nothing.
        	if(s_IPlayer != DataManager.OwnPlayer)
            {
                if(s_IPlayer != null)
                {
                    s_IPlayer.OnChange -= OnChanged;

                    if(s_IAlliance != null)
                    {
                        // Each tracked relation is reported as removed before the lists are
                        // cleared, so listeners can drop whatever they built for it.
                        foreach(var i in s_IAllianceRelations)
                        {
                            if(AllianceRelationRemoved != null)
                            {
                                AllianceRelationRemoved(i);
                            }
                        }

                        s_IAllianceRelations.Clear();
                        s_IAllianceRelationOnChange.Clear();

                        s_IAlliance.OnChange -= OnAllianceChanged;
                        s_IAlliance = null;
                        s_AllianceId = -1;
                    }
                }

                s_IPlayer = DataManager.OwnPlayer;

                if(s_IPlayer != null)
                {
                    // init now
                    OnChanged(SyraLin.Network.ChangeReason.Syncronisation);

                    // subscribe to future changes
                    s_IPlayer.OnChange += OnChanged;
                }
            }
        }

        static void OnChanged(ChangeReason reason)
        {   
            // Only an alliance id change rebuilds the alliance state; Changed below fires on every
            // player change.
            if(s_AllianceId != s_IPlayer.AllianceId)
            {
            	s_LastAllianceId = s_AllianceId;

            	s_AllianceId = s_IPlayer.AllianceId;

                // Detaches from the previous alliance before replacing it, so stale alliance
                // changes no longer reach OnAllianceChanged.
                if(s_IAlliance != null)
                {
                    s_IAlliance.OnChange -= OnAllianceChanged;
                }
                
                s_IAlliance = DataManager.World.GetAlliances(s_AllianceId);

                // A positive id with no loaded alliance defers the work. An id of 0, or a
                // successful lookup, goes straight to InitAlliance; a null alliance there clears
                // the relations.
                if(s_AllianceId > 0 && s_IAlliance == null)
                {
                    // wait until alliance is loaded
                    PlayerExtensions.OwnPlayerAllianceLoaded += OnOwnPlayerAllianceLoaded;
                }
                else
                {
                    InitAlliance(s_IAlliance);
                }
            }
            
            if(Changed != null)
            {
                Changed();
            }
        }

        static void OnOwnPlayerAllianceLoaded(ChangeReason _param)
        {
            // One-shot handler: it unsubscribes itself and looks up by the current s_AllianceId,
            // so an id that changed while waiting is the one used.
            PlayerExtensions.OwnPlayerAllianceLoaded -= OnOwnPlayerAllianceLoaded;

            InitAlliance(DataManager.World.GetAlliances(s_AllianceId));
        }

        static void InitAlliance(GameState.IAlliance _alliance)
        {
            s_IAlliance = _alliance;

            if(s_IAlliance != null)
            {
                // Syncs before subscribing, so relations the alliance already has are reported
                // through AllianceRelationAdded.
                OnAllianceChanged(ChangeReason.Syncronisation);

                s_IAlliance.OnChange += OnAllianceChanged;
            }
            else
            {
                foreach(var i in s_IAllianceRelations)
                {
                    if(AllianceRelationRemoved != null)
                    {
                        AllianceRelationRemoved(i);
                    }
                }

                s_IAllianceRelations.Clear();
                s_IAllianceRelationOnChange.Clear();
            }
            
            // Fires after the relations are updated and passes the previous and the new id, for
            // example (0, 42) when the player joins alliance 42.
            if(AllianceIdChanged != null)
            {
                AllianceIdChanged(s_LastAllianceId, s_AllianceId);
            }
        }
        
        static void OnAllianceChanged(ChangeReason reason)
        {
            // Example: the tracked relations are {A, B} and the alliance now has {B, C}. A is
            // removed here, C is added below, and B is left untouched.
            var removeIndex = s_IAllianceRelations.Except(s_IAlliance.AllRelations).ToList();

            for(int i = removeIndex.Count - 1; i >= 0; --i)
            {
                // Each removal looks up its index again, so both parallel lists lose the same
                // position and stay aligned.
                int index = s_IAllianceRelations.IndexOf(removeIndex[i]);
                s_IAllianceRelations.RemoveAt(index);
                removeIndex[i].OnChange -= s_IAllianceRelationOnChange[index];
                s_IAllianceRelationOnChange.RemoveAt(index);

                if(AllianceRelationRemoved != null)
                {
                    AllianceRelationRemoved(removeIndex[i]);
                }
            }

            var addIndex = s_IAlliance.AllRelations.Except(s_IAllianceRelations).ToList();

            foreach(var i in addIndex)
            {
                // A per-iteration local is captured, so each closure reports its own relation.
                var relation = i;
                Change onChanged =  (changes) => { FireAllianceRelationChanged(relation); };

                s_IAllianceRelations.Add(i);
                s_IAllianceRelationOnChange.Add(onChanged);
                i.OnChange += onChanged;

                if(AllianceRelationAdded != null)
                {
                    AllianceRelationAdded(i);
                }
            }
        }

        static void FireAllianceRelationChanged(GameState.IAllianceRelation _relation)
        {
            if(AllianceRelationChanged != null)
            {
                AllianceRelationChanged(_relation);
            }
        }

        public static void ReleaseStatics()
        {
            s_AllianceId = 0;
            s_LastAllianceId = 0;
            // The lists are set to null here, so InitStatics must recreate them before Init or any
            // alliance handler runs again.
            s_IAllianceRelationOnChange = null;
            s_IAllianceRelations = null;
            s_IAlliance = null;
            s_IPlayer = null;
            AllianceRelationChanged = null;
            AllianceRelationRemoved = null;
            AllianceRelationAdded = null;
            AllianceIdChanged = null;
            Changed = null;
        }

        public static void InitStatics()
        {
            s_IPlayer = null;
            s_IAlliance = null;
            s_IAllianceRelations = new List<GameState.IAllianceRelation>();
            s_IAllianceRelationOnChange = new List<SyraLin.Network.Change>();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        public static void ResetStaticPools()
        {
            // VersionChangeInit reaches this method; its only effect is to increment
            // VersionManager.ResetCounter.
            VersionManager.ResetCounter++;
        }

        internal static void VersionChangeReset()
        {
            ReleaseStatics();
        }

        internal static void VersionChangeRestart()
        {
            InitStatics();
        }

        internal static void VersionChangeInit()
        {
            ResetStaticPools();
        }
    }
}
