/*
 * Wraps MyControl in a user control: each UIService member forwards its call to MyControl, and
 * Dispose releases it once and then drops the reference. MyControl is null after Dispose, so the
 * forwarding members are meant for use before that.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Quarovan.WPFLib.Views.PhotoMovie
{
    public partial class WPFCanvasView : UserControl, IDisposable
    {

        public WPFCanvasView()
        {
            this.InitializeComponent();
        }

        ~WPFCanvasView()
        {
            // Passing false leaves MyControl untouched here, so only an explicit Dispose releases
            // it.
            Dispose(false);
        }
        #region IDisposable Members

        /// <summary>
        /// Explicit clean-up
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The explicit path has already released MyControl, so the finalizer has nothing left
            // to do.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        ///
        protected void Dispose(bool disposing)
        {
            // Note that this is not thread-safe if we allow multiple threads to
            // access this object...
            if (disposing && MyControl != null)
            {
                MyControl.Dispose();
                // Clearing the reference makes a repeated Dispose skip the release.
                MyControl = null;
            }
        }

        #endregion

        #region UIService Functions

        public void DoTrigger()
        {
            MyControl.DoTrigger();
        }

        public WriteableBitmap DirectRender(int width, int height)
        {
            // The width and height go to MyControl unchecked.
            return MyControl.DirectRender(width, height);
        }

        public System.Windows.DependencyObject HitTestControl(System.Windows.Point pt)
        {
            return MyControl.HitTest(pt);
        }

        public void ReleasePreRender()
        {
            MyControl.ReleasePreRender();
        }

        public double RenderAspect
        {
            get { return MyControl.RenderAspect; }
        }
        #endregion

    }
}
