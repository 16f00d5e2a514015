/*
 * Drives one tab button in an NUI list box through proxies addressed by node path strings. The
 * constructor fixes the path as the parent path plus the id. CreateLayout supplies the list-box
 * child, Init pushes the width, and UpdateLayout repaints title, enabled state, width, margin and
 * a state switch from the stored flags. The setters and SetNewItemCountLabel keep the flags and
 * count text that later updates read, so these fields are what every queued update draws on.
 */
using Frontend.UI.Windows.News;
using Magma.NUI;
using Magma.NUI.Proxy;
using System;

namespace Frontend.UI.Components
{
	public class TabButton
	{
		/// <summary>
		/// Parent path and id joined by a dot, e.g. parent "tabs" with id 3 gives "tabs.3"; every
		/// proxy path below is built from it.
		/// </summary>
		private string m_sFullNodePath;

		private string m_sTitle;

		private int m_iId;

		private int m_iWidth;

		private int m_iMarginLeft;

		private bool m_bIsSelected;

		private bool m_bHighlighted;

		private bool m_bEnabled = true;

		private string m_sCountString;

		public int Id
		{
			get
			{
				return this.m_iId;
			}
		}

		/// <summary>
		/// Only stores the flag; nothing is sent to the UI until UpdateLayout runs.
		/// </summary>
		public bool IsSelected
		{
			set
			{
				this.m_bIsSelected = value;
			}
		}

		public bool Enabled
		{
			set
			{
				// Unlike Highlighted, this sends updates even when the value is unchanged.
				this.m_bEnabled = value;
				NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
				{
					ButtonProxy buttonProxy = factory.Create<ButtonProxy>(this.m_sFullNodePath + "@");
					buttonProxy.Enabled = this.m_bEnabled;
					SwitchProxy switchProxy = factory.Create<SwitchProxy>(this.m_sFullNodePath + "@swtShowCount");
					int currentIndex;
					// The new-item count is shown only on an enabled tab with non-blank count
					// text, the same rule SetNewItemCountLabel applies.
					if (this.m_bEnabled && !string.IsNullOrWhiteSpace(this.m_sCountString))
					{
						currentIndex = 1;
					}
					else
					{
						currentIndex = 0;
					}
					switchProxy.CurrentIndex = currentIndex;
				});
				// Repaints so the state switch and the button's enabled flag pick up the new
				// value.
				this.UpdateLayout();
			}
		}

		public bool Highlighted
		{
			set
			{
				// Skips the repaint when the value doesn't change.
				if (this.m_bHighlighted != value)
				{
					this.m_bHighlighted = value;
					this.UpdateLayout();
				}
			}
		}

		public TabButton(string _sTitle, string _sFullNodePath, int _iId, int _iWidth, int _iMarginLeft)
		{
			this.m_sTitle = _sTitle;
			this.m_sFullNodePath = string.Format("{0}.{1}", _sFullNodePath, _iId);
			this.m_iId = _iId;
			this.m_iWidth = _iWidth;
			this.m_iMarginLeft = _iMarginLeft;
		}

		public Tuple<ListBoxChild, Action<ProxyFactory>> CreateLayout()
		{
			string sTemplate = "ButtonTab";
			// The child is named by the id, matching the last segment of m_sFullNodePath; the
			// returned update action is empty.
			ListBoxChild listBoxChild = new ListBoxChild(sTemplate, this.m_iId.ToString());
			return new Tuple<ListBoxChild, Action<ProxyFactory>>(listBoxChild, delegate(ProxyFactory factory)
			{
			});
		}

		public void Init()
		{
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
			{
				ButtonProxy buttonProxy = factory.Create<ButtonProxy>(this.m_sFullNodePath + "@");
				// Only the width is set here; title, margin and state wait for UpdateLayout.
				buttonProxy.DesiredWidth = new Measure?(new Measure
				{
					Unit = Unit.ScaledPoint,
					Count = this.m_iWidth
				});
			});
		}

		public void UpdateLayout()
		{
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
			{
				if (Version.UseOldVersion)
				{
					this.UpdateLayout_Old(factory);
					return;
				}
				LabelProxy labelProxy = factory.Create<LabelProxy>(this.m_sFullNodePath + "@" + "lblTabTitle");
				labelProxy.Text = this.m_sTitle;
				ButtonProxy buttonProxy = factory.Create<ButtonProxy>(this.m_sFullNodePath + "@");
				// A selected tab's button is disabled, so only an unselected, enabled tab can be
				// pressed.
				buttonProxy.Enabled = (!this.m_bIsSelected && this.m_bEnabled);
				buttonProxy.DesiredWidth = new Measure?(new Measure
				{
					Unit = Unit.ScaledPoint,
					Count = this.m_iWidth
				});
				buttonProxy.MarginLeft = new Measure
				{
					Unit = Unit.ScaledPoint,
					Count = this.m_iMarginLeft
				};
				SwitchProxy switchProxy = factory.Create<SwitchProxy>(this.m_sFullNodePath + ".swtState@");
				// Switch index priority: disabled (2) beats highlighted (3), then selected (1),
				// else 0; e.g. a disabled, highlighted tab shows index 2.
				if (!this.m_bEnabled)
				{
					switchProxy.CurrentIndex = 2;
				}
				else
				{
					if (this.m_bHighlighted)
					{
						switchProxy.CurrentIndex = 3;
					}
					else
					{
						switchProxy.CurrentIndex = ((!this.m_bIsSelected) ? 0 : 1);
					}
				}
			});
		}

		private void UpdateLayout_Old(ProxyFactory factory)
		{
			LabelProxy labelProxy = factory.Create<LabelProxy>(this.m_sFullNodePath + "@" + "lblTabTitle");
			labelProxy.Text = this.m_sTitle;
			ButtonProxy buttonProxy = factory.Create<ButtonProxy>(this.m_sFullNodePath + "@");
			buttonProxy.Enabled = (!this.m_bIsSelected && this.m_bEnabled);
			buttonProxy.DesiredWidth = new Measure?(new Measure
			{
				Unit = Unit.ScaledPoint,
				Count = this.m_iWidth
			});
			buttonProxy.MarginLeft = new Measure
			{
				Unit = Unit.ScaledPoint,
				Count = this.m_iMarginLeft
			};
			// Same as UpdateLayout except that it drives swtIsActive and has no highlighted index:
			// enabled gives 1 when selected or 0 otherwise, and disabled gives 2.
			SwitchProxy switchProxy = factory.Create<SwitchProxy>(this.m_sFullNodePath + ".swtIsActive@");
			if (this.m_bEnabled)
			{
				switchProxy.CurrentIndex = ((!this.m_bIsSelected) ? 0 : 1);
			}
			else
			{
				switchProxy.CurrentIndex = 2;
			}
		}

		public void SetNewItemCountLabel(string _sValue)
		{
			// Stored so a later Enabled change can re-evaluate whether the count is shown.
			this.m_sCountString = _sValue;
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
			{
				LabelProxy labelProxy = factory.Create<LabelProxy>(this.m_sFullNodePath + "@" + "lblNewItemCount");
				labelProxy.Text = _sValue;
				SwitchProxy switchProxy = factory.Create<SwitchProxy>(this.m_sFullNodePath + "@" + "swtShowCount");
				int currentIndex;
				if (this.m_bEnabled && !string.IsNullOrWhiteSpace(_sValue))
				{
					currentIndex = 1;
				}
				else
				{
					currentIndex = 0;
				}
				switchProxy.CurrentIndex = currentIndex;
			});
		}

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
