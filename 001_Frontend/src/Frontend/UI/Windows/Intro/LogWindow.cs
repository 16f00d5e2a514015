/*
 * Implements a draggable, resizable in-app log window that shows LogManager's buffer and runs
 * typed console commands. Every visual change is pushed through NuiManager.Instance.SendUpdate,
 * addressing nodes by paths built from the window Name. Open turns on the event handlers, builds
 * the controls once, refreshes the layout and shows the window. Button clicks, drags and text
 * edits then change private properties, and each setter pushes its own UI update. The nested
 * CommandLineInterface keeps the command table. It parses typed input against each command's
 * declared parameter types before invoking it, and the window adds a "win" command to it on first
 * open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend;
using Frontend.UI;
using Frontend.Data;
using SyraLin.Input;
using SyraLin.Math;
using Magma.NUI;
using Magma.NUI.Proxy;
using Magma.NUI.Events;

namespace Frontend.UI.Windows.Intro
{
	public class LogWindow : Window<IntroUI>
	{
		/// <summary>
		/// Tools that change how clicks outside the window are handled; Eyedrop logs and highlights
		/// whatever node is clicked.
		/// </summary>
		private enum ETool
		{
			None = 0,
			Eyedrop,
		}

		/// <summary>
		/// Size states are ordered so the +/- buttons can step through them with arithmetic; None
		/// is only the starting value before first open.
		/// </summary>
		private enum EWindowSize
		{
			None = 0,

			Minimized,
			Normal,
			Maximized,
		}

		/// <summary>
		/// One console entry: a name, the text shown by "help", the action, and the ordered
		/// parameter types; a null type array means no parameters.
		/// </summary>
		private class Command
		{
			private string m_sCommand;
			private string m_sHelpText;
			private Action<object[]> m_Function;
			private Type[] m_aParamType;

			public Command(string _sCommand
				, string _sHelpText
				, Action<object[]> _function
				, Type[] _aParamType = null)
			{
				m_sCommand = _sCommand;
				m_sHelpText = _sHelpText;
				m_Function = _function;
				m_aParamType = _aParamType;
			}

			public void Execute(params object[] _aParam) { m_Function(_aParam); }

			public string HelpText { get { return m_sHelpText; } }
			public Type[] ParamType { get { return m_aParamType; } }
		}

		/// <summary>
		/// Maps command names to commands; it must be initialized before any command can be
		/// registered or any input processed.
		/// </summary>
		public class CommandLineInterface
		{
			private Dictionary<string, Command> m_LookupCommand;
			private bool m_bInitialized;

			public CommandLineInterface()
			{
			}

			/// <summary>
			/// Repeat calls do nothing, so the built-in "help" and "reset" commands are registered
			/// only once.
			/// </summary>
			public void Initialize()
			{
				if (m_bInitialized) { return; }

				m_LookupCommand = new Dictionary<string, Command>();
				m_bInitialized = true;

				RegisterCommand("help", "Show helptext", OnCommandHelp);
				RegisterCommand("reset", "Reset application", Frontend.Data.DataManager.CloseSocket);
			}

			/// <summary>
			/// Wraps a parameterless action so it fits the object-array signature; the argument
			/// array is ignored.
			/// </summary>
			public void RegisterCommand(string _sCommand, string _sHelpText, System.Action _function)
			{
				RegisterCommand(_sCommand, _sHelpText, _ => _function(), null);
			}
			/// <summary>
			/// Registering an existing name replaces the earlier command. Before Initialize, the
			/// command is only logged as uninitialized and then dropped.
			/// </summary>
			public void RegisterCommand(string _sCommand, string _sHelpText, Action<object[]> _function, Type[] _aParamType)
			{
				if (m_bInitialized)
				{
					m_LookupCommand[_sCommand] = new Command(_sCommand, _sHelpText, _function, _aParamType);
				}
				else
				{
					LogManager.LogFormat("[c=CodeRed]Uninitialized[/c] (registering command '{0}')", _sCommand);
				}
			}

			/// <summary>
			/// Echoes the raw input to the log, then splits it on spaces. The first word,
			/// lowercased, is the command name and the remaining words are its arguments. Null,
			/// empty or whitespace-only input runs nothing.
			/// </summary>
			public void ProcessInput(string _sInput)
			{
				if (string.IsNullOrEmpty(_sInput) || !Initialized) { return; }
				LogManager.LogFormat("[c=CodeGreen]{0}[/c]", _sInput);

				string[] aCommand = _sInput.Trim().Split(new char[]{ ' ' }, StringSplitOptions.RemoveEmptyEntries);
				int count = aCommand.Length;

				if(count > 0) // no empty strings
				{
					string sCommand = aCommand[0].Trim().ToLower();
					Command command;
					if (m_LookupCommand.TryGetValue(sCommand, out command))
					{
						int numParam = (command.ParamType == null) ? 0 : command.ParamType.Length;
						// The argument count must match the declared parameter count exactly. For
						// example, "help extra" gives count 2 and numParam 0, so only the error is
						// logged.
						if (numParam != count-1)
						{
							string sParamError = string.Format("Unexpected parameter count. Expected num parameters: {0}", numParam);

							if (command.ParamType != null)
							{
								List<string> lParamTypeString = new List<string>();
								foreach (Type paramType in command.ParamType) { lParamTypeString.Add(paramType.ToString()); }
								sParamError += string.Format(" ({0})", string.Join(", ", lParamTypeString));
							}

							LogManager.LogFormat("[c=CodeRed]{0} >> {1}[/c]", sCommand, sParamError);
							return;
						}

						// Each argument is converted by the declared type at the same position;
						// types other than int, long, float, double and bool are passed through as
						// the raw string.
						if (aCommand.Length > 1)
						{
							// Holds the index of the failing word; word 0 is the command itself,
							// so 0 can only mean that every argument parsed.
							int failedToParseArgument = 0;
							List<object> lParsedDireArgs = new List<object>();
							for (int i = 1; i < count; ++i)
							{
								if (command.ParamType[i - 1] == typeof(int))
								{
									int val;
									if (int.TryParse(aCommand[i], out val))
									{
										lParsedDireArgs.Add(val);
									}
									else
									{
										failedToParseArgument = i;
										break;
									}
								}
								else if (command.ParamType[i - 1] == typeof(long))
								{
									long val;
									if (long.TryParse(aCommand[i], out val))
									{
										lParsedDireArgs.Add(val);
									}
									else
									{
										failedToParseArgument = i;
										break;
									}
								}
								else if (command.ParamType[i - 1] == typeof(float))
								{
									float val;
									if (float.TryParse(aCommand[i], out val))
									{
										lParsedDireArgs.Add(val);
									}
									else
									{
										failedToParseArgument = i;
										break;
									}
								}
								else if (command.ParamType[i - 1] == typeof(double))
								{
									double val;
									if (double.TryParse(aCommand[i], out val))
									{
										lParsedDireArgs.Add(val);
									}
									else
									{
										failedToParseArgument = i;
										break;
									}
								}
								else if (command.ParamType[i - 1] == typeof(bool))
								{
									bool val;
									if (bool.TryParse(aCommand[i], out val))
									{
										lParsedDireArgs.Add(val);
									}
									else
									{
										failedToParseArgument = i;
										break;
									}
								}
								else
								{
									lParsedDireArgs.Add(aCommand[i]);
								}
							}

							if (failedToParseArgument == 0)
							{
								command.Execute(lParsedDireArgs.ToArray());
								return;
							}
							else
							{
								// Reports the zero-based parameter index. For example, "cmd abc"
								// against an int parameter fails at i=1 and is reported as
								// parameter 0, value 'abc', type System.Int32.
								LogManager.LogFormat("[c=CodeRed]Cannot parse parameter {0} value '{1}' as expected type {2}[/c]"
									, failedToParseArgument - 1
									, aCommand[failedToParseArgument]
									, command.ParamType[failedToParseArgument - 1]
								);
								return;
							}
						}

						// Parameterless commands run with an empty argument array.
						command.Execute();
					}
					else
					{
						LogManager.LogFormat("[c=CodeRed]Unknown command:[/c] {0}", sCommand);

						PrintKnownCommands();
					}
				}
			}

			private void PrintKnownCommands()
			{
				// The separator closes one color tag and opens the next, so each name is colored
				// on its own. With help and reset the result is "[c=CodeGreen]help[/c],
				// [c=CodeGreen]reset[/c]".
				string sCommands = string.Join("[/c], [c=CodeGreen]", m_LookupCommand.Keys.ToArray());
				LogManager.LogFormat("Known commands: [c=CodeGreen]{0}[/c]", sCommands);
			}

			/// <summary>
			/// Prints each command with its parameter types as placeholders. For example, a command
			/// taking one int is shown as "name &lt;System.Int32&gt;".
			/// </summary>
			private void OnCommandHelp()
			{
				foreach (KeyValuePair<string, Command> entry in m_LookupCommand)
				{
					string sCommand = entry.Key;
					if (entry.Value.ParamType != null)
					{
						foreach (Type paramType in entry.Value.ParamType) { sCommand += string.Format(" <{0}>", paramType.ToString()); }
					}

					LogManager.LogFormat("[c=PrgBarResource]{0}[/c] [c=LbLBuffDefBoost]>>[/c] {1}"
						, sCommand
						, entry.Value.HelpText
					);
				}
			}

			public bool Initialized { get { return m_bInitialized; } }
		}

		/// <summary>
		/// Last pointer position seen while dragging. Vector2.Zero also serves as the sign that the
		/// window has not been moved, and WindowSize then falls back to its default positions.
		/// </summary>
		private Vector2 m_PosStartMove;
		/// <summary>
		/// Window offset in pixels. Maximizing does not store into it, so the previous position
		/// survives.
		/// </summary>
		private Vector2 m_PosCurrent;

		private ETool m_eTool;
		private EWindowSize m_eWindowSize;

		private CommandLineInterface m_CommandLineInterface;

		private string m_sHighlightedNodePath;
		private string m_sHighlightedNodeOriginalColor;
		private string m_sInputField;

		private bool m_bClosedByUser;
		private bool m_bIsMovingWindow;
		private bool m_bInitialized;
		private bool m_bPaused;
		private bool m_bCommandLineEnabled;

		/// <summary>
		/// The command line is switched on here and initialized at once, so other code can register
		/// commands through CLI before the window is first opened.
		/// </summary>
		public LogWindow(IntroUI _introUI)
			: base(_introUI, "GUI/Intro/LogWindow.raw.nui", EWindowLayer.SystemInformation, "", true)
		{
			m_bCommandLineEnabled = true;
			m_CommandLineInterface = new CommandLineInterface();

			if (m_bCommandLineEnabled)
			{
				m_CommandLineInterface.Initialize();
			}
		}

		static public void PreloadElements(SyraLin.Util.PreloadTracker _tracker)
		{
			AddTemplate(_tracker, "GUI/Intro/LogWindow.raw.nui", false);
		}

		/// <summary>
		/// Controls are built lazily on first open. The layout is refreshed before showing, so the
		/// window opens with the current buffer.
		/// </summary>
		public void Open()
		{
			ListenForEvents = true;
			CheckInitialized();
			UpdateLayout();
			Open(false);
			BringToFront();
		}

		/// <summary>
		/// Resetting the tool also detaches the global input listener and restores any highlighted
		/// node's color.
		/// </summary>
		public void Close()
		{
			ListenForEvents = false;
			Tool = ETool.None;
			Close(false);
		}

		/// <summary>
		/// The title is refreshed even while paused so the message count stays current. _bForce
		/// redraws the text anyway, for example after clearing.
		/// </summary>
		public void UpdateLayout(bool _bForce = false)
		{
			UpdateTitle();
			if (m_bPaused && !_bForce) { return; }
			UpdateBuffer();
		}

		private void UpdateTitle()
		{
			// For example, 12 buffered messages while paused with the eyedrop on give "[12]
			// (Paused) Eyedrop".
			string sTitle = string.Format("[{0}] ", LogManager.Buffer.Count);
			if (m_bPaused) { sTitle += "(Paused) "; }
			if (Tool != ETool.None) { sTitle += Tool.ToString(); }
			NuiManager.Instance.SendUpdate(
				factory => {
					var lblTitle = factory.Create<LabelProxy>(string.Format("{0}@lblTitle", Name));
					lblTitle.Text = sTitle;
				}
			);
		}

		private void UpdateBuffer()
		{
			// Log lines are joined with the label's [br] break markup, and the scroll group jumps
			// to the end so the newest line is visible.
			string sOut = string.Join("[br]", LogManager.Buffer.ToArray());

			NuiManager.Instance.SendUpdate(
				factory =>
				{
					var lbl = factory.Create<LabelProxy>(string.Format("{0}@lblOutput", Name));
					lbl.Text = sOut;

					var scroll = factory.Create<ScrollGroupProxy>(string.Format("{0}.scroll@", Name));
					scroll.ScrollToEnd();
				}
			);
		}

		/// <summary>
		/// Runs only once per window. It sets button captions, applies the Normal size and
		/// position, shows the input field, and registers "win", so that command is never added
		/// twice.
		/// </summary>
		private void CheckInitialized() // lazy
		{
			if (m_bInitialized) { return; }

			NuiManager.Instance.SendUpdate(
				factory =>
				{
					var lblClipboardTitle = factory.Create<LabelProxy>(string.Format("{0}@tbClipBoard.lbl", Name));
					lblClipboardTitle.MaxLines = LogManager.MessageLimit;

					var lblDec = factory.Create<LabelProxy>(string.Format("{0}@btnDec.lbl", Name));
					lblDec.Text = "-";

					var lblInc = factory.Create<LabelProxy>(string.Format("{0}@btnInc.lbl", Name));
					lblInc.Text = "+";

					var lblEyedrop = factory.Create<LabelProxy>(string.Format("{0}@btnEyedrop.lbl", Name));
					lblEyedrop.Text = "e";

					var lblCopy = factory.Create<LabelProxy>(string.Format("{0}@btnCopy.lbl", Name));
					lblCopy.Text = "->";

					var lblPause = factory.Create<LabelProxy>(string.Format("{0}@btnPause.lbl", Name));
					lblPause.Text = "| |";

					var lblClear = factory.Create<LabelProxy>(string.Format("{0}@btnClear.lbl", Name));
					lblClear.Text = "x";

					var lblInput = factory.Create<LabelProxy>(string.Format("{0}@btnInput.lbl", Name));
					lblInput.Text = "ok";
				}
			);

			WindowSize = EWindowSize.Normal;

			if (m_bCommandLineEnabled)
			{
				InputFieldVisible = true;
				// Lists every window layer with the windows in it. A window whose reference count
				// exceeds 1 gets the count in parentheses. A total of distinct layers and windows
				// follows.
				CLI.RegisterCommand("win", "Enumerate window layers", () =>
				{
					foreach(EWindowLayer eLayer in Enum.GetValues(typeof(EWindowLayer)))
					{
						LogManager.LogFormat("[c=PrgBarResource]{0}[/c]", eLayer);
						List<string> lWindowInLayer = new List<string>();
						foreach (NuiWindowCache.NUIWindowEntry info in NuiWindowCache.s_NuiWindows.Where(q => q.Layer == eLayer))
						{
							lWindowInLayer.Add(string.Format("[c=LblSubHeaderSlab]{0}[/c]{1}", info.Name, (info.ReferenceCount > 1) ? string.Format(" ({0})", info.ReferenceCount) : ""));
						}
						LogManager.Log(string.Join(", ", lWindowInLayer));
					}
					LogManager.LogFormat("Num Layers: {0}, Num Windows: {1}",
						NuiWindowCache.s_NuiWindows.Select(q => q.Layer).Distinct().Count(),
						NuiWindowCache.s_NuiWindows.Count()
					);
				});
			}

			m_bInitialized = true;
		}

		private void OnControlClicked(EventProperties _eventProperties)
		{
			switch (_eventProperties.SourceName)
			{
				case "btnClose":
					m_bClosedByUser = true;
					Close();
					return;

				case "btnClear":
					// The redraw is forced so the emptied buffer shows even while paused.
					LogManager.Clear();
					UpdateLayout(true);
					return;

				case "btnCopy":
					ClipBoardVisible = true;
					return;

				case "btnCloseClipBoard":
					ClipBoardVisible = false;
					return;

				case "btnJira":
					FormatClipBoardForJira();
					return;

				case "btnPause":
					Paused = !Paused;
					return;

				case "btnInc":
					// Stepping past Maximized is ignored by the WindowSize setter. Stepping below
					// Minimized is clamped there and also resets the window to its bottom
					// position.
					WindowSize += 1;
					return;

				case "btnDec":
					WindowSize -= 1;
					return;

				case "btnEyedrop":
					Tool = (Tool == ETool.Eyedrop) ? ETool.None : ETool.Eyedrop;
					return;

				case "btnInput":
					OnClickBtnInput();
					return;
			}
		}

		private void OnBeginDrag(EventProperties _eventProperties)
		{
			// don't drag when maximized, and only when the header is pressed
			if (WindowSize == EWindowSize.Maximized || !EventTargetIsWindowHeader(_eventProperties)) { return; }

			IsMovingWindow = true;
			MouseEventData mouseEventData = (MouseEventData)_eventProperties.Data;
			m_PosStartMove = new Vector2(mouseEventData.X, mouseEventData.Y);
		}

		private void OnEndDrag(EventProperties _eventProperties)
		{
			IsMovingWindow = false;
		}

		/// <summary>
		/// Moves the window by the pointer delta since the previous event, then takes the current
		/// pointer as the new reference. For example, from (100,50) to (110,45) with the window at
		/// (0,0), it moves to (10,-5).
		/// </summary>
		private void OnDragged(EventProperties _eventProperties)
		{
			if (!IsMovingWindow) { return; }

			MouseEventData mouseEventData = (MouseEventData)_eventProperties.Data;
			float dragDeltaX = mouseEventData.X - m_PosStartMove.X;
			float dragDeltaY = mouseEventData.Y - m_PosStartMove.Y;
			SetPos(m_PosCurrent.X + dragDeltaX, m_PosCurrent.Y + dragDeltaY);

			m_PosStartMove.X = mouseEventData.X;
			m_PosStartMove.Y = mouseEventData.Y;
		}

		/// <summary>
		/// Subscribed to InputManager only while the eyedrop tool is on. It reacts to a single
		/// mouse click or a touch-down.
		/// </summary>
		private void OnInputManagerEvent(Event _e) // MagmaEngine.Input.EventHandler
		{
			bool bIsMouseSingleClick = (_e.Source == InputType.Mouse) && (_e.EventType == (int)SyraLin.Input.MouseEvent.Click);
			bool bIsTouchDown = (_e.Source == InputType.Touch) && (_e.EventType == (int)SyraLin.Input.TouchEvent.Down);
			if(bIsTouchDown || bIsMouseSingleClick)
			{
				NuiManager nm = NuiManager.Instance;
				Node node = nm.HitTest(new Vector2(_e.X,_e.Y), null);
				if (node != null)
				{
					string sNodePath = nm.GetNodePath(node);
					// Nodes inside this window are ignored, so clicking the log window's own
					// buttons does not log or highlight them.
					if (!sNodePath.StartsWith(Name))
					{
						string sNodeName = "";
						if (!string.IsNullOrEmpty(node.Name)) { sNodeName = string.Format(" Name: [c=CodeGreen]{0}[/c],", node.Name); }

						LogManager.LogFormat("[Eyedrop] Node Type: [c=LblSubHeaderSlab]{0}[/c],{1} Path: [c=PrgBarResource]{2}[/c]"
							, node.Type
							, sNodeName
							, sNodePath
						);

						// The node's current color name is passed along so it can be restored when
						// the highlight moves or is cleared.
						HighlightNode(sNodePath, node.Color.LookupName);
					}
				}
			}
		}

		/// <summary>
		/// Mirrors typed text into InputField, which also toggles the input button's visibility.
		/// </summary>
		private void OnTextChanged(EventProperties _eventProperties)
		{
			switch (_eventProperties.SourceName)
			{
				case "tbInput":
					TextEventData tbData = (TextEventData)_eventProperties.Data;
					InputField = tbData.Text;
					break;
			}
		}

		/// <summary>
		/// The field is cleared even when the command line is disabled or the command fails.
		/// </summary>
		private void OnClickBtnInput()
		{
			if (m_CommandLineInterface != null && m_bCommandLineEnabled)
			{
				m_CommandLineInterface.ProcessInput(m_sInputField);
			}
			InputField = "";
		}

		private bool EventTargetIsWindowHeader(EventProperties _eventProperties)
		{
			// for dragging
			return (_eventProperties.TargetName == "bmpBgrHeader");
		}

		/// <summary>
		/// _bStorePos false moves the window without touching m_PosCurrent; maximizing uses this so
		/// Normal can return to the earlier spot.
		/// </summary>
		private void SetPos(float _fX, float _fY, bool _bStorePos = true)
		{
			NuiManager.Instance.SendUpdate(
				factory =>
				{
					WindowProxy windowProxy = factory.Create<WindowProxy>(string.Format("{0}@", Name));
					windowProxy.TranslationX = new Measure { Count = _fX, Unit = Unit.Pixel };
					windowProxy.TranslationY = new Measure { Count = _fY, Unit = Unit.Pixel };
				}
			);

			if (_bStorePos)
			{
				m_PosCurrent.X = _fX;
				m_PosCurrent.Y = _fY;
			}
		}

		/// <summary>
		/// Height goes to the content group and width to the minimize switch, both in the given
		/// unit.
		/// </summary>
		private void SetContentSize(float _fWidth, float _fHeight, Unit _unit)
		{
			NuiManager.Instance.SendUpdate(
				factory =>
				{
					GroupProxy grpCtn = factory.Create<GroupProxy>(string.Format("{0}@grpContent", Name));
					grpCtn.DesiredHeight = new Measure{ Unit = _unit, Count = _fHeight };

					SwitchProxy swtMin = factory.Create<SwitchProxy>(string.Format("{0}@swtMinimized", Name));
					swtMin.DesiredWidth = new Measure{ Unit = _unit, Count = _fWidth };
				}
			);
		}

		/// <summary>
		/// Puts two backslash characters after every buffered line, so ["a","b"] becomes a\\b\\.
		/// The output goes into the clipboard text box, replacing the newline-joined text.
		/// </summary>
		private void FormatClipBoardForJira()
		{
			string sOut = "";
			foreach (string s in LogManager.Buffer)
			{
				sOut += string.Format("{0}\\\\", s);
			}

			NuiManager.Instance.SendUpdate(
				factory =>
				{
					var tbClipboard = factory.Create<TextBoxProxy>(string.Format("{0}@tbClipBoard", Name));
					tbClipboard.Text = sOut;
				}
			);
		}

		/// <summary>
		/// Restores the previous node's saved color, saves the new node's color, then tints the new
		/// node. A null path only restores. These fields are updated inside the update callback,
		/// and a path without '@' gets one appended before use.
		/// </summary>
		private void HighlightNode(string _sNodePath, string _sNodeOriginalColor = null)
		{
			if (m_sHighlightedNodePath == _sNodePath) { return; }

			NuiManager.Instance.SendUpdate(
				factory =>
				{
					if (m_sHighlightedNodePath != null)
					{
						var oldNode = factory.Create<GroupProxy>(m_sHighlightedNodePath);
						oldNode.Color = m_sHighlightedNodeOriginalColor;
					}
					m_sHighlightedNodeOriginalColor = _sNodeOriginalColor;

					m_sHighlightedNodePath = _sNodePath;
					if (m_sHighlightedNodePath != null)
					{
						if(m_sHighlightedNodePath.IndexOf('@') == -1) { m_sHighlightedNodePath += "@"; }
						var newNode = factory.Create<GroupProxy>(m_sHighlightedNodePath);
						newNode.Color = "ResDiamondsFront";
					}
				}
			);
		}

		public bool ClosedByUser { get { return m_bClosedByUser; } }
		public CommandLineInterface CLI { get { return m_CommandLineInterface; } }

		/// <summary>
		/// The setter acts only on a real change. While moving, it flips the drag-helper switch to
		/// index 1 and tints the header.
		/// </summary>
		private bool IsMovingWindow
		{
			get { return m_bIsMovingWindow; }
			set
			{
				if (m_bIsMovingWindow == value) { return; }
				m_bIsMovingWindow = value;
				NuiManager.Instance.SendUpdate(
					factory =>
					{
						SwitchProxy swtDragHelper = factory.Create<SwitchProxy>(string.Format("{0}@.swtDragHelper", Name));
						swtDragHelper.CurrentIndex = m_bIsMovingWindow ? 1 : 0;

						var bmpHeader = factory.Create<BitmapProxy>(string.Format("{0}@.bmpBgrHeader", Name));
						bmpHeader.Color = m_bIsMovingWindow ? "UnitButtonOpacity" : "ColTransparent";
					}
				);
			}
		}

		/// <summary>
		/// Showing copies the buffer into the text box (newline-joined) and into the title label
		/// ([br]-joined). Hiding only flips the switch back.
		/// </summary>
		private bool ClipBoardVisible
		{
			set
			{
				NuiManager.Instance.SendUpdate(
					factory =>
					{
						SwitchProxy swtClipBoardVisible = factory.Create<SwitchProxy>(string.Format("{0}@swtClipBoard", Name));
						swtClipBoardVisible.CurrentIndex = value ? 1 : 0;

						if (value)
						{
							string[] buffer = LogManager.Buffer.ToArray();

							var tbClipboard = factory.Create<TextBoxProxy>(string.Format("{0}@tbClipBoard", Name));
							tbClipboard.Text = string.Join(Environment.NewLine, buffer);
							tbClipboard.ActionButtonType = KeyboardActionButtonType.Send;
							tbClipboard.ActionButtonText = "Ok"; // used Ok to differentiate between the other Send action buttons (usability)
							tbClipboard.KeyboardType = KeyboardType.TextNoSugestion;

							var lblClipboardTitle = factory.Create<LabelProxy>(string.Format("{0}@tbClipBoard.lbl", Name));
							lblClipboardTitle.Text = string.Join("[br]", buffer);

							var lblBtnJira = factory.Create<LabelProxy>(string.Format("{0}@btnJira.lblText", Name));
							lblBtnJira.Text = "Format for Jira";
						}
					}
				);
			}
		}

		private bool InputFieldVisible
		{
			set
			{
				NuiManager.Instance.SendUpdate(
					factory =>
					{
						SwitchProxy swtInputFieldVisible = factory.Create<SwitchProxy>(string.Format("{0}@swtInputFieldVisible", Name));
						swtInputFieldVisible.CurrentIndex = value ? 1 : 0;
					}
				);
			}
		}

		private bool InputButtonVisible
		{
			set
			{
				NuiManager.Instance.SendUpdate(
					factory =>
					{
						SwitchProxy swtInputButtonVisible = factory.Create<SwitchProxy>(string.Format("{0}@swtInputButtonVisible", Name));
						swtInputButtonVisible.CurrentIndex = value ? 1 : 0;
					}
				);
			}
		}

		/// <summary>
		/// Unpausing calls UpdateLayout, which brings the output back up to date with the buffer.
		/// </summary>
		private bool Paused
		{
			get { return m_bPaused; }
			set
			{
				if (m_bPaused == value) { return; }
				m_bPaused = value;
				UpdateLayout();
			}
		}

		private EWindowSize WindowSize
		{
			get { return m_eWindowSize; }
			set
			{
				// Values above Maximized are ignored. Values below Minimized, reached by pressing
				// "-" while minimized, become Minimized and clear the drag marker, so the window
				// re-anchors near the bottom.
				if (m_eWindowSize == value || value > EWindowSize.Maximized) { return; }
				if (value < EWindowSize.Minimized)
				{
					value = EWindowSize.Minimized;
					// reset bottom alignment
					m_PosStartMove = Vector2.Zero;
				}
				m_eWindowSize = value;

				switch (m_eWindowSize)
				{
					case EWindowSize.Minimized:
						Minimized = true;
						if (m_PosStartMove == Vector2.Zero)
						{
							// x is 0 and y is half the viewport height plus 38 pixels.
							SetPos(0f, (Application.Instance.ViewportHeight / 2f) + 38f);
						}
						break;

					case EWindowSize.Normal:
						Minimized = false;
						SetContentSize(300f, 76f, Unit.ScaledPoint);
						// If the window was never dragged, or was re-anchored, Normal opens at
						// 0,0; otherwise it returns to the last stored position.
						if (m_PosStartMove == Vector2.Zero)
						{
							SetPos(0f, 0f);
						}
						else
						{
							SetPos(m_PosCurrent.X, m_PosCurrent.Y);
						}
						break;

					case EWindowSize.Maximized:
						Minimized = false;
						SetContentSize(Application.Instance.ViewportWidth, Application.Instance.ViewportHeight, Unit.Pixel);
						SetPos(0f, 0f, false);
						break;
				}
			}
		}

		/// <summary>
		/// Sets or clears all five UI event handlers together; Open and Close toggle them.
		/// </summary>
		private bool ListenForEvents
		{
			set
			{
				if(value)
				{
					EventHandlers[EventType.ControlClicked] = OnControlClicked;
					EventHandlers[EventType.BeginDrag] = OnBeginDrag;
					EventHandlers[EventType.Dragged] = OnDragged;
					EventHandlers[EventType.EndDrag] = OnEndDrag;
					EventHandlers[EventType.TextChanged] = OnTextChanged;
				}
				else
				{
					EventHandlers[EventType.ControlClicked] = null;
					EventHandlers[EventType.BeginDrag] = null;
					EventHandlers[EventType.Dragged] = null;
					EventHandlers[EventType.EndDrag] = null;
					EventHandlers[EventType.TextChanged] = null;
				}
			}
		}

		private bool Minimized
		{
			set
			{
				NuiManager.Instance.SendUpdate(
					factory =>
					{
						SwitchProxy switchProxy = factory.Create<SwitchProxy>(string.Format("{0}@swtMinimized", Name));
						switchProxy.CurrentIndex = value ? 1 : 0;
					}
				);
			}
		}

		/// <summary>
		/// The change check keeps the input listener from being added twice. Leaving Eyedrop
		/// detaches it and clears the highlight, and the title is then refreshed to show the tool
		/// name.
		/// </summary>
		private ETool Tool
		{
			get { return m_eTool; }
			set
			{
				if (m_eTool == value) { return; }
				m_eTool = value;
				if (m_eTool == ETool.Eyedrop)
				{
					InputManager.OnEvent += OnInputManagerEvent;
				}
				else
				{
					InputManager.OnEvent -= OnInputManagerEvent;
					HighlightNode(null);
				}
				UpdateLayout();
			}
		}

		/// <summary>
		/// The text box and its label are updated together only on change. The "ok" button is shown
		/// only while the text is non-empty.
		/// </summary>
		private string InputField
		{
			set
			{
				if(m_sInputField == value) { return; }
				m_sInputField = value;

				NuiManager.Instance.SendUpdate(
					factory =>
					{
						var tbInput = factory.Create<TextBoxProxy>(string.Format("{0}@tbInput", Name));
						tbInput.Text = m_sInputField;

						var lblInput = factory.Create<LabelProxy>(string.Format("{0}@lblInput", Name));
						lblInput.Text = m_sInputField;
					}
				);
				InputButtonVisible = !string.IsNullOrEmpty(m_sInputField);
			}
		}

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
