/*
 * Collects events from registered sources into one queue and hands them to subscribers on demand.
 * Sources push with AddEvent, which can run on other threads and also records the latest user
 * action. DispatchAll drains the queue and raises OnEvent for each event. AddSource remembers the
 * newest soft keyboard and input dialog source, and the dialog methods forward to it when one
 * exists. ResetStatics nulls all state, so InitStatics must run before sources or events are added
 * again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Magma.NUI;
using System.Runtime.CompilerServices;
using Frontend;

namespace SyraLin.Input
{
 	public static class InputManager
    {
 		/// <summary>
 		/// After ResetStatics the queue and source list stay null until VersionChangeRestart or
 		/// VersionChangeInit recreates them.
 		/// </summary>
 		[SyraLin.Base.MergerCustomReset]
 		internal static void VersionChangeReset()
 		{
 			ResetStatics();
 		}

 		internal static void VersionChangeRestart()
 		{
 			InitStatics();
 		}

 		internal static void VersionChangeInit()
 		{
 			IncrementResetCounter();
 			InitStatics();
 		}

        /// <summary>
        /// Backing delegate for OnEvent, replaced without locks in its accessors.
        /// </summary>
        private static EventHandler OnNUEvent;
        private static Queue<Event> m_Events = new Queue<Event>();
        private static List<ISource> m_Sources = new List<ISource>();
		/// <summary>
		/// Environment.TickCount at the last queued event or RegisterUserAction call.
		/// </summary>
		private static int m_LastUserActionTick = Environment.TickCount;
 
        public static void AddSource(ISource source)
        {
            m_Sources.Add(source);
            // The source is attached as soon as it is added. A later source of the same kind
            // replaces the stored keyboard or dialog.
            source.Attach();

			if ( source is ISoftKeyboard )
			{
				m_SoftKeyboard = (ISoftKeyboard)source;
			}
			if ( source is IInputDialog )
			{
				m_InputDialog = (IInputDialog)source;
			}
        }

        public static void RemoveAllSources()
        {
            foreach ( ISource source in m_Sources )
            {
                source.Detach();                      
            }
            m_Sources.Clear();
			m_SoftKeyboard = null;
			m_InputDialog = null;
        }
		
		/// <summary>
		/// Milliseconds since the last user action; a stored tick of 2000 and a current tick of
		/// 5000 give 3000. After ResetStatics the stored tick is 0, so the result is the whole
		/// TickCount.
		/// </summary>
		public static int LastUserActionTime
		{
			get
			{
				int lastUserActionTick = m_LastUserActionTick;
				int currentTick = Environment.TickCount;
				if (lastUserActionTick <= currentTick)
				{
					return currentTick - lastUserActionTick;
				}
				else
				{
					return Int32.MaxValue - lastUserActionTick + currentTick;
				}
			}
		}	

		public static void RegisterUserAction()
		{
			m_LastUserActionTick = Environment.TickCount;
            if ( OnUserInteraction != null )
            {
                OnUserInteraction();
            }            
		}

		public static void Update()
        {
            foreach ( ISource source in m_Sources )
            {
                source.Update();
            }
        }

        public static void DispatchAll()
        {
            while ( true )
            { 
                Event dispatchEvent = null;
                // Only one dequeue happens under the lock, so handlers run outside it. Events that
                // handlers queue are dispatched by this same loop before it returns.
                lock(m_Events)
                {
                    if (m_Events.Count > 0)
                    {
                        dispatchEvent = m_Events.Dequeue();
                    }
                }
                
                if ( dispatchEvent == null )
                    return;

				if ( OnNUEvent != null )
				{
					OnNUEvent( dispatchEvent );
				}
            }
        }

        /// <summary>
        /// The combined delegate is stored only if no other thread changed OnNUEvent in between;
        /// otherwise the loop retries, so concurrent subscriptions are not lost.
        /// </summary>
        public static event EventHandler OnEvent
        {
            add
            {
                EventHandler oldValue, newValue;
                do
                {
                   oldValue = OnNUEvent;
                   newValue = (EventHandler)Delegate.Combine(oldValue, value);
                } while (Interlocked.CompareExchange(ref OnNUEvent, newValue, oldValue) != oldValue);
            }
            remove
            {
				EventHandler oldValue, newValue;
                do
                {
                    oldValue = OnNUEvent;
                    newValue = (EventHandler)Delegate.Remove(oldValue, value);
                } while (Interlocked.CompareExchange(ref OnNUEvent, newValue, oldValue) != oldValue);
            }
        }

        /// <summary>
        /// Takes the same lock as DispatchAll, so input threads can queue while the consumer
        /// drains. Every event counts as a user action and raises OnUserInteraction while the lock
        /// is held.
        /// </summary>
        public static void AddEvent( Event newEvent )
        {
            lock( m_Events )
            {
				RegisterUserAction();
                m_Events.Enqueue( newEvent );
            }
        }

        private static ISoftKeyboard m_SoftKeyboard;
        private static IInputDialog m_InputDialog;

		public static bool HasInputDialog
		{
			get
			{
				return m_InputDialog != null;
			}
		}

		/// <summary>
		/// Does nothing when no dialog source is registered; HasInputDialog tells callers in
		/// advance.
		/// </summary>
		public static void ShowInputDialog(string title, string message, string currentValue, bool singleLine, int maxTextLength, KeyboardType keyboardType, KeyboardActionButtonType buttonType, string buttonText, UiLocationHint uiLocationHint, IInputResult result)
		{
			if ( m_InputDialog != null )
			{
			    m_InputDialog.Show(title, message, currentValue, singleLine, maxTextLength, keyboardType, buttonType, buttonText, uiLocationHint, result);
			}
		}
		
		public static void CancelInputDialog()
		{
			if ( m_InputDialog != null )
			{
				m_InputDialog.Cancel();
			}
		}
		
		public static bool IsInputDialogOpen
		{
			get
			{
				return m_InputDialog != null && m_InputDialog.IsOpen;
			}
		}

		public static void MoveInputDialog(UiLocationHint uiLocationHint)
		{
			if ( m_InputDialog != null )
			{
			    m_InputDialog.MoveInputDialog(uiLocationHint);
			}
		}

        public static event Action OnUserInteraction;

        /// <summary>
        /// Sources are not detached here, and all subscribers are dropped.
        /// </summary>
        public static void ResetStatics()
        {
            m_LastUserActionTick = 0;
            m_InputDialog = null;
            m_SoftKeyboard = null;
            m_Sources = null;
            m_Events = null;
            OnUserInteraction = null;
            OnNUEvent = null;
        }

        public static void InitStatics()
        {
            m_Events = new Queue<Event>();
            m_Sources = new List<ISource>();
            m_LastUserActionTick = Environment.TickCount;
        }

        /// <summary>
        /// Both options keep this increment as its own call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            VersionManager.ResetCounter++;
        }
	}
}
