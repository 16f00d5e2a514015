/*
 * Base controller that owns one information HUD per view object and offers per-object setters plus
 * bulk close and dispose. A setter that finds no entry calls the overridable CreateEntityHUD and
 * then retries, so a subclass must add an entry there. ShowEntityHUD, ShowAll and CreateEntityHUD
 * are empty hooks for subclasses.
 */
using System.Collections.Generic;

using SyraLin.Math;

using Frontend.View;

namespace Frontend.UI.Windows.Shared
{
	public abstract class EntityInformationHUDController<T> where T : UI
	{
		protected T m_UI;

		/// <summary>
		/// Entries stay after Close and CloseAll; only Clear, DisposeAll and DisposeEntityHUD
		/// remove them.
		/// </summary>
		protected Dictionary<VisObject, IEntityInformationHUD> m_dEntityInformationHUDs =
			new Dictionary<VisObject, IEntityInformationHUD>();
		
		public EntityInformationHUDController(T _ui)
		{
			m_UI = _ui;
		}

		/// <summary>
		/// Closes and disposes every HUD, then empties the dictionary, exactly as DisposeAll does.
		/// </summary>
		public void Clear()
		{
			foreach(KeyValuePair<VisObject, IEntityInformationHUD> kvp in m_dEntityInformationHUDs)
			{
				IEntityInformationHUD hud = kvp.Value;
				
				hud.Close();
				hud.Dispose();
			}
			
			m_dEntityInformationHUDs.Clear();
		}

		protected virtual void ShowEntityHUD(VisObject _visObject)
		{
		}

		/// <summary>
		/// The recursive call finds the entry that CreateEntityHUD just added and sets the flag on
		/// it.
		/// </summary>
		public void SetHealthbarVisible(VisObject _visObject, bool _bVisible)
		{
			IEntityInformationHUD hud = null;
			
			if(m_dEntityInformationHUDs.TryGetValue(_visObject, out hud))
			{
				hud.IsHealthbarVisible = _bVisible;
			}
			else
			{
				CreateEntityHUD(_visObject);
				SetHealthbarVisible(_visObject, _bVisible);
			}
		}
		
		public void SetTargetMarkerVisibleStatus(VisObject _visObject, EPreferedTargetMarkerHUDStatus _ePreferedTargetMarkerHUDStatus)
		{
			IEntityInformationHUD hud = null;
			
			if(m_dEntityInformationHUDs.TryGetValue(_visObject, out hud))
			{
				hud.TargetMarkerVisibleStatus = _ePreferedTargetMarkerHUDStatus;
			}
			else
			{
				CreateEntityHUD(_visObject);
				SetTargetMarkerVisibleStatus(_visObject, _ePreferedTargetMarkerHUDStatus);
			}
		}
		
		/// <summary>
		/// Changes only existing HUDs and creates none.
		/// </summary>
		public void HideAllTargetMarkers()
		{
			foreach(IEntityInformationHUD hud in m_dEntityInformationHUDs.Values)
			{
				hud.TargetMarkerVisibleStatus = EPreferedTargetMarkerHUDStatus.Hidden;
			}
		}
		
		public void SetHealthRatio(VisObject _visObject, float _fRatio)
		{
			IEntityInformationHUD hud = null;
			
			if(m_dEntityInformationHUDs.TryGetValue(_visObject, out hud))
			{
				hud.SetHealthRatio(_fRatio);
			}
			else
			{
				CreateEntityHUD(_visObject);
				SetHealthRatio(_visObject, _fRatio);
			}
		}

		public virtual void ShowAll()
		{
		}

		/// <summary>
		/// A missing HUD is only created. Any opening comes from the subclass's CreateEntityHUD,
		/// and Show is not called on the new HUD.
		/// </summary>
		public void Show(VisObject _visObject)
		{
			IEntityInformationHUD hud = null;

			if(m_dEntityInformationHUDs.TryGetValue(_visObject, out hud))
			{
				hud.Show();
			}
			else
			{
				CreateEntityHUD(_visObject);
			}
		}

		/// <summary>
		/// Unlike the setters, Hide never creates a HUD.
		/// </summary>
		public void Hide(VisObject _visObject)
		{
			IEntityInformationHUD hud = null;

			if(m_dEntityInformationHUDs.TryGetValue(_visObject, out hud))
			{
				hud.Hide();
			}
		}

		public void CloseAll()
		{
			foreach(KeyValuePair<VisObject, IEntityInformationHUD> kvp in m_dEntityInformationHUDs)
			{
				IEntityInformationHUD hud = kvp.Value;
				
				hud.Close();
			}
		}

		public void DisposeAll()
		{
			foreach(KeyValuePair<VisObject, IEntityInformationHUD> kvp in m_dEntityInformationHUDs)
			{
				IEntityInformationHUD hud = kvp.Value;
				
				hud.Close();
				hud.Dispose();
				hud = null;
			}
			
			m_dEntityInformationHUDs.Clear();
		}

		/// <summary>
		/// Closes an open HUD but keeps its entry, so later calls find and reopen it.
		/// </summary>
		public void CloseEntityHUD(VisObject _visObject)
		{
			if(m_dEntityInformationHUDs.ContainsKey(_visObject))
			{
				IEntityInformationHUD hud = m_dEntityInformationHUDs[_visObject];
				
				if(hud.IsOpen)
				{
					hud.Close();
				}
			}
		}

		/// <summary>
		/// Closes the HUD if it is open, disposes it and removes its entry, so the next setter
		/// builds a new HUD.
		/// </summary>
		public void DisposeEntityHUD(VisObject _visObject)
		{
			if(m_dEntityInformationHUDs.ContainsKey(_visObject))
			{
				IEntityInformationHUD hud = m_dEntityInformationHUDs[_visObject];
				
				if(hud.IsOpen)
				{
					hud.Close();
				}
				
				hud.Dispose();
				m_dEntityInformationHUDs.Remove(_visObject);
			}
		}

		protected virtual void CreateEntityHUD(VisObject _visObject)
		{
		}
	}
}
