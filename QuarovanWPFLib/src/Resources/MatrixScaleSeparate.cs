/*
 * Builds a matrix that scales a parent control's content about a pivot, with separate X and Y
 * factors and Z left at 1. ScaleX and ScaleY are distinct dependency properties that both default
 * to 1, so each can be bound on its own. DataBinding binds them and the four pivot properties to a
 * source before the base class binds its own. GetMatrixResource reads them into a new matrix on
 * each call.
 */
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Resources {
	public class MatrixScaleSeparate : MatrixResourceBase {
		public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register("ScaleX", typeof(double), typeof(MatrixScaleSeparate),
				new PropertyMetadata(1.0));

		public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register("ScaleY", typeof(double), typeof(MatrixScaleSeparate),
				new PropertyMetadata(1.0));

		public static readonly DependencyProperty CenterHorzProperty = DependencyProperty.Register("CenterHorz", typeof(ObjectAlignHorz), typeof(MatrixScaleSeparate),
				new PropertyMetadata(ObjectAlignHorz.Left));

		public static readonly DependencyProperty CenterVertProperty = DependencyProperty.Register("CenterVert", typeof(ObjectAlignVert), typeof(MatrixScaleSeparate),
				new PropertyMetadata(ObjectAlignVert.Top));

		public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(MatrixCenterMode), typeof(MatrixScaleSeparate),
				new PropertyMetadata(MatrixCenterMode.NineVertex));

		public static readonly DependencyProperty CenterPointProperty = DependencyProperty.Register("CenterPoint", typeof(Point), typeof(MatrixScaleSeparate),
				new PropertyMetadata(new Point(0, 0)));

		/// <summary>
		/// This value, like ScaleY, is read through GetAnimateValue, while the pivot properties use
		/// plain GetValue.
		/// </summary>
		public double ScaleX {
			get {
				return (double)GetAnimateValue(ScaleXProperty);
			}
			set {
				SetValue(ScaleXProperty, value);
			}
		}

		public double ScaleY {
			get {
				return (double)GetAnimateValue(ScaleYProperty);
			}
			set {
				SetValue(ScaleYProperty, value);
			}
		}

		public ObjectAlignHorz CenterHorz {
			get {
				return (ObjectAlignHorz)GetValue(CenterHorzProperty);
			}
			set {
				SetValue(CenterHorzProperty, value);
			}
		}

		public ObjectAlignVert CenterVert {
			get {
				return (ObjectAlignVert)GetValue(CenterVertProperty);
			}
			set {
				SetValue(CenterVertProperty, value);
			}
		}

		public MatrixCenterMode Mode {
			get {
				return (MatrixCenterMode)GetValue(ModeProperty);
			}
			set {
				SetValue(ModeProperty, value);
			}
		}

		public Point CenterPoint {
			get {
				return (Point)GetValue(CenterPointProperty);
			}
			set {
				SetValue(CenterPointProperty, value);
			}
		}

		public MatrixScaleSeparate() {
		}

		/// <summary>
		/// Each of the six properties has its own DoBind call; a property missing from this list is
		/// not bound from the source.
		/// </summary>
		protected override void DataBinding(object source) {
			BasicChildControlBase.DoBind(this, ScaleXProperty, source);
			BasicChildControlBase.DoBind(this, ScaleYProperty, source);
			BasicChildControlBase.DoBind(this, CenterHorzProperty, source);
			BasicChildControlBase.DoBind(this, CenterVertProperty, source);
			BasicChildControlBase.DoBind(this, ModeProperty, source);
			BasicChildControlBase.DoBind(this, CenterPointProperty, source);

			base.DataBinding(source);
		}

		protected override DesignMatrix4x4 GetMatrixResource(IMatrixHandlingControl parent, CD2DRenderTarget rendertarget) {
			var m = new DesignMatrix4x4();
			// Gets the pivot from GetAlignmentPositon using CenterHorz, CenterVert, Mode and
			// CenterPoint. The parent is passed on without a null check.
			var align_pos = GetAlignmentPositon(parent, CenterHorz, CenterVert, Mode, CenterPoint);

			MatrixCalculator.MatrixTranslation(m, -align_pos.X, -align_pos.Y, 0);
			// Between the two moves, each factor acts on its own axis. For example, ScaleX 2 and
			// ScaleY 0.5 about a pivot at (0,0) send (4,4) to (8,2), and a negative factor mirrors
			// points across the pivot.
			MatrixCalculator.MatrixScaling(m, ScaleX, ScaleY, 1);
			MatrixCalculator.MatrixTranslation(m, align_pos.X, align_pos.Y, 0);

			return m;
		}
	}
}
