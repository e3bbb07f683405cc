/*
 * Builds a matrix that scales a parent control's content by one factor in both X and Y about a
 * pivot, leaving Z at 1. Scale and the pivot settings are dependency properties that DataBinding
 * binds to a source. GetMatrixResource turns them into a new matrix on each call. With the default
 * Scale of 1, the matrix only moves the pivot to the origin and back.
 */
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Resources {
	public class MatrixScale : MatrixResourceBase {
		public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(MatrixScale),
				new PropertyMetadata(1.0));

		public static readonly DependencyProperty CenterHorzProperty = DependencyProperty.Register("CenterHorz", typeof(ObjectAlignHorz), typeof(MatrixScale),
				new PropertyMetadata(ObjectAlignHorz.Left));

		public static readonly DependencyProperty CenterVertProperty = DependencyProperty.Register("CenterVert", typeof(ObjectAlignVert), typeof(MatrixScale),
				new PropertyMetadata(ObjectAlignVert.Top));

		public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(MatrixCenterMode), typeof(MatrixScale),
				new PropertyMetadata(MatrixCenterMode.NineVertex));

		public static readonly DependencyProperty CenterPointProperty = DependencyProperty.Register("CenterPoint", typeof(Point), typeof(MatrixScale),
				new PropertyMetadata(new Point(0, 0)));

		public double Scale {
			get {
				return (double)GetAnimateValue(ScaleProperty);
			}
			set {
				SetValue(ScaleProperty, value);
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

		public MatrixScale() {
		}

		/// <summary>
		/// Binds each property declared here, then lets the base class bind its own. A property
		/// added later must also be added to this list to be bound.
		/// </summary>
		protected override void DataBinding(object source) {
			BasicChildControlBase.DoBind(this, ScaleProperty, source);
			BasicChildControlBase.DoBind(this, CenterHorzProperty, source);
			BasicChildControlBase.DoBind(this, CenterVertProperty, source);
			BasicChildControlBase.DoBind(this, ModeProperty, source);
			BasicChildControlBase.DoBind(this, CenterPointProperty, source);

			base.DataBinding(source);
		}

		protected override DesignMatrix4x4 GetMatrixResource(IMatrixHandlingControl parent, CD2DRenderTarget rendertarget) {
			var m = new DesignMatrix4x4();
			// Unlike MatrixRotate, this method does not check parent for null. It passes the
			// parent straight to GetAlignmentPositon together with the two alignment enums, Mode
			// and CenterPoint.
			var align_pos = GetAlignmentPositon(parent, CenterHorz, CenterVert, Mode, CenterPoint);

			MatrixCalculator.MatrixTranslation(m, -align_pos.X, -align_pos.Y, 0);
			// In call order the steps are: pivot to the origin, scale, pivot back. With Scale 2
			// and a pivot at (10,10), the point (20,10) becomes ((20−10)×2+10, 10) = (30,10),
			// while (10,10) stays where it is.
			MatrixCalculator.MatrixScaling(m, Scale, Scale, 1);
			MatrixCalculator.MatrixTranslation(m, align_pos.X, align_pos.Y, 0);

			return m;
		}

	}
}
