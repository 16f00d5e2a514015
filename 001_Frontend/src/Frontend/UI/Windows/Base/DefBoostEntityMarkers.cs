/*
 * Creates one boost marker overlay for each visual entity and keeps them in a list, so Clear can
 * dispose them all together. Each marker gets its list index as a name postfix, and all markers
 * show the same boost value.
 */
using System.Collections.Generic;
using Frontend.View.Base.VisEntities;

namespace Frontend.UI.Windows.Base
{

    public class DefBoostEntityMarkers
    {
        private List<DefBoostMarker> m_aMarkers;

        private BaseUI m_BaseUI;

        public DefBoostEntityMarkers(BaseUI _baseUI)
        {
            m_BaseUI = _baseUI;
            m_aMarkers = new List<DefBoostMarker>();
        }

        public void ShowMarkers(List<VisEntity> _aVisEntity, int _iBoostValue)
        {
            int aSize = _aVisEntity.Count;
            for (int entityIndex = 0; entityIndex < aSize; entityIndex++)
            {
                // The index string, such as "0", "1" or "2", gives each marker window a distinct
                // name.
                var currentBuilding = new DefBoostMarker(m_BaseUI, entityIndex.ToString());
                m_aMarkers.Add(currentBuilding);
                currentBuilding.Open(_aVisEntity[entityIndex],_iBoostValue);
            }
        }

        public void Clear()
        {
            foreach (var marker in m_aMarkers)
            {
                if (marker != null)
                {
                    marker.Dispose();
                }
            }
            // Emptying the list after disposal means a later Clear only touches markers created
            // since.
            m_aMarkers.Clear();
        }

    }

}
