using Frontend.UI.Windows.Base;
using GameStaticData;
using System.Collections.Generic;

namespace Frontend.UI.Windows.Shop
{
    /// <summary>
    /// Setup an entry in the tab menu
    /// </summary>
    class TabSetup
    {
        #region Members Variables

        #region Building Type
        /// <summary>
        /// Gets the type of the building.
        /// </summary>
        /// <value>
        /// The type of the building.
        /// </value>
        public EBuildingType BuildingType { get; private set; }
        #endregion

        #region List Layout Path
        /// <summary>
        /// Gets the path of the list layout.
        /// </summary>
        /// <value>
        /// The list layout path.
        /// </value>
        public string ListLayoutPath { get; private set; }
        #endregion

        #region Display Title
        /// <summary>
        /// Gets the display title.
        /// </summary>
        /// <value>
        /// The display title.
        /// </value>
        public string DisplayTitle { get; private set; }
        #endregion

        #region CardList
        /// <summary>
        /// Created empty in the constructor and exposed by reference, so callers fill this list
        /// directly.
        /// </summary>
        private List<UnitCardEntry> m_Cards;
        /// <summary>
        /// Gets the card list.
        /// </summary>
        /// <value>
        /// The card list.
        /// </value>
        public List<UnitCardEntry> CardList
        {
            get
            {
                return m_Cards;
            }
        }
        #endregion

        #region SortOrder
        /// <summary>
        /// Created empty in the constructor and exposed by reference; callers fill it directly, and
        /// this class never checks it against CardList.
        /// </summary>
        private List<int> m_SortOrder;
        /// <summary>
        /// Gets the sort order.
        /// </summary>
        /// <value>
        /// The sort order.
        /// </value>
        public List<int> SortOrder
        {
            get
            {
                return m_SortOrder;
            }
        }
        #endregion

        #region MarginLeft
        /// <summary>
        /// Gets the margin left.
        /// </summary>
        /// <value>
        /// The margin left.
        /// </value>
        public int MarginLeft { get; private set; }
        #endregion

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="TabSetup"/> class.
        /// </summary>
        /// <param name="_eBuildingType">Type of the building.</param>
        /// <param name="_sListLayoutPath">The _s list path.</param>
        /// <param name="_sDisplayTitle">The _s display title.</param>
        /// <param name="_iMarginLeft">The _i left margin.</param>
        public TabSetup(EBuildingType _eBuildingType, string _sListLayoutPath, string _sDisplayTitle, int _iMarginLeft = 0)
        {
            BuildingType = _eBuildingType;
            ListLayoutPath = _sListLayoutPath;
            DisplayTitle = _sDisplayTitle;
            MarginLeft = _iMarginLeft;
            // Both lists start empty, never null, so callers can add to them without a null check.
            m_Cards = new List<UnitCardEntry>();
            m_SortOrder = new List<int>();
        }
        #endregion
    }
}
