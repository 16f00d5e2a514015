/*
 * Describes one unit row in the support menu list and pushes its state into the UI through proxies
 * addressed by the row's node name. An entry is built either from a server result for a unit
 * already deployed, carrying its server id and upgrade level, or from master data for a unit that
 * can still be picked, with id -1 and the player's current upgrade level. Every UI method builds
 * the path "{listPath}.{tag}@" plus a child name, so the update, animation and SetTag calls must
 * be given the list path holding the node that CreateUIElement named after the same tag.
 * UpdateUIElement writes the full state, and UpdateSupportPoints later overwrites only the
 * affordability switch against the parent window's available points.
 */
using System;
using System.Linq;
using Magma.NUI;
using Magma.NUI.Proxy;
using GameStaticData;
using Frontend.DataExtensions;

namespace Frontend.UI.Windows.Support
{
    public class SupportUnitItemEntry
    {
		/// <summary>
		/// Server id of a deployed unit; stays -1 for entries built from master data.
		/// </summary>
		private long  m_id = -1;
        private int   m_iLevel;
        /// <summary>
        /// Row index used as the UI node name through ElementNodeName; the -1 default is always
        /// replaced by Init, which both constructors call.
        /// </summary>
        private int   m_iTag = -1;
        /// <summary>
        /// Starts at 1 in Init and is shown only when m_bShowCount is set, see UpdateUIElement.
        /// </summary>
        private int   m_iUnitCount;
        private bool  m_bShowCount;
		private bool  m_bShowRemove;
        /// <summary>
        /// Set only by the constructors: true for server entries, false for master-data entries; it
        /// drives the swtKind and support-point switches.
        /// </summary>
        private bool  m_bIsDeployed;
        private bool  m_bIsEnabled;
        private MDUnit m_MDUnit;

        private SupportMenuWindow m_Parent;

        public SupportUnitItemEntry(SupportMenuWindow _parent, GameStateServer.SupportInfoResultEntry _supportEntry, int _index, bool _bShowCount = false, bool _bShowRemove = false, bool _bIsEnabled = true)
        {
            m_Parent = _parent;
            m_bIsDeployed = true;
            // The server entry's numeric unit id is cast to EUnitType to look up the master data.
            MDUnit mdUnit = MDMain.Instance.Units.GetByKey((EUnitType)_supportEntry.IdMDUnit);

            Init(mdUnit, _supportEntry.Id, _index, _supportEntry.UpgradeLevel, _bShowCount, _bShowRemove, _bIsEnabled);
        }

        public SupportUnitItemEntry(SupportMenuWindow _parent, MDUnit _mdUnit, int _index, bool _bShowCount = false, bool _bShowRemove = false, bool _bIsEnabled = true)
        {
            m_Parent = _parent;
            m_bIsDeployed = false;
            // The level comes from the own player's upgrade state instead of a server entry, and
            // the id is -1 because nothing is deployed yet.
            Init(_mdUnit, -1, _index, Frontend.Data.DataManager.OwnPlayer.GetUnitUpgradeLevel(_mdUnit), _bShowCount, _bShowRemove, _bIsEnabled);
        }

        private void Init(MDUnit _mdUnit, long _id, int _index, int _level, bool _bShowCount, bool _bShowRemove, bool _bIsEnabled)
        {
            m_MDUnit    = _mdUnit;
            m_id = _id;
            m_iTag      = _index;
            m_iLevel    = _level;
            m_bShowCount= _bShowCount;
			m_bShowRemove = _bShowRemove;
            m_bIsEnabled = _bIsEnabled;
            // Every entry starts with a count of one; callers raise it through UnitCount.
            m_iUnitCount = 1;
        }

        public ListBoxChild CreateUIElement()
        {
            // The child node is named after the tag, so a later SetTag changes which node the
            // other methods address.
            return new ListBoxChild("SupportUnit", ElementNodeName);
        }

        public void UpdateUIElement(ProxyFactory _factory, string _listPath)
        {
            // For list path "lstUnits" and tag 3 this yields "lstUnits.3@", and child names are
            // appended to it, e.g. "lstUnits.3@lblCount".
            string fullpath = string.Format("{0}.{1}@", _listPath, ElementNodeName);

            AnimationProxy animationProxy = _factory.Create<AnimationProxy>(string.Format("{0}ani", fullpath));
            // Queues the Custom1Begin track with no start track; PlayBlinkAnimation later runs
            // from Custom1Begin to Custom1End.
            animationProxy.CurrentState = new AnimationProxy.State()
                {
                    StartTrack   = EAnimationTrack.None,
                    NextTrack    = EAnimationTrack.Custom1Begin
                };

            SwitchProxy swtIsModified = _factory.Create<SwitchProxy>(string.Format("{0}swtIsModified", fullpath));
	        // Index 1 when this unit's id is in the story event manager's set of currently buffed
	        // units, else 0.
	        swtIsModified.CurrentIndex = Application.Instance.StoryEventManager.CurrentlyBuffedUnits.Contains(m_MDUnit.Id) ? 1 : 0;

            BitmapProxy bmpUnit = _factory.Create<BitmapProxy>(string.Format("{0}bmpUnit", fullpath));
            bmpUnit.Texture = m_MDUnit.Visuals.IconCombat;

            BitmapProxy bmpUnitDisabled = _factory.Create<BitmapProxy>(string.Format("{0}bmpUnitDisabled", fullpath));
            bmpUnitDisabled.Texture = m_MDUnit.Visuals.IconCombatDisabled;

            LabelProxy lblSupportPoints = _factory.Create<LabelProxy>(string.Format("{0}SupportPoints.lblText", fullpath));
            lblSupportPoints.Text = m_MDUnit.SupportPointCost.ToString();

            LabelProxy lblLevel = _factory.Create<LabelProxy>(string.Format("{0}lblLevel", fullpath));
            lblLevel.Text = m_iLevel.ToString();

			SwitchProxy swtRemove = _factory.Create<SwitchProxy>(string.Format("{0}swtRemove", fullpath));
			swtRemove.CurrentIndex = m_bShowRemove ? 1 : 0;

            SwitchProxy switchProxyCount = _factory.Create<SwitchProxy>(string.Format("{0}swtCount", fullpath));

            SwitchProxy swtCountSupportPoints = _factory.Create<SwitchProxy>(string.Format("{0}swtSupportPointsAvailable", fullpath));
            // Deployed rows get index 2 and others 0; UpdateSupportPoints replaces this with 0 or
            // 1 from the affordability check.
            swtCountSupportPoints.CurrentIndex = m_bIsDeployed ? 2 : 0;

            // The count label is written only when counting is on; a count of 2 shows "x2", while
            // a count below 1 falls to index 0 as if counting were off.
            if (m_bShowCount && m_iUnitCount >= 1)
            {
                LabelProxy lblCount = _factory.Create<LabelProxy>(string.Format("{0}lblCount", fullpath));
                lblCount.Text = string.Format("x{0}", m_iUnitCount.ToString());

                switchProxyCount.CurrentIndex = 1;
            }
            else
            {
                switchProxyCount.CurrentIndex = 0;
            }

            ButtonProxy btnSupportMain = _factory.Create<ButtonProxy>(string.Format("{0}btnSupportUnit", fullpath));
            btnSupportMain.Tag = ElementNodeName;

            SwitchProxy swtKind = _factory.Create<SwitchProxy>(string.Format("{0}swtKind", fullpath));
	        // Index 1 for a deployed or disabled entry, 0 only for an enabled entry that is not
	        // deployed.
	        swtKind.CurrentIndex = m_bIsDeployed || !m_bIsEnabled ? 1 : 0;
        }

        public void UpdateSupportPoints(ProxyFactory _factory, string _listPath)
        {
            string fullpath = string.Format("{0}.{1}@", _listPath, ElementNodeName);

            SwitchProxy swtCountSupportPoints = _factory.Create<SwitchProxy>(string.Format("{0}swtSupportPointsAvailable", fullpath));
            // Index 0 when the cost fits into the parent's available points cast to int, else 1:
            // with 3 points available, cost 3 gives 0 and cost 4 gives 1. Deployed rows are
            // treated the same way here.
            swtCountSupportPoints.CurrentIndex = (m_MDUnit.SupportPointCost <= (int) m_Parent.AvailableSupportPoints) ? 0 : 1;
        }

        public void PlayBlinkAnimation(ProxyFactory _factory, string _listPath)
        {
            string fullpath = string.Format("{0}.{1}@", _listPath, ElementNodeName);

            AnimationProxy animationProxy = _factory.Create<AnimationProxy>(string.Format("{0}ani", fullpath));
            animationProxy.CurrentState = new AnimationProxy.State()
                {
                    StartTrack   = EAnimationTrack.Custom1Begin,
                    NextTrack    = EAnimationTrack.Custom1End
                };
        }

        public void PlayFlyInAnimation(ProxyFactory _factory, string _listPath)
        {
            string fullpath = string.Format("{0}.{1}@", _listPath, ElementNodeName);

            AnimationProxy animationProxy = _factory.Create<AnimationProxy>(string.Format("{0}ani", fullpath));
            animationProxy.CurrentState = new AnimationProxy.State()
                {
                    StartTrack   = EAnimationTrack.None,
                    NextTrack    = EAnimationTrack.Custom2Begin
                };
        }

        public void PlayCountAnimation(ProxyFactory _factory, string _listPath)
        {
            string fullpath = string.Format("{0}.{1}@", _listPath, ElementNodeName);

            AnimationProxy animationProxy = _factory.Create<AnimationProxy>(string.Format("{0}ani", fullpath));
            animationProxy.CurrentState = new AnimationProxy.State()
                {
                    StartTrack   = EAnimationTrack.None,
                    NextTrack    = EAnimationTrack.Custom3Begin
                };
        }

        public void SetTag(ProxyFactory _factory, string _listPath, int _tag)
        {
            // Only the tag and the button's Tag change here; all other proxies are addressed by
            // the new node name from now on.
            m_iTag = _tag;

            //button has to have a different namespaceName. (Because otherwise it causes problems with mouse clicks)
            string fullpath = string.Format("{0}.{1}@", _listPath, ElementNodeName);
            ButtonProxy button = _factory.Create<ButtonProxy>(string.Format("{0}btnSupportUnit", fullpath));
            button.Tag = ElementNodeName;
        }

        public string ElementNodeName
        {
            get { return m_iTag.ToString(); }
        }

        public int MDId
        {
            // The master-data id cast to int.
            get { return (int) m_MDUnit.Id; }
        }

        public MDUnit MDUnit
        {
            get { return m_MDUnit; }
        }

        public long Id
        {
            get { return m_id; }
        }

        public int SupportPoints
        {
            get { return m_MDUnit.SupportPointCost; }
        }

        public int UnitCount
        {
            get { return m_iUnitCount; }
            set { m_iUnitCount = value; }
        }

        public int Level
        {
            get { return m_iLevel; }
        }

        public bool IsDeployed
        {
            get { return m_bIsDeployed; }
        }

        public bool IsEnabled
        {
            get { return m_bIsEnabled; }
        }
    }
}
