using System;

using SyraLin.Input;

namespace Frontend.View
{
    /// <summary>
    /// S must be an enum; this is enforced at construction because C# cannot constrain to enums
    /// directly.
    /// </summary>
    public abstract class ViewMode<S, T> where S : struct where T : View
    {
        public ViewMode(S _type)
        {
            if (!typeof(S).IsEnum)
            {
                throw new ArgumentException("S must be an enumerated type");
            }

            Type = _type;
        }

        public virtual void Init(T _view)
        {
            View = _view;
        }

        /// <summary>
        /// Free the memory used by the ViewMode. A disposed ViewMode cannot be used anylonger.
        /// </summary>
        public virtual void Dispose()
        {

        }

        
        /// <summary>
        /// Called when another mode takes over; the camera modes respond by removing themselves.
        /// </summary>
        public virtual void Pause(S _newType)
        {
            
        }

        public virtual void Resume()
        {
            
        }

        /// <summary>
        /// Update the view mode
        /// </summary>
        /// <param name="_deltaTime">time elapsed since last frame</param>
        public abstract void Update(float _deltaTime);

        /// <summary>
        /// Update the view mode
        /// </summary>
        public abstract void UpdateTick();

        /// <summary>
        /// Called if the user released a finger or mouse
        /// </summary>
        /// <param name="_e">Input event</param>
        /// <returns>return true if event was handled</returns>
        public abstract bool Up(Event _e);

        /// <summary>
        /// Called if the user touched a point or clicked with his mouse
        /// </summary>
        /// <param name="_e">Input event</param>
        /// <returns>return true if event was handled</returns>
        public abstract bool Down(Event _e);

        /// <summary>
        /// Called if one or more fingers or the mouse are moved
        /// </summary>
        /// <param name="_e">Input event</param>
        /// <returns>return true if event was handled</returns>
        public abstract bool Move(Event _e);

        /// <summary>
        /// Cancels view mode. May not be honored filly by all implementations.
        /// </summary>
        public abstract void Cancel();

        /// <summary>
        /// Only set once Init has run; before that, subclasses see null.
        /// </summary>
        protected virtual T View { get; set; }

        public S Type { get; protected set; }
    }
}
