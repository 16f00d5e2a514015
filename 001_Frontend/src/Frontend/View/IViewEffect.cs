using System.Linq;

namespace Frontend.View
{
    /// <summary>
    /// The IViewEffect interface defines the methods a view effect has. A View effect is
    /// something for example starting an animation or fading in/out a sprite without logic attached.
    /// </summary>
    public interface IViewEffect
    {
        /// <summary>
        /// Use this method to get rid of the effect. This also includes asking it's parent to get rid of it.
        /// An example would be deregestering it from an update list 
        /// </summary>
        void Dispose();

        /// <summary>
        /// Starts the effect.
        /// </summary>
        void Start();

        /// <summary>
        /// This is called by the update framework once a frame.
        /// </summary>
        /// <param name="_deltaTime">The frame duration.</param>
        void OnNextFrame(float _deltaTime);

        /// <summary>
        /// Returns true, if this Effect has already been disposed.
        /// </summary>
        bool IsDisposed { get; }
    }
}
