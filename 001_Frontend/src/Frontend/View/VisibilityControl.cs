/*
 * Decides for each update whether region UI and objects are skipped, by comparing a visibility
 * factor with thresholds taken from static data.
 */
using SyraLin.Draw.Action;

namespace Frontend.View
{
	public class VisibilityControl
	{
		private GameStaticData.MDRegionVisibility m_Visibility;
		private float m_Factor;
		
		public SkipAll UISkip = new SkipAll();
		public SkipAll ObjectSkip = new SkipAll();
		
		public VisibilityControl(GameStaticData.MDRegionVisibility visibility)
		{
			m_Visibility = visibility;
			Reset();
		}
		
		/// <summary>
		/// Before the required FTUE progress both are skipped and the factor becomes MaxValue, so
		/// IsMeshVisible is false. Otherwise UI shows only inside [UIBegin, UIEnd] (with 0.2 to
		/// 0.8, a factor of 0.9 hides it) and objects hide above Mesh.
		/// </summary>
		public void Update(float factor, GameStaticData.EFTUEProgress progress)
		{
			if (progress < m_Visibility.FTUEProgress)
			{
				UISkip.SetFlag(true);
				ObjectSkip.SetFlag(true);
				m_Factor = float.MaxValue;
				return;
			}
			m_Factor = factor;
			UISkip.SetFlag(m_Factor < UIBegin || m_Factor > UIEnd);
			ObjectSkip.SetFlag(m_Factor > Mesh);
		}
		
		/// <summary>
		/// Restores the thresholds from static data, undoing changes made through the setters.
		/// </summary>
		public void Reset()
		{
			UIBegin = m_Visibility.UIBegin;
			UIEnd = m_Visibility.UIEnd;
			Mesh = m_Visibility.Mesh;
		}
		
		public bool IsMeshVisible
		{
			// Compares with the static data's Mesh value, not with the Mesh property.
			get { return !(m_Factor > m_Visibility.Mesh); }
		}
		
		public float UIBegin { get; set; }
		
		public float UIEnd { get; set; }
		
		public float Mesh { get; set; }
	}
}
