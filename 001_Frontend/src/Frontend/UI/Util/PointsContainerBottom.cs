/*
 * Adds to the points bar by resetting an overglow slider after every Update and by drawing divider
 * lines, one segment per 5 points of displayed maximum storage. The divider list is rebuilt only
 * when the segment count changes.
 */
using System.Collections.Generic;
using GameStaticData;
using Magma.NUI;
using Magma.NUI.Proxy;

namespace Frontend.UI.Util
{
    public class PointsContainerBottom : PointsContainer
    {
        /// <summary>
        /// The last sent segment count. It starts at 0, so the first Update with a positive maximum
        /// builds the list.
        /// </summary>
        private int m_iNumSegments;

        public PointsContainerBottom(string _name, EResourceType _type)
            : base(_name, _type)
        {
        }

        public override void Update(bool bForceValues = false, bool bPlayFullAnimation = false)
        {
            base.Update(bForceValues, bPlayFullAnimation);

            NuiManager.Instance.SendUpdate(factory =>
            {
                SliderProxy sliderProcessing = factory.Create<SliderProxy>(string.Format("{0}@sldPointsOverGlow", m_Name));
                // The overglow slider is reset to 0 after every base update.
                sliderProcessing.Value = 0;
            });
            UpdateBarDivisions();
        }

        private void UpdateBarDivisions()
        {
            if (m_Type == EResourceType.CommandPoints || m_Type == EResourceType.SupportPoints)
            {
                // Rounds up, so a maximum of 23 gives ceil(4.6) = 5 segments and a maximum of 20
                // gives 4.
                int iNumSegments = (int)System.Math.Ceiling(m_DisplayMaxStorage / 5.0);

                if(iNumSegments != m_iNumSegments)
                {
                    m_iNumSegments = iNumSegments;

                    List<ListBoxChild> lstItems = new List<ListBoxChild>();

                    for(int i = 0; i < m_iNumSegments; ++i)
                    {
                        // The child names Line0, Line1 and so on form the paths used below to
                        // reach a single segment.
                        lstItems.Add(new ListBoxChild("PointsContainerBottomSegment", "Line" + i));
                    }

                    NuiManager.Instance.SendUpdate(factory =>
                    {
                        ListBoxProxy listProxy = factory.Create<ListBoxProxy>(Name + "@lstDivider");
                        listProxy.Children = lstItems;

                        // Switches the last segment's line to index 1, setting it apart from the
                        // others.
                        SwitchProxy segmentProxy = factory.Create<SwitchProxy>(Name + ".lstDivider.Line" + (m_iNumSegments - 1) + "@swtSegmentLine");
                        segmentProxy.CurrentIndex = 1;
                    });
                }
            }
        }
    }
}
