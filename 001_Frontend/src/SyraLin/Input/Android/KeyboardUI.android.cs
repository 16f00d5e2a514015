/*
 * Shows a native Android text field over the app's view so the user can type, and reports each
 * result back on the app thread. Init must run first: it stores the container, context and scales,
 * makes a main-looper Handler and subscribes to container layout changes. Show, Cancel and
 * MoveInputDialog post their view work to that Handler. Show builds an input strip (field,
 * optional done button and length counter) above the container's top edge. Container_LayoutChange
 * records the visible area, and CheckResizeChange waits until the size has been stable for more
 * than 200 ms. It then either closes the editor or moves the strip to the bottom, and reports the
 * visible area. Each path that calls OnInput first takes and clears s_LastEditResultCallback, so a
 * request gets at most one OnInput.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using SyraLin.Application;
using SyraLin.Math;
using OpenTK.Graphics.ES20;
using System;
using Magma.NUI;
using SyraLin.Storage;

namespace SyraLin.Input.Android
{
	static class KeyboardUI
	{
		/// <summary>
		/// Multipliers from container pixels to the units of s_VisRect, which is passed to
		/// OnVisibleAreaChanged.
		/// </summary>
		static float m_ScaleX;
		static float m_ScaleY;
		/// <summary>
		/// Visible area with its bottom raised by s_InputLineheight, so the input strip is not
		/// counted.
		/// </summary>
		static BoundingRect s_VisRect;

		/// <summary>
		/// Limit exactly as given to Show, where zero or less means no limit; EditAfterTextChanged
		/// uses it for the counter text.
		/// </summary>
		static int s_MaxTextLength;
		static ViewGroup s_Container;
		static Context s_Context;
		static Handler s_MainUIHandler;
		/// <summary>
		/// Last container size and the TickCount of its last change, used to debounce resizes in
		/// CheckResizeChange.
		/// </summary>
		static int s_LastWidth = 0;
		static int s_LastHeight = 0;
		static int s_LastSizeChange = 0;
		static EditText s_EditView = null;
		static global::Android.Widget.Button s_EditDoneButton = null;
		static TextView s_EditTextLength = null;
		/// <summary>
		/// True while s_EditView is in the container; Show uses it to choose UpdateViewLayout over
		/// AddView.
		/// </summary>
		static bool s_EditModeActive = false;
		/// <summary>
		/// Callback of the pending request; cleared before each OnInput so a request ends only
		/// once.
		/// </summary>
		static IInputResult s_LastEditResultCallback = null;
		/// <summary>
		/// When true, the field is placed at the UiLocationHint instead of in the strip.
		/// </summary>
		static bool s_InplaceKeyboard = false;
		/// <summary>
		/// Height of the strip in pixels; nonzero means IsOpen.
		/// </summary>
		static int s_InputLineheight = 0;

		/// <summary>
		/// Values of the dialog, put back to their initial state on a version change.
		/// </summary>
		internal static class StaticState
		{
			/// <summary>
			/// Only the value fields are reset here; the views and callback are dropped by the
			/// outer VersionChangeReset.
			/// </summary>
			[SyraLin.Base.MergerCustomReset]
			internal static void VersionChangeReset()
			{
				m_ScaleX = 0;
				m_ScaleY = 0;
				s_VisRect = default(BoundingRect);
				s_MaxTextLength = 0;
				s_LastWidth = 0;
				s_LastHeight = 0;
				s_LastSizeChange = 0;
				s_EditModeActive = false;
				s_InplaceKeyboard = false;
				s_InputLineheight = 0;
			}
		}

		/// <summary>
		/// Drops the views and the container; the next Keyboard runs Init again.
		/// </summary>
		[SyraLin.Base.MergerCustomReset]
		internal static void VersionChangeReset()
		{
			// Unsubscribing keeps a later Init from adding a second handler to the same container.
			if (s_Container != null)
				s_Container.LayoutChange -= Container_LayoutChange;
			s_Container = null;
			s_Context = null;
			s_MainUIHandler = null;
			s_EditView = null;
			s_EditDoneButton = null;
			s_EditTextLength = null;
			s_LastEditResultCallback = null;
		}

		internal static void VersionChangeRestart()
		{
			// No static constructor: Init sets the state up when the next Keyboard is made.
		}

		internal static void VersionChangeInit()
		{
			// No static constructor: Init sets the state up when the next Keyboard is made.
		}

		/// <summary>
		/// Must run before Show, Cancel or MoveInputDialog, because they post to s_MainUIHandler.
		/// </summary>
		public static void Init(ViewGroup container, Context context, float scaleX, float scaleY)
		{
			s_Container = container;
			s_Context = context;
			m_ScaleX = scaleX;
			m_ScaleY = scaleY;

			// Posting to the main looper puts all view work on the UI thread, whatever thread
			// calls in.
			s_MainUIHandler = new Handler(Looper.MainLooper);
			s_Container.LayoutChange += Container_LayoutChange;
		}

		public static void SetScale(float scaleX, float scaleY)
		{
			m_ScaleX = scaleX;
			m_ScaleY = scaleY;
		}

		public static void Show(string title, string message, string defaultValue,
			bool singleLine, int maxTextLength, KeyboardType keyboardType,
			KeyboardActionButtonType buttonType, string buttonText, UiLocationHint uiLocationHint, 
			IInputResult result)
		{
			// The default is cut before posting, e.g. limit 5 and "abcdefg" gives "abcde".
			if (maxTextLength > 0 && defaultValue.Length > maxTextLength)
			{
				defaultValue = defaultValue.Substring(0, maxTextLength);
			}
			s_MainUIHandler.Post(delegate
			{
				// The first Show creates and wires the field once; later calls reuse it.
				if (s_EditView == null)
				{
					s_EditView = new EditText(s_Context);
					s_EditView.FocusChange += edit_FocusChange;
					s_EditView.EditorAction += edit_EditorAction;
					s_EditView.AfterTextChanged += EditAfterTextChanged;
					s_EditView.SetPadding(0, 0, 0, 0);
					s_EditView.SetIncludeFontPadding(false);
					s_EditView.LongClickable = false;
				}
				else
				{
					// A new Show over an open one ends the old request with UserCancel and its
					// text. It removes the old button and counter, which are rebuilt below.
					RemoveEditButtonAndCounter();
					var text = s_EditView.Text;
					var callback = s_LastEditResultCallback;
					s_LastEditResultCallback = null;
					if (callback != null)
					{
						Application.Application.Current.ExecuteOnAppThread(delegate
						{
							callback.OnInput(text, InputUpdateReason.UserCancel);
						}, false);
					}
				}
				s_LastEditResultCallback = result;

				// The raw limit is kept for the counter; int.MaxValue makes the length filter no
				// real limit.
				s_MaxTextLength = maxTextLength;
				if (maxTextLength <= 0)
				{
					maxTextLength = int.MaxValue;
				}
				s_EditView.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(maxTextLength) });

				if (buttonText != null)
				{
					s_EditView.SetImeActionLabel(buttonText, ImeAction.Done);
				}
				else
				{
					s_EditView.ImeOptions = ImeAction.Done;
				}
				switch (keyboardType)
				{
					case KeyboardType.Email: s_EditView.InputType = InputTypes.TextVariationWebEmailAddress | InputTypes.ClassText; break;
					case KeyboardType.Number: s_EditView.InputType = InputTypes.ClassNumber; break;
					case KeyboardType.TextNoSugestion: s_EditView.InputType = InputTypes.TextFlagNoSuggestions | InputTypes.ClassText; break;
					default: s_EditView.InputType = InputTypes.ClassText; break;
				}
				s_EditView.Gravity = GravityFlags.Left | GravityFlags.CenterVertical;
				
				FrameLayout.LayoutParams layoutParams;
				if (s_InplaceKeyboard)
				{
					// The hint's Location matrix maps its local X,Y into container coordinates for
					// the margins.
					var pt = Matrix3x2.TransformPoint(uiLocationHint.Location, new Vector2(uiLocationHint.X, uiLocationHint.Y));
					layoutParams = new FrameLayout.LayoutParams((int)uiLocationHint.Width, (int)uiLocationHint.Height)
					{
						Gravity = GravityFlags.Left | GravityFlags.Top,
						LeftMargin = (int)pt.X,
						TopMargin = (int)pt.Y,
					};
					s_EditView.SetTextColor(new global::Android.Graphics.Color((int)global::Android.Graphics.Color.Black));
					s_EditView.SetBackgroundDrawable(null);
				}
				else
				{
					// Strip height starts at 40 px and grows to the tallest of button and counter.
					// Its width is the container width minus their widths.
					var textSz = 40;
					var textWidth = s_Container.Width;
					float textsize = 0;
					var butWidth = 0;

					if (buttonText != null)
					{
						s_EditDoneButton = new global::Android.Widget.Button(s_Context);
						s_EditDoneButton.SetText(buttonText, TextView.BufferType.Normal);
						// Measure(0, 0) uses unspecified specs, so the button reports its natural
						// size.
						s_EditDoneButton.Measure(0, 0);
						s_EditDoneButton.Click += delegate
						{
							EditDone();
						};
						
						int butHeight = s_EditDoneButton.MeasuredHeight;
						butWidth = s_EditDoneButton.MeasuredWidth;
						// A top margin of minus its height parks the button just above the
						// container's top edge until CheckResizeChange moves it to bottom gravity.
						FrameLayout.LayoutParams layoutParamsBut = new FrameLayout.LayoutParams(butWidth, butHeight)
						{
							Gravity = GravityFlags.Right | GravityFlags.Top,
							LeftMargin = 0,
							TopMargin = -butHeight,
						};
						s_Container.AddView(s_EditDoneButton, layoutParamsBut);
						textWidth -= butWidth;

						// The button's text size is reused for the counter and the field so their
						// fonts match.
						textSz = System.Math.Max(textSz, butHeight);
						textsize = s_EditDoneButton.TextSize;
					}
					// maxTextLength is int.MaxValue here when there is no limit, so the counter
					// exists only for a positive limit.
					if (maxTextLength < int.MaxValue)
					{
						s_EditTextLength = new TextView(s_Context);
						s_EditTextLength.SetBackgroundColor(global::Android.Graphics.Color.White);
						s_EditTextLength.SetTextColor(global::Android.Graphics.Color.Black);
						s_EditTextLength.Gravity = GravityFlags.Right | GravityFlags.CenterVertical;
						if (textsize > 0)
						{
							s_EditTextLength.SetTextSize(global::Android.Util.ComplexUnitType.Px, textsize);
						}
						// Measured as "max/max" so the width fits the widest count, e.g. limit 20
						// measures "20/20".
						s_EditTextLength.SetText(string.Format("{0}/{0}", maxTextLength), TextView.BufferType.Normal);

						s_EditTextLength.Measure(0, 0);
						int textLHeight = s_EditTextLength.MeasuredHeight;
						int textLWidth = s_EditTextLength.MeasuredWidth;
						textSz = System.Math.Max(textSz, textLHeight);
						textWidth -= textLWidth;
						// RightMargin of butWidth puts the counter just left of the button.
						FrameLayout.LayoutParams layoutParamsTextL = new FrameLayout.LayoutParams(textLWidth, textSz)
						{
							Gravity = GravityFlags.Right | GravityFlags.Top,
							RightMargin = butWidth,
							TopMargin = -textSz,
						};
						s_Container.AddView(s_EditTextLength, layoutParamsTextL);
					}
					// Setting this makes IsOpen true and lowers the visible area's bottom by the
					// strip.
					s_InputLineheight = textSz;
					layoutParams = new FrameLayout.LayoutParams(textWidth, textSz)
					{
						Gravity = GravityFlags.Left | GravityFlags.Top,
						LeftMargin = 0,
						TopMargin = -textSz,
					};
					s_EditView.SetBackgroundColor(global::Android.Graphics.Color.White);
					s_EditView.SetTextColor(global::Android.Graphics.Color.Black);
					if (textsize > 0)
					{
						s_EditView.SetTextSize(global::Android.Util.ComplexUnitType.Px, textsize);
					}
				}
				s_EditView.SetSingleLine(singleLine);
				s_EditView.SetText(defaultValue, TextView.BufferType.Normal);
				var len = s_EditView.Length();
				// Puts the cursor after the default text.
				s_EditView.SetSelection(len);

				if (s_EditModeActive)
				{
					s_Container.UpdateViewLayout(s_EditView, layoutParams);
				}
				else
				{
					s_Container.AddView(s_EditView, layoutParams);
					s_EditModeActive = true;
				}
				// These flags keep the IME from switching to its own fullscreen edit UI.
				s_EditView.ImeOptions |= ImeAction.ImeFlagNoExtractUi | ImeAction.ImeFlagNoFullscreen;
				s_EditView.RequestFocus();
				// The handler is called directly to show the soft keyboard, since FocusChange is
				// not raised if the view already had focus.
				edit_FocusChange(s_EditView, new View.FocusChangeEventArgs(true));
			});
		}

		/// <summary>
		/// Ends the request with RequestCancel. Unlike EditDone, it clears s_EditModeActive even
		/// when no field exists.
		/// </summary>
		public static void Cancel()
		{
			s_MainUIHandler.Post(
				delegate
				{
					var callback = s_LastEditResultCallback;
					s_LastEditResultCallback = null;
					if (s_EditView != null)
					{
						var text = s_EditView.Text;
						if (callback != null)
						{
							Application.Application.Current.ExecuteOnAppThread(delegate
							{
								callback.OnInput(text, InputUpdateReason.RequestCancel);
							}, false);
						}
						RemoveTextEditControls();
					}
					s_EditModeActive = false;
				});
		}

		static void RemoveTextEditControls()
		{
			// Zeroing this makes IsOpen false and stops excluding the strip from s_VisRect.
			s_InputLineheight = 0;
			s_Container.RemoveView(s_EditView);
			RemoveEditButtonAndCounter();
		}

		/// <summary>
		/// Nulling the fields stops Show and CheckResizeChange from using views that were removed.
		/// </summary>
		static void RemoveEditButtonAndCounter()
		{
			if (s_EditDoneButton != null)
			{
				s_Container.RemoveView(s_EditDoneButton);
				s_EditDoneButton = null;
			}
			if (s_EditTextLength != null)
			{
				s_Container.RemoveView(s_EditTextLength);
				s_EditTextLength = null;
			}
		}

		/// <summary>
		/// Gaining focus shows the soft keyboard; losing it hides the keyboard through the
		/// container's window token.
		/// </summary>
		static void edit_FocusChange(object sender, View.FocusChangeEventArgs e)
		{
			if (e.HasFocus == true)
			{
				var im = (global::Android.Views.InputMethods.InputMethodManager)s_Context.GetSystemService(global::Android.Content.Context.InputMethodService);
				im.ShowSoftInput(s_EditView, global::Android.Views.InputMethods.ShowFlags.Implicit);
			}
			else
			{
				var im = (global::Android.Views.InputMethods.InputMethodManager)s_Context.GetSystemService(global::Android.Content.Context.InputMethodService);
				im.HideSoftInputFromWindow(s_Container.WindowToken, global::Android.Views.InputMethods.HideSoftInputFlags.None);
			}
		}

		/// <summary>
		/// The keyboard's action key counts as user activity and then finishes like the done
		/// button.
		/// </summary>
		static void edit_EditorAction(object sender, TextView.EditorActionEventArgs e)
		{
			InputManager.RegisterUserAction();
			EditDone();
		}
		/// <summary>
		/// Shared by the action key and the done button; reports the current text with UserAction
		/// and closes the editor.
		/// </summary>
		static void EditDone()
		{
			if (s_EditView != null)
			{
				var text = s_EditView.Text;
				var callback = s_LastEditResultCallback;
				s_LastEditResultCallback = null;
				if (callback != null)
				{
					Application.Application.Current.ExecuteOnAppThread(delegate
					{
						callback.OnInput(text, InputUpdateReason.UserAction);
					}, false);
				}
				RemoveTextEditControls();
				s_EditModeActive = false;
			}
		}

		/// <summary>
		/// The callback is not cleared here, so every text change sends OnTextContent. The text is
		/// read when the app thread runs the delegate, not at the change.
		/// </summary>
		static void EditAfterTextChanged(object sender, AfterTextChangedEventArgs e)
		{
			var callback = s_LastEditResultCallback;
			if (s_EditView == null)
			{
				return;
			}
			var len = s_EditView.Length();
			if (s_EditTextLength != null)
			{
				s_EditTextLength.SetText(string.Format("{0}/{1}", len, s_MaxTextLength), TextView.BufferType.Normal);
			}

			var appObject = Application.Application.Current;
			if (callback != null && appObject != null)
			{
				appObject.ExecuteOnAppThread(delegate
				{
					callback.OnTextContent(s_EditView.Text);
				}, false);
			}
			InputManager.RegisterUserAction();
		}


		static void Container_LayoutChange(object sender, View.LayoutChangeEventArgs e)
		{
			if (s_Container == null)
			{
				return;
			}
			var w = e.Right - e.Left;
			var h = e.Bottom - e.Top;
			// Ignores layout passes of one pixel or less in width or height.
			if (w <= 1 || h <= 1)
			{
				return;
			}

			// E.g. scale 0.5, container 0,0 to 1080,1200 and strip 60 give (0,0) to (540,570).
			s_VisRect = new BoundingRect(new Vector2(m_ScaleX * e.Left, m_ScaleY * e.Top), new Vector2(m_ScaleX * e.Right, m_ScaleY * (e.Bottom - s_InputLineheight)));
			
			// Only a size change restarts the debounce; CheckResizeChange looks again after 200
			// ms.
			if (s_LastWidth != w || s_LastHeight != h)
			{
				s_LastSizeChange = System.Environment.TickCount;
				s_LastWidth = w;
				s_LastHeight = h;
				s_Container.Handler.PostDelayed(delegate
				{
					CheckResizeChange();
				}, 200);
			}
		}

		/// <summary>
		/// Reschedules itself every 200 ms until no size change came within the last 200 ms, then
		/// acts once.
		/// </summary>
		static void CheckResizeChange()
		{
			if (s_Container == null)
			{
				return;
			}
			// TickCount is in milliseconds; the subtraction stays right across its wraparound.
			int diff = System.Environment.TickCount - s_LastSizeChange;
			var callback = s_LastEditResultCallback;
			if (diff > 200)
			{
				var p = (View)s_Container.Parent;
				// If the parent is as large as the container's last size, the edit ends with
				// UserCancel and the controls are removed.
				if (p.Width == s_LastWidth && p.Height == s_LastHeight)
				{
					if (s_EditModeActive)
					{
						s_LastEditResultCallback = null;
						if (s_EditView != null)
						{
							var text = s_EditView.Text;
							if (callback != null)
							{
								Application.Application.Current.ExecuteOnAppThread(delegate
								{
									callback.OnInput(text, InputUpdateReason.UserCancel);
								}, false);
							}
							RemoveTextEditControls();
						}
						s_EditModeActive = false;
					}
					// Removal also runs when no edit was active, so no strip is left behind.
					RemoveTextEditControls();
				}
				else
				{
					// Button plus counter width; the field gets the rest, e.g. 1080 - 200 - 120 =
					// 760.
					var textSz = 0;
					if (s_EditDoneButton != null)
					{
						var layoutParams = (FrameLayout.LayoutParams)s_EditDoneButton.LayoutParameters;
						textSz += layoutParams.Width;
						// A nonzero top margin means the view is still parked above the top, so it
						// moves to the bottom.
						if (layoutParams.TopMargin != 0)
						{
							layoutParams.Gravity = GravityFlags.Right | GravityFlags.Bottom;
							layoutParams.TopMargin = 0;
							s_Container.UpdateViewLayout(s_EditDoneButton, layoutParams);
						}

					}
					if (s_EditTextLength != null)
					{
						var layoutParams = (FrameLayout.LayoutParams)s_EditTextLength.LayoutParameters;
						textSz += layoutParams.Width;
						if (layoutParams.TopMargin != 0)
						{
							layoutParams.Gravity = GravityFlags.Right | GravityFlags.Bottom;
							layoutParams.TopMargin = 0;
							s_Container.UpdateViewLayout(s_EditTextLength, layoutParams);
						}
					}
					// Only a field still attached to a parent is re-laid.
					if (s_EditView != null && s_EditView.Parent != null)
					{
						var layoutParams = (FrameLayout.LayoutParams)s_EditView.LayoutParameters;
						var textWidth = s_LastWidth - textSz;
						if (layoutParams.TopMargin != 0 || layoutParams.Width != textWidth)
						{
							layoutParams.Width = textWidth;

							layoutParams.Gravity = GravityFlags.Left | GravityFlags.Bottom;
							layoutParams.TopMargin = 0;
							s_Container.UpdateViewLayout(s_EditView, layoutParams);
						}
					}
				}
				// The visible area is reported after either branch, using the callback read before
				// any clearing.
				if (callback != null)
				{
					Application.Application.Current.ExecuteOnAppThread(delegate
					{
						callback.OnVisibleAreaChanged(s_VisRect);
					}, false);
				}
			}
			else
			{
				s_Container.Handler.PostDelayed(delegate
				{
					CheckResizeChange();
				}, 200);
			}
		}

		/// <summary>
		/// Only the strip layout sets s_InputLineheight, so an in-place field does not make IsOpen
		/// true.
		/// </summary>
		public static bool IsOpen
		{
			get { return s_InputLineheight != 0; }
		}

		/// <summary>
		/// Only in in-place mode, and only while editing, the field is moved to the new hint.
		/// </summary>
		public static void MoveInputDialog(UiLocationHint uiLocationHint)
		{
			if (s_InplaceKeyboard)
			{
				s_MainUIHandler.Post(() =>
				{
					if (s_EditView != null && s_EditModeActive)
					{
						var pt = Matrix3x2.TransformPoint(uiLocationHint.Location, new Vector2(uiLocationHint.X, uiLocationHint.Y));
						FrameLayout.LayoutParams layoutParams;
						layoutParams = new FrameLayout.LayoutParams((int)uiLocationHint.Width, (int)uiLocationHint.Height)
						{
							Gravity = GravityFlags.Left | GravityFlags.Top,
							LeftMargin = (int)pt.X,
							TopMargin = (int)pt.Y,
						};
						s_Container.UpdateViewLayout(s_EditView, layoutParams);
					}
				});
			}
		}
	}
}
