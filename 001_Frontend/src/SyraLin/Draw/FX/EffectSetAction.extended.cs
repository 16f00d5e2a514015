/*
 * Attaches an effect set to one draw node and drives its effect players each frame. The
 * constructor asks the resource manager for the effect set data, and OnEffectSetDataLoaded stores
 * it when it arrives. Players are built only once both that data and a node from AddToNode exist,
 * on the first Execute or IsReady call after that. RemoveFromNode disposes the players but keeps
 * the data, so adding the set to a node again builds them anew.
 */
using System;
using System.Collections.Generic;

using SyraLin.Display;
using SyraLin.Math.Base;
using SyraLin.Scene;
using SyraLin.Sound;
using System.Runtime.CompilerServices;

namespace SyraLin.Draw.FX
{
    public partial class EffectSetAction
    {
        /// <summary>
        /// True only after the players are built and each player's preload action has initialized;
        /// with no effect instances it is true as soon as building is done.
        /// </summary>
        public bool IsReady
        {
            get
            {
                LoadIfNecessary();
                if (!m_bLoaded)
                {
                    return false;
                }

                foreach (var player in m_EffectPlayers)
                {
                    if (!player.IsLoaded)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Passed to every MasterAction the players create.
        /// </summary>
        public Sound.Scene SoundScene { get; private set; }

        public EffectSetAction(string _sPath, ResourceManager _resourceManager, Sound.Scene _soundScene, int _baseSortOrder = 0)
        {
            m_BaseSortOrder = _baseSortOrder;
            m_bLoaded = false;
            SoundScene = _soundScene;
            _resourceManager.LoadEffectSet(_sPath, OnEffectSetDataLoaded);
        }

        void OnEffectSetDataLoaded(EffectSetData _data, object _context)
        {
            m_Data = _data;
        }

        /// <summary>
        /// Only records the node; the players are created later by LoadIfNecessary.
        /// </summary>
        public void AddToNode(SyraLin.Scene.Node _node)
        {
            if (m_Node != null)
                throw new NotSupportedException("An effect set can belong to only one node at the same time");

            m_Node = _node as Node;
            if (m_Node == null)
                throw new NotSupportedException("An effect set can only be added to a draw node");
        }

        public void RemoveFromNode(SyraLin.Scene.Node _node)
        {
            // The object casts force a reference comparison, so no == overload on the node types
            // takes part.
            if ((object)m_Node != (object)_node)
                throw new NotSupportedException("This effect set belongs to a different node");

            m_Node = null;
            // m_Data stays set, so a later AddToNode followed by Execute builds the players again
            // from the same data.
            Unload();
        }

        public ActionResult Execute(SyraLin.Scene.Node _node)
        {
            LoadIfNecessary();

            // Execute returns ActionResult.None on both paths; it only differs in whether players
            // are updated.
            if (!IsReady)
            {
                return ActionResult.None;
            }

            foreach ( EffectPlayer player in m_EffectPlayers )
            {
                player.Update();
            }
            
            return ActionResult.None;
        }

        public void NodeExcluded(SyraLin.Scene.Node node) { }
        public void NodeIncluded(SyraLin.Scene.Node node) { }

        private void LoadIfNecessary()
        {
            // Makes building happen once per load; Unload clears m_bLoaded so it can run again.
            if (m_bLoading || m_bLoaded)
                return;

            if (m_Data == null || m_Node == null)
                return;

            m_bLoading = true;

            // Looped and All create one player per locator, while Sequential and Random create one
            // player per instance covering every locator; for example, an instance with 3 locators
            // gives 3 players in Looped mode but 1 in Sequential mode.
            foreach ( EffectSetData.EffectInstance Instance in m_Data.m_aEffectInstances )
            {
                switch (Instance.m_ePlaybackMode)
                {
                    case EffectSetData.EPlaybackMode.Looped:
                        foreach (EffectSetData.EffectLocator Locator in Instance.m_aLocators)
                        {
                            m_EffectPlayers.Add(new LoopedSingleLocatorEffectPlayer(this, m_Node, Instance, Locator.m_iLocatorHash, m_BaseSortOrder));
                        }
                        break;

                    case EffectSetData.EPlaybackMode.All:
                        foreach (EffectSetData.EffectLocator Locator in Instance.m_aLocators)
                        {
                            m_EffectPlayers.Add(new IntervalSingleLocatorEffectPlayer(this, m_Node, Instance, Locator.m_iLocatorHash, m_BaseSortOrder));
                        }
                        break;

                    case EffectSetData.EPlaybackMode.Sequential:
                        m_EffectPlayers.Add(new SequentialMultiLocatorEffectPlayer(this, m_Node, Instance, m_BaseSortOrder));
                        break;

                    case EffectSetData.EPlaybackMode.Random:
                        m_EffectPlayers.Add(new RandomMultiLocatorEffectPlayer(this, m_Node, Instance, m_BaseSortOrder));
                        break;

                    // The mode is an integer read from the file, so values outside the four known
                    // modes end up here.
                    default:
                        throw new NotSupportedException();
                }
            }

            // Each preload adds a temporary action to the node, and the player's IsLoaded becomes
            // true when that action initializes.
            foreach (EffectPlayer player in m_EffectPlayers)
            {
                player.PreloadEffect();
            }


            m_bLoading = false;
            m_bLoaded = true;
        }

        private void Unload()
        {
            foreach (EffectPlayer player in m_EffectPlayers)
            {
                player.Dispose();
            }
            m_EffectPlayers.Clear();

            m_bLoaded = false;
        }

        bool m_bLoaded;
        Node m_Node;
        protected EffectSetData m_Data;
        /// <summary>
        /// Keyed by locator hash; CreateEffect reuses the node and link found here instead of
        /// creating new ones.
        /// </summary>
        internal Dictionary<uint, Tuple<Node, INodeLink>> m_ExistingNodes = new Dictionary<uint, Tuple<Node, INodeLink>>();
        private List<EffectPlayer> m_EffectPlayers = new List<EffectPlayer>();
        private int m_BaseSortOrder;
        private bool m_bLoading;
    }
}    
