/*
 * Builds a matrix that moves a parent control's content by separate X, Y and Z offsets. Each
 * offset is its own dependency property, read through GetAnimateValue and defaulting to 0, so an
 * untouched instance adds no offset. DataBinding binds the three offsets to a source before the
 * base class binds its own.
 */
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Resources {
	public class MatrixTranslateSeparate : MatrixResourceBase {
		public static readonly DependencyProperty TranslateXProperty = DependencyProperty.Register("TranslateX", typeof(double), typeof(MatrixTranslateSeparate),
			new PropertyMetadata(0.0));

		public static readonly DependencyProperty TranslateYProperty = DependencyProperty.Register("TranslateY", typeof(double), typeof(MatrixTranslateSeparate),
			new PropertyMetadata(0.0));

		public static readonly DependencyProperty TranslateZProperty = DependencyProperty.Register("TranslateZ", typeof(double), typeof(MatrixTranslateSeparate),
			new PropertyMetadata(0.0));

		public double TranslateX {
			get {
				return (double)GetAnimateValue(TranslateXProperty);
			}
			set {
				SetValue(TranslateXProperty, value);
			}
		}

		public double TranslateY {
			get {
				return (double)GetAnimateValue(TranslateYProperty);
			}
			set {
				SetValue(TranslateYProperty, value);
			}
		}

		public double TranslateZ {
			get {
				return (double)GetAnimateValue(TranslateZProperty);
			}
			set {
				SetValue(TranslateZProperty, value);
			}
		}

		public MatrixTranslateSeparate() {
		}

		protected override void DataBinding(object source) {
			BasicChildControlBase.DoBind(this, TranslateXProperty, source);
			BasicChildControlBase.DoBind(this, TranslateYProperty, source);
			BasicChildControlBase.DoBind(this, TranslateZProperty, source);

			base.DataBinding(source);
		}

		/// <summary>
		/// Neither parent nor rendertarget is used, since there is no pivot or aspect. The three
		/// offsets go straight into one translation; for example, (5, −3, 0) adds 5 to X and −3 to
		/// Y.
		/// </summary>
		protected override DesignMatrix4x4 GetMatrixResource(IMatrixHandlingControl parent, CD2DRenderTarget rendertarget) {
			var m = new DesignMatrix4x4();
			MatrixCalculator.MatrixTranslation(m, TranslateX, TranslateY, TranslateZ);

			return m;
		}
	}
}
