/*
 * Mirrors region actions from DataManager.RegionActionMap into containers keyed by action id, each
 * able to own a visual effect chosen by the action's type. Every new action, removed action and
 * camera move runs CheckMaxVisibleItems, which ranks the visible containers and keeps effects on
 * at most ten of them. Changes to the own player's alliance or alliance relations ask every
 * container to recolor its effect. OnNextFrame forwards the frame time to each container, and
 * Clear disposes all effects and empties the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SyraLin.Math;

using Frontend.Data;
using Frontend.Data.Story;
using Frontend.View.Region.Effects.Actions;


namespace Frontend.View.Region
{
    public class ActionManager
    {
        /// <summary>
        /// Wraps one region action; its effect exists only between Activate and Deactivate, while
        /// the container itself stays in the map.
        /// </summary>
        public class ActionContainer
        {
            private RegionView                  m_View;
            private ViewEffect<RegionView>      m_Effect;
            private Data.RegionAction           m_Action;

            public ActionContainer(RegionView _view, Data.RegionAction _action)
            {
                m_View = _view;
                m_Action = _action;               
                // Source and target are captured once here, while Id, Type, player, alliance and
                // StartStep read the action on each access.
                SourcePosition = new IntVector2(_action.SourceX, _action.SourceY);
                TargetPosition = new IntVector2(_action.TargetX, _action.TargetY);
            }

            public void Dispose()
            {
                if (m_Effect != null)
                {
                    m_Effect.Dispose();
                    m_Effect = null;                    
                }                
            }

            /// <summary>
            /// Does nothing when already active; otherwise it builds the effect that matches Type.
            /// </summary>
            public void Activate()
            {
                if (IsActive)
                    return;

                if (m_Effect != null)
                {
                    m_Effect.Dispose();
                    m_Effect = null;
                }

                switch (Type)
                {
                    case RegionActiontype.AfterAttack:
                        m_Effect = new AfterAttackActionEffect(m_View, this);
                        break;
                    case RegionActiontype.ActiveAttack:
                        m_Effect = new AttackActionEffect(m_View, this);
                        break;
                    case RegionActiontype.AfterSupport:
                        m_Effect = new SupportActionEffect(m_View, this);
                        break;
                    case RegionActiontype.AfterBaseMove:
                        m_Effect = new MoveBaseActionEffect(m_View, this);
                        break;
                }

                // IsActive becomes true even for a type the switch does not handle, which leaves
                // m_Effect null, so such a container still counts as active.
                IsActive = true;
            }

            public void Deactivate()
            {
                if (!IsActive)
                    return;

                // Dispose only drops the effect, so a later Activate can rebuild it from the same
                // action.
                Dispose();
                IsActive = false;
            }

            public void OnNextFrame(float _deltaTime)
            {
                if (m_Effect != null)
                    m_Effect.OnNextFrame(_deltaTime);
            }

            /// <summary>
            /// Only effects that are TrailActionEffect instances are recolored; other effects and a
            /// null effect are left alone.
            /// </summary>
            public void UpdateColor()
            {
                if (m_Effect != null && m_Effect is TrailActionEffect)
                    ((TrailActionEffect)m_Effect).CheckColor();
            }

            /// <summary>
            /// Visible if either end's grid field is visible in the region view, so an action
            /// crossing the screen edge still counts.
            /// </summary>
            public bool IsVisible
            {
                get
                {
                    if (m_View.IsGridFieldVisible(SourcePosition))
                        return true;

                    if (m_View.IsGridFieldVisible(TargetPosition))
                        return true;

                    return false;
                }
            }

            public bool IsActive
            {
                get;
                private set;
            }

            public int Id
            {
                get
                {
                    return m_Action.Id;
                }
            }

            public RegionActiontype Type
            {
                get
                {
                    return m_Action.ActionType;
                }
            }

            public long SourcePlayerId
            {
                get
                {
                    return m_Action.SourcePlayerId;
                }
            }

            public long SourceAllianceId
            {
                get
                {
                    return m_Action.SourceAllianceId;
                }
            }

            public IntVector2 SourcePosition
            {
                get;
                private set;
            }

            public IntVector2 TargetPosition
            {
                get;
                private set;
            }

            public long StartStep
            {
                get
                {
                    return m_Action.StartStep;
                }
            }

            /// <summary>
            /// Rank used to pick which actions get effects: ActiveAttack 4 is highest, then
            /// AfterAttack, AfterSupport, AfterBaseMove, and any other type ranks 0.
            /// </summary>
            public int SortOrder
            {
                get
                {
                    switch (Type)
                    {
                        case RegionActiontype.AfterBaseMove: return 1;
                        case RegionActiontype.AfterSupport: return 2;
                        case RegionActiontype.AfterAttack: return 3;
                        case RegionActiontype.ActiveAttack: return 4;
                        default: return 0;
                    }
                }
            }
        }
        
        private RegionView                      m_View;
        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate key, so each action id can be
        /// added only once.
        /// </summary>
        private Dictionary<int, ActionContainer>    m_Container = new Dictionary<int, ActionContainer>();

        public ActionManager(RegionView _view)
        {
            m_View = _view;
            
            DataManager.RegionActionMap.OnNewAction += OnNewAction;
            DataManager.RegionActionMap.OnRemoveAction += OnRemoveAction;

            OwnPlayer.AllianceIdChanged += OnOwnPlayerAllianceIdChanged;
            OwnPlayer.AllianceRelationAdded += OnOwnPlayerAllianceRelationChanged;
            OwnPlayer.AllianceRelationChanged += OnOwnPlayerAllianceRelationChanged;
            OwnPlayer.AllianceRelationRemoved += OnOwnPlayerAllianceRelationChanged;
        }

        /// <summary>
        /// Both arguments are ignored; any alliance id change recolors every container.
        /// </summary>
        void OnOwnPlayerAllianceIdChanged(long _param1, long _param2)
        {
            foreach (ActionContainer container in m_Container.Values)
            {                
                container.UpdateColor();
            }
        }
                
        void OnOwnPlayerAllianceRelationChanged(GameState.IAllianceRelation _param)
        {
            foreach (ActionContainer container in m_Container.Values)
            {
                container.UpdateColor();
            }
        }        

        public void Clear()
        {
            // Disposing the effects before clearing leaves no effect behind once the containers
            // are dropped.
            foreach (ActionContainer container in m_Container.Values)
                container.Dispose();

            m_Container.Clear();
        }

        private void OnRemoveAction(Data.RegionAction action)
        {
            // Rechecking after removal lets a visible container that was past the limit take the
            // freed slot.
            RemoveAction(action.Id);
            CheckMaxVisibleItems();
        }

        private void OnNewAction(Data.RegionAction _action)
        {
            if (Version.UseOldVersion)
            {
                OnNewActionOld(_action);
            }
            else
            {
                // Fog is checked only when the action arrives; nothing here checks it again for
                // containers already added.
                OwnerMap ownerMap = DataManager.OwnerMap;
                if (ownerMap.IsFOWActive)
                {
                    if (!ownerMap.HasNoNewbieFOW)
                        return; // For non-newbies no actions will be shown under fow.

                    if(ownerMap.HasFOW(_action.SourceX, _action.SourceY) || ownerMap.HasFOW(_action.TargetX, _action.TargetY))
                        return; // If the source or the target is not visible show no action.
                }
                
                ActionContainer container = new ActionContainer(m_View, _action);                
                // A repeated action id makes this Add throw before CheckMaxVisibleItems runs.
                m_Container.Add(container.Id, container);

                CheckMaxVisibleItems();
            }
        }

        public void OnNextFrame(float _deltaTime)
        {
            foreach (ActionContainer container in m_Container.Values)
                container.OnNextFrame(_deltaTime);
        }

        private void RemoveAction(int _id)
        {
            ActionContainer container;
            // Unknown ids are ignored, so removing an action that was filtered out on arrival does
            // nothing.
            if (m_Container.TryGetValue(_id, out container))
            {
                container.Dispose();
                m_Container.Remove(container.Id);
            }
        }

        /// <summary>
        /// Moving the camera changes which grid fields are visible, so the active set is
        /// recomputed.
        /// </summary>
        public void OnCameraMoved()
        {
            CheckMaxVisibleItems();
        }

        private void CheckMaxVisibleItems()
        {
            // Containers that are not visible are left out of the list, so this pass neither
            // activates nor deactivates them, and they keep their current state.
            IOrderedEnumerable<ActionContainer> orderedEnumerable = m_Container.Values.Where(c => c.IsVisible).OrderByDescending(i => i.SortOrder);

            // Ties in SortOrder go to the larger StartStep; e.g. with 3 ActiveAttack and 9
            // AfterSupport visible, all 3 attacks and the 7 supports with the largest StartStep
            // are activated and the other 2 supports are deactivated.
            List<ActionContainer> sortedContainer = orderedEnumerable.ThenByDescending(i => i.StartStep).ToList();
            for (int i = 0; i < sortedContainer.Count; i++)
            {
                // At most ten visible containers hold an effect at the same time.
                if (i < 10)
                    sortedContainer[i].Activate();
                else
                    sortedContainer[i].Deactivate();
            }
        }

        private void OnNewActionOld(Data.RegionAction _action)
        {
            // The older path shows no new action at all while fog of war is active, without
            // checking its source or target.
            if (DataManager.OwnerMap.IsFOWActive)
                return;

            ActionContainer container = new ActionContainer(m_View, _action);                
            m_Container.Add(container.Id, container);

            CheckMaxVisibleItems();
        }

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
