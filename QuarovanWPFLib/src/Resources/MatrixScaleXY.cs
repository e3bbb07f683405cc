/*
 * Builds a matrix that scales a parent control's content about a pivot, taking both factors from
 * one Point-typed property, ScaleXY. Its X is the horizontal factor and its Y the vertical one.
 * DataBinding binds ScaleXY and the pivot properties to a source before the base class binds its
 * own. GetMatrixResource reads them into a new matrix on each call, keeping Z at 1.
 */
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Resources {
	public class MatrixScaleXY : MatrixResourceBase {

		/// <summary>
		/// The default (1,1) means no scaling. Because both factors share one Point, a single
		/// binding sets both of them at once.
		/// </summary>
		public static readonly DependencyProperty ScaleXYProperty = DependencyProperty.Register("ScaleXY", typeof(Point), typeof(MatrixScaleXY),
			new PropertyMetadata(new Point(1, 1)));

		public static readonly DependencyProperty CenterHorzProperty = DependencyProperty.Register("CenterHorz", typeof(ObjectAlignHorz), typeof(MatrixScaleXY),
				new PropertyMetadata(ObjectAlignHorz.Left));

		public static readonly DependencyProperty CenterVertProperty = DependencyProperty.Register("CenterVert", typeof(ObjectAlignVert), typeof(MatrixScaleXY),
				new PropertyMetadata(ObjectAlignVert.Top));

		public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(MatrixCenterMode), typeof(MatrixScaleXY),
				new PropertyMetadata(MatrixCenterMode.NineVertex));

		public static readonly DependencyProperty CenterPointProperty = DependencyProperty.Register("CenterPoint", typeof(Point), typeof(MatrixScaleXY),
				new PropertyMetadata(new Point(0, 0)));

		/// <summary>
		/// Read through GetAnimateValue. GetMatrixResource calls this getter twice, once for each
		/// component.
		/// </summary>
		public Point ScaleXY {
			get {
				return (Point)GetAnimateValue(ScaleXYProperty);
			}
			set {
				SetValue(ScaleXYProperty, value);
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

		public MatrixScaleXY() {
		}

		/// <summary>
		/// The Point-typed ScaleXY is bound with one DoBind call, like any single property.
		/// </summary>
		protected override void DataBinding(object source) {
			BasicChildControlBase.DoBind(this, ScaleXYProperty, source);
			BasicChildControlBase.DoBind(this, CenterHorzProperty, source);
			BasicChildControlBase.DoBind(this, CenterVertProperty, source);
			BasicChildControlBase.DoBind(this, ModeProperty, source);
			BasicChildControlBase.DoBind(this, CenterPointProperty, source);

			base.DataBinding(source);
		}

		protected override DesignMatrix4x4 GetMatrixResource(IMatrixHandlingControl parent, CD2DRenderTarget rendertarget) {
			var m = new DesignMatrix4x4();
			var align_pos = GetAlignmentPositon(parent, CenterHorz, CenterVert, Mode, CenterPoint);

			MatrixCalculator.MatrixTranslation(m, -align_pos.X, -align_pos.Y, 0);
			// In call order the steps are: pivot to the origin, scale, pivot back. ScaleXY (3,1)
			// with a pivot at (5,0) sends (6,2) to ((6−5)×3+5, 2) = (8,2).
			MatrixCalculator.MatrixScaling(m, ScaleXY.X, ScaleXY.Y, 1);
			MatrixCalculator.MatrixTranslation(m, align_pos.X, align_pos.Y, 0);

			return m;
		}

	}
}
