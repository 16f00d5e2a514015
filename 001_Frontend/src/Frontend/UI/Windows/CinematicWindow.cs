/*
 * Runs a cinematic overlay that is hidden behind a transition window on both entry and exit. Open
 * and Close each open CinematicTransitionWindow. The shared state-change handler then swaps the UI
 * underneath once the transition has covered the screen. On entry, every other layer is faded to
 * transparent, the cinematic window opens and the transition closes. On exit, the layers are
 * restored and the cinematic window closes instead. m_bIsOpening, set by Open or Close, decides
 * which branch the handler takes. Input stays disabled from Open until the exit transition has
 * fully closed.
 */
using System;
using Frontend.Achievements;
using Frontend.Data;
using SyraLin.Util;

using Magma.NUI;
using Magma.NUI.Proxy;

namespace Frontend.UI.Windows
{
	public class CinematicTransitionWindow : Window<MainUI>
	{
		public CinematicTransitionWindow(MainUI _UI) : base(_UI, "GUI/CinematicTransitionWindow.raw.nui", EWindowLayer.CinematicTransition, "", true) {}

		public static new void PreloadElements(PreloadTracker _tracker)
		{
			Window<MainUI>.AddTemplate(_tracker, "GUI/CinematicTransitionWindow.raw.nui", false);
		}

		public void Open()
		{
			Open(false);
		}

        public void Close(bool _deferred = false)
		{
			base.Close(_deferred);
		}
	}

	public class CinematicWindow : Window<MainUI>
	{
		private bool m_bIsActive;
    	public bool IsActive
    	{
			get
			{
				return m_bIsActive;
			}

    		private set
    		{
    			// The guard means the energy-save check runs only when the flag actually flips,
    			// not on every repeated assignment.
    			if (m_bIsActive == value)
    				return;
    			m_bIsActive = value;

				Application.Instance.UpdateCanEnterEnergySaveMode();
    		}
    	}

		public event Changed<bool> TransitionOpened;
		public event Changed<bool> TransitionClosed;

		private CinematicTransitionWindow m_TransitionWindow;
		private bool m_bIsOpening;
		
		public CinematicWindow(MainUI _UI) : base(_UI, "GUI/CinematicWindow.raw.nui", EWindowLayer.Cinematic, "", true)
		{
			m_TransitionWindow = new CinematicTransitionWindow(_UI);
			// This subscription is what advances the cinematic, so each step after Open or Close
			// happens only when the transition window reports its next state.
			m_TransitionWindow.WindowStateChanged += OnTransitionWindowWindowStateChanged;
		}

		public static new void PreloadElements(PreloadTracker _tracker)
		{
			Window<MainUI>.AddTemplate(_tracker, "GUI/CinematicWindow.raw.nui", false);
			CinematicTransitionWindow.PreloadElements(_tracker);
		}

		public void Open(string _message = "", string _icon = "")
		{
			IsActive = true;
			
			m_bIsOpening = true;

			// Input stays off until the exit branch of the handler re-enables it, after the
			// closing transition has finished.
			Application.Instance.InputEventsEnabled = false;
			m_TransitionWindow.Open();

			NuiManager.Instance.SendUpdate(
				_factory =>
				{
					_factory.Create<LabelProxy>(Name + ".lblMessage@").Text = _message;
					// Index 1 is chosen for a missing icon and 0 otherwise, so an empty _icon
					// selects index 1.
					_factory.Create<SwitchProxy>(Name + ".swtIcon@").CurrentIndex = string.IsNullOrEmpty(_icon) ? 1 : 0;
					_factory.Create<BitmapProxy>(Name + ".imgIcon@").Texture = _icon;
					_factory.Create<AnimationProxy>(Name + ".aniMessage@").CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom0Begin };
				}
			);
		}

		public void Close(bool _fadeInUi = false)
		{
			// Clearing the flag before reopening the transition makes the handler take the exit
			// branch when that transition finishes opening.
			m_bIsOpening = false;

			m_TransitionWindow.Open();
		}

		private void OnTransitionWindowWindowStateChanged(EWindowState _old, EWindowState _new)
		{
			if (m_bIsOpening)
			{
				if (_old == EWindowState.Opening && _new == EWindowState.Opened)
				{
					foreach (EWindowLayer eLayer in Enum.GetValues(typeof(EWindowLayer)))
					{
						if (eLayer != EWindowLayer.Cinematic && eLayer != EWindowLayer.CinematicTransition)
						{
							// Alpha 0 hides every layer except the two cinematic ones while the
							// transition covers the screen.
							NuiManager.Instance.SetLayerColor((int)eLayer, new SyraLin.Math.Vector4(1f, 1f, 1f, 0f), SyraLin.Math.Vector4.Zero);
						}
					}

					if (TransitionOpened != null)
						TransitionOpened(m_bIsOpening);

					Open(false);
					m_TransitionWindow.Close(true);
				}
				else if (_old == EWindowState.Closing && _new == EWindowState.Closed)
				{
					// The message animation moves from Custom0Begin to Custom0End only after the
					// transition is gone and the cinematic is visible.
					NuiManager.Instance.SendUpdate(_factory => _factory.Create<AnimationProxy>(Name + ".aniMessage@").CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.Custom0Begin, NextTrack = EAnimationTrack.Custom0End });

					if (TransitionClosed != null)
						TransitionClosed(m_bIsOpening);
				}
			}
			else
			{
				if (_old == EWindowState.Opening && _new == EWindowState.Opened)
				{
					foreach (EWindowLayer eLayer in Enum.GetValues(typeof(EWindowLayer)))
					{
						if (eLayer != EWindowLayer.Cinematic && eLayer != EWindowLayer.CinematicTransition)
						{
							NuiManager.Instance.SetLayerColor((int)eLayer, new SyraLin.Math.Vector4(1f, 1f, 1f, 1f), SyraLin.Math.Vector4.Zero);
						}
					}

					if (TransitionOpened != null)
						TransitionOpened(m_bIsOpening);

					// base.Close is required because this class's own Close would reopen the
					// transition and start the exit again.
					base.Close(false);
					m_TransitionWindow.Close(true);
				}
				else if (_old == EWindowState.Closing && _new == EWindowState.Closed)
				{
					if (TransitionClosed != null)
						TransitionClosed(m_bIsOpening);
					
					IsActive = false;
					// Input comes back only here, once the exit transition has closed fully.
					Application.Instance.InputEventsEnabled = true;
				}
			}
		}
	}
}
