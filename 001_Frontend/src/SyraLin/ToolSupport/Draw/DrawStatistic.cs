/*
 * Holds draw counters for tooling and raises PropertyChanged when one changes; setters skip the
 * event when the value is unchanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SyraLin.ToolSupport.Draw
{
	public class DrawStatistic : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		int m_iVertexCount;
		int m_iIndexCount;
		int m_iDrawCalls;
		/// <summary>
		/// Handed out as is; changes to this list raise no PropertyChanged.
		/// </summary>
		List<int> m_lDrawCallVertices = new List<int>();

		internal int VertexCount { set { if (m_iVertexCount == value) return; m_iVertexCount = value; RaisePropertyChanged("VertexCount"); } }
		internal int IndexCount { set { if (m_iIndexCount == value) return; m_iIndexCount = value; RaisePropertyChanged("IndexCount"); } }
		public int DrawCalls { get { return m_iDrawCalls; } internal set { if (m_iDrawCalls == value) return; m_iDrawCalls = value; RaisePropertyChanged("DrawCalls"); } }
		public List<int> DrawCallVertices { get { return m_lDrawCallVertices; } }

		/// <summary>
		/// Does nothing when no handler is attached.
		/// </summary>
		public void RaisePropertyChanged(string _sPropertyName) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(_sPropertyName));}
	}
}
