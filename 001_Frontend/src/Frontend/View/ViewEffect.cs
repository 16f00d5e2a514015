namespace Frontend.View
{
	/// <summary>
	/// Abstract base-class for view effects.
	/// </summary>
	/// <typeparam name="T">Any class derived from View.</typeparam>
	public abstract class ViewEffect<T> : IViewEffect where T : View
	{
        /// <summary>
		/// Creates a new instance of this class using the given reference to the current view.
		/// </summary>
		/// <param name="_view">Reference to the current 3D view.</param>
		public ViewEffect( T _view )
		{
			// Holds a reference to the view until Dispose clears it; derived effects must not use
			// View after disposal.
			View = _view;
		}

		/// <summary>
		/// Resets the references and triggers disposed event.
		/// </summary>
		public virtual void Dispose()
		{
			// View is cleared before the event fires, so Disposed handlers see a null View and
			// IsDisposed already true.
			View = null;
			IsDisposed = true;
			
			// Nothing in the shown code guards against a second call, so calling Dispose twice
			// raises Disposed twice.
			if ( Disposed != null )
				Disposed();
		}

        /// <summary>
        /// does nothing
        /// </summary>
        public virtual void Start()
        { }

        /// <summary>
        /// does nothing
        /// </summary>
        /// <param name="_deltaTime">Amount of seconds passed in the last frame.</param>
        public virtual void OnNextFrame(float _deltaTime)
        { }

		/// <summary>
		/// Reference to the current 3D view.
		/// </summary>
		protected T View
		{
			get;
			set;
		}

		/// <summary>
		/// Shows whether this effect is already disposed or not.
		/// </summary>
		public bool IsDisposed
		{
			get;
			private set;
		}

		/// <summary>
		/// Is triggered when the element is disposed.
		/// </summary>
		public event Changed Disposed;
	}
}
