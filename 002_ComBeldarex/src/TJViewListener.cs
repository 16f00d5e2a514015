/*
 * Bridges a Java view-listener interface to .NET events. A Java peer is created over JNI, and each
 * of its four callbacks reads the matching handler field and, if one is set, raises it with the
 * stored sender and an event-args object built from the int argument.
 */
using System;
using Android.Runtime;

namespace Com.Beldarex
{
    public class ViewWillOpenEventArgs : EventArgs
    {
        public ViewWillOpenEventArgs(int p0)
        {
            this.p0 = p0;
        }

        private int p0;
    }

    [global::Android.Runtime.RegisterAttribute("mono/com/beldarex/TJViewListenerImplementor")]
    internal sealed class ITJViewListenerImplementor : global::Java.Lang.Object, global::Com.Beldarex.ITJViewListener
    {

        /// <summary>
        /// Starts the Java object with the no-argument constructor signature and takes ownership of
        /// the returned local reference; FinishCreateInstance then completes construction on that
        /// handle.
        /// </summary>
        public ITJViewListenerImplementor(object sender) : base(global::Android.Runtime.JNIEnv.StartCreateInstance("mono/com/beldarex/TJViewListenerImplementor", "()V"), JniHandleOwnership.TransferLocalRef)
        {
            global::Android.Runtime.JNIEnv.FinishCreateInstance(((global::Java.Lang.Object)(this)).Handle, "()V");
            // Subscribers receive this sender as the event source, not the implementor itself.
            this.sender = sender;
        }
        private object sender;

        public EventHandler<ViewDidCloseEventArgs> OnViewDidCloseHandler;
        public EventHandler<ViewDidOpenEventArgs> OnViewDidOpenHandler;
        public EventHandler<ViewWillCloseEventArgs> OnViewWillCloseHandler;
        public EventHandler<ViewWillOpenEventArgs> OnViewWillOpenHandler;

        public void OnViewDidClose(int p0)
        {
            // Copying the field first keeps a handler removed between the null check and the call
            // from causing a null invocation.
            var __h = OnViewDidCloseHandler;
            if (__h != null)
                __h(this.sender, new ViewDidCloseEventArgs(p0));
        }

        public void OnViewDidOpen(int p0)
        {
            var __h = OnViewDidOpenHandler;
            if (__h != null)
                __h(this.sender, new ViewDidOpenEventArgs(p0));
        }

        public void OnViewWillClose(int p0)
        {
            var __h = OnViewWillCloseHandler;
            if (__h != null)
                __h(this.sender, new ViewWillCloseEventArgs(p0));
        }

        public void OnViewWillOpen(int p0)
        {
            var __h = OnViewWillOpenHandler;
            if (__h != null)
                __h(this.sender, new ViewWillOpenEventArgs(p0));
        }

        /// <summary>
        /// True only when all four handler fields are null, meaning nothing is forwarded.
        /// </summary>
        internal static bool __IsEmpty(ITJViewListenerImplementor value)
        {
            return value.OnViewDidCloseHandler == null && value.OnViewDidOpenHandler == null && value.OnViewWillCloseHandler == null && value.OnViewWillOpenHandler == null;
        }
    }
}
