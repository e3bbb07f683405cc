/*
 * Builds a matrix resource that moves content by a 2D offset: the bindable Translate point is
 * read, possibly as an animated value, each time the matrix is produced, and its X and Y go into a
 * fresh matrix with Z held at zero.
 */
namespace Quarovan.WPFLib.Resources
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml.Schema;

    using Quarovan.WPFLib.Control;
    using Quarovan.WPFLib.Common;

    using Quarovan.WPFLibCore;

    public class MatrixTranslate : MatrixResourceBase
    {
        /// <summary>
        /// Defaults to (0, 0), so an unset resource gives a zero offset.
        /// </summary>
        public static readonly System.Windows.DependencyProperty TranslateProperty = DependencyProperty.Register
     ( 
      "Translate", typeof(System.Windows.Point), typeof(MatrixTranslate),
         new PropertyMetadata( new Point(0, 0))
         );









        public MatrixTranslate()
        {
        }


        protected override void DataBinding(object source)
        {
            // Translate is bound to the source first, then the base class binds its own
            // properties.
            BasicChildControlBase.DoBind( this, TranslateProperty, source );

            base.DataBinding(source);
        }

        public Point Translate
        {
            // Reads through GetAnimateValue, so the result may be an animated value rather than
            // the stored one.
            get { return (Point)GetAnimateValue(TranslateProperty); }
            set { SetValue(TranslateProperty, value); }
        }
        protected override DesignMatrix4x4 GetMatrixResource( IMatrixHandlingControl parent, CD2DRenderTarget rendertarget )
        {
            DesignMatrix4x4 ret = new DesignMatrix4x4();

            // Only X and Y come from Translate; for example (10, 5) passes 10, 5 and 0.
            MatrixCalculator.MatrixTranslation( ret, Translate.X, Translate.Y, 0 );

            return ret;
        }
    }
}
