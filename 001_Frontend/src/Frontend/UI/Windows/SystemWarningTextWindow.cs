/*
 * Displays a header and a subheader on the system-information layer for a given number of seconds
 * and closes itself from the UI update tick. Show stamps the UTC opening time and the duration,
 * and OnUIUpdateTick compares the elapsed time against that duration.
 */
using SyraLin.UI;

namespace Frontend.UI.Windows
{
    public class SystemWarningTextWindow<T> : Window<T>
        where T : UI
    {
        private System.DateTime m_UTCOpeningTime;
        private ushort m_OpeningDurationSeconds;

        public SystemWarningTextWindow(T _UI, string _postfix)
            : base(_UI, "GUI/SystemWarningTextWindow.raw.nui", EWindowLayer.SystemInformation, _postfix, true)
        {
        }

		public static void PreloadElements(SyraLin.Util.PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/SystemWarningTextWindow.raw.nui");
        }
            
        public void Show(string _sHeader, string _sSubheader, ushort _iSeconds)
        {
            m_UTCOpeningTime = System.DateTime.UtcNow;
            m_OpeningDurationSeconds = _iSeconds;

            // A duration of zero opens nothing, though the time and duration are still stored.
            if (m_OpeningDurationSeconds > 0)
            {
                Magma.NUI.NuiManager.Instance.SendUpdate(
                    (factory) =>
                    {
                        Magma.NUI.Proxy.LabelProxy proxyBody = factory.Create<Magma.NUI.Proxy.LabelProxy>(Name + "@lblHeader");
                        proxyBody.Text = _sHeader;

                        Magma.NUI.Proxy.LabelProxy proxyHeader = factory.Create<Magma.NUI.Proxy.LabelProxy>(Name + "@lblDescription");
                        proxyHeader.Text = _sSubheader;
                    }
                );
                BringToFront();
                Open(false);
            }
        }

        public override void OnUIUpdateTick()
        {
            base.OnUIUpdateTick();
            System.DateTime UTCNow = System.DateTime.UtcNow;

            var timeDiff = UTCNow - m_UTCOpeningTime;
            // Opened with 5 seconds, the window closes on the first tick at or after 5.0 elapsed
            // seconds, e.g. at 5.2.
            if (timeDiff.TotalSeconds >= m_OpeningDurationSeconds)
            {
                Close(true);
            }
        }
    }
}
