/*
 * Shows a scrolling credits list in a top-most window, built from a text file that is loaded once
 * per instance. Open registers the back-button handler and calls CheckInitialized.
 * CheckInitialized's load callback parses each line on the app thread into typed entries framed by
 * start and end spacers. It then hooks the click and visible-items events and sends the entry
 * count to the virtual list box. As the list scrolls, OnVisibleItemsChanged records the visible
 * index range, and UpdateVisibleTableRows fills only those rows, picking each row's switch child
 * from its entry type.
 */
using SyraLin.Storage;

namespace Frontend.UI.Windows
{
	public class CreditsWindow : Window<UI>, IBtnBackBehaviour
	{
		/// <summary>
		/// One parsed credits line: the row style to show and the text with its markers removed.
		/// Spacer entries carry no text.
		/// </summary>
		private struct CreditsEntry
		{
			public EEntryType Type;
			public string Text;
		}

		private enum EEntryType
		{
			None,
			Headline1,
			Headline2,
			Name,
			License,
			Spacer,
			SpacerStartEnd
		}

		private System.Collections.Generic.List<CreditsEntry> m_aCredits;
		/// <summary>
		/// Inclusive index range of the rows the list box currently shows. It is set by
		/// OnVisibleItemsChanged and read by UpdateVisibleTableRows.
		/// </summary>
		private int m_iVisibleRowsStartIndex;
		private int m_iVisibleRowsEndIndex;
		private bool m_bInitialized;

		public CreditsWindow(MainUI _mainUI)
			: base(_mainUI, "GUI/Options/CreditsWindow.raw.nui", EWindowLayer.TopMost)
		{

		}

		public static void PreloadElements(SyraLin.Util.PreloadTracker _tracker)
		{
			AddTemplate(_tracker, "GUI/Options/CreditsWindow.raw.nui", false);
		}

		public void Open()
		{
			// Register Back-Button-Behaviour
			Frontend.Helper.BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

			CheckInitialized();
			Open(true);
		}

		public void Close()
		{
			// Deregister Back-Button-Behaviour
			Frontend.Helper.BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

			Close(true);
		}

		void IBtnBackBehaviour.OnBtnBackPressed()
		{
			Close();
		}

		private void CheckInitialized()
		{
			if (m_bInitialized)
			{
				return;
			}
			// The flag is set before the load starts, so a later Open never starts a second load
			// or adds the entries twice.
			m_bInitialized = true;

			m_aCredits = new System.Collections.Generic.List<CreditsEntry>();

			// The load finishes through a callback, and until it runs, neither the event handlers
			// nor the item count are set.
			Manager.Load("DATA:Binary/Credits.txt", (_sourcePath, _data) =>
			{
				if (_data != null)
				{
					// Parse the credits data on the app thread
					Application.Instance.ExecuteOnAppThread(delegate
					{
						// Start and end spacer entries frame the parsed lines, so the list holds
						// the file's line count plus two items.
						m_aCredits.Add(new CreditsEntry { Type = EEntryType.SpacerStartEnd });

						var data = _data.GetStream();

						var reader = new System.IO.StreamReader(data);
						while (!reader.EndOfStream)
						{
							var sLine = reader.ReadLine();
							sLine = sLine.Trim();
							// A leading "[android]" marker, nine characters long, is dropped, and
							// the rest of the line is parsed as usual.
							if (sLine.StartsWith("[android]"))
							{
								sLine = sLine.Substring(9);
							}

							var eType = EEntryType.None;

							// Each leading "+" raises the level and each following "[-]" lowers
							// it. For example, "++Team" gives level 2 with text "Team", and
							// "[-]Library" gives -1 with text "Library".
							int iIndentation = 0;
							while (sLine.StartsWith("+"))
							{
								sLine = sLine.Substring(1);
								iIndentation++;
							}

							while (sLine.StartsWith("[-]"))
							{
								sLine = sLine.Substring(3);
								iIndentation--;
							}

							// Level 1 maps to Headline1, 2 to Headline2 and -1 to License, while
							// any other non-zero level keeps None. At level 0, a line with text is
							// a Name and an empty line is a Spacer.
							if (iIndentation > 0)
							{
								switch (iIndentation)
								{
								case 1:
									eType = EEntryType.Headline1;
									break;
								case 2:
									eType = EEntryType.Headline2;
									break;
								}
							}
							else if (iIndentation < 0)
							{
								switch (iIndentation)
								{
								case -1:
									eType = EEntryType.License;
									break;
								}
							}
							else if (string.IsNullOrEmpty(sLine))
							{
								eType = EEntryType.Spacer;
							}
							else
							{
								eType = EEntryType.Name;
							}


							m_aCredits.Add(new CreditsEntry { Text = sLine, Type = eType });
						}
						m_aCredits.Add(new CreditsEntry { Type = EEntryType.SpacerStartEnd });

						_data.Dispose();

						// Handlers are set only once the entries exist, so row updates read the
						// filled list.
						EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = OnControlClicked;
						EventHandlers[Magma.NUI.Events.EventType.VisibleItemsChanged] = OnVisibleItemsChanged;

						Magma.NUI.NuiManager.Instance.SendUpdate((factory) =>
						{
							var elementConditions = factory.Create<Magma.NUI.Proxy.VirtualListBoxProxy>(Name + "@ListCredits");
							elementConditions.ItemCount = m_aCredits.Count;
						});
					}, false);
				}
			});
		}

		private void OnVisibleItemsChanged(Magma.NUI.Events.EventProperties _eventProperties)
		{
			var data = (Magma.NUI.Events.ListBoxVisibleItemsEventData)_eventProperties.Data;
			m_iVisibleRowsStartIndex = data.StartIndex;
			// Count is turned into an inclusive end index: start 5 with count 10 gives rows 5 to
			// 14.
			m_iVisibleRowsEndIndex = data.StartIndex + data.Count - 1;
			UpdateVisibleTableRows();
		}

		private void OnControlClicked(Magma.NUI.Events.EventProperties _eventProperties)
		{
			switch (_eventProperties.SourceName)
			{
			case "btnClose":
				Close();
				break;
			}
		}

		private void UpdateVisibleTableRows()
		{
			Magma.NUI.NuiManager.Instance.SendUpdate((_factory) =>
			{
				var m_ListCredits = _factory.Create<Magma.NUI.Proxy.VirtualListBoxProxy>(Name + "@ListCredits");

				for (int i = m_iVisibleRowsStartIndex; i <= m_iVisibleRowsEndIndex; i++)
				{
					var entry = m_aCredits[i];

					// An entry of type None keeps this empty name.
					var sEntryType = "";
					switch (entry.Type)
					{
					case EEntryType.Headline1:
						sEntryType = "grpHeadline1";
						break;
					case EEntryType.Headline2:
						sEntryType = "grpHeadline2";
						break;
					case EEntryType.Name:
						sEntryType = "grpName";
						break;
					case EEntryType.License:
						sEntryType = "grpLicense";
						break;
					case EEntryType.Spacer:
						sEntryType = "grpSpacer";
						break;
					case EEntryType.SpacerStartEnd:
						sEntryType = "grpSpacerStartEnd";
						break;
					}

					var swtType = m_ListCredits.GetItem<Magma.NUI.Proxy.SwitchProxy>(i, "swtType");
					swtType.SetCurrentIndexByChildName(sEntryType);

					// Spacers have no text, so their label is left untouched.
					if (!string.IsNullOrEmpty(entry.Text))
					{
						var lblText = m_ListCredits.GetItem<Magma.NUI.Proxy.LabelProxy>(i, "lblText");
						lblText.Text = entry.Text;
					}
				}
			});
		}
	}
}
