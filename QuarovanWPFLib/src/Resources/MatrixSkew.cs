/*
 * Builds a matrix that shears a parent control's content horizontally and vertically while keeping
 * a pivot point in place. SkewHorz and SkewVert are dependency properties that DataBinding binds
 * together with the pivot settings. GetMatrixResource adjusts the two factors by the parent's
 * aspect and passes them to MatrixSkewXY. It then adds one translation computed from the pivot,
 * instead of moving the pivot to the origin and back.
 */
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Resources {
	public class MatrixSkew : MatrixResourceBase {
		public static readonly DependencyProperty SkewHorzProperty = DependencyProperty.Register("SkewHorz", typeof(double), typeof(MatrixSkew),
			new PropertyMetadata(0.0));

		public static readonly DependencyProperty SkewVertProperty = DependencyProperty.Register("SkewVert", typeof(double), typeof(MatrixSkew),
			new PropertyMetadata(0.0));

		public static readonly DependencyProperty CenterHorzProperty = DependencyProperty.Register("CenterHorz", typeof(ObjectAlignHorz), typeof(MatrixSkew),
			new PropertyMetadata(ObjectAlignHorz.Left));

		public static readonly DependencyProperty CenterVertProperty = DependencyProperty.Register("CenterVert", typeof(ObjectAlignVert), typeof(MatrixSkew),
			new PropertyMetadata(ObjectAlignVert.Top));

		public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(MatrixCenterMode), typeof(MatrixSkew),
			new PropertyMetadata(MatrixCenterMode.NineVertex));

		public static readonly DependencyProperty CenterPointProperty = DependencyProperty.Register("CenterPoint", typeof(Point), typeof(MatrixSkew),
			new PropertyMetadata(new Point(0, 0)));

		public double SkewHorz {
			get{
				return (double)GetAnimateValue(SkewHorzProperty);
			}
			set{
				SetValue(SkewHorzProperty, value);
			}
		}

		public double SkewVert{
			get{
				return (double)GetAnimateValue(SkewVertProperty);
			}
			set{
				SetValue(SkewVertProperty, value);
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

		public MatrixSkew() { }

		protected override void DataBinding(object source) {
			BasicChildControlBase.DoBind(this, SkewHorzProperty, source);
			BasicChildControlBase.DoBind(this, SkewVertProperty, source);
			BasicChildControlBase.DoBind(this, CenterHorzProperty, source);
			BasicChildControlBase.DoBind(this, CenterVertProperty, source);
			BasicChildControlBase.DoBind(this, ModeProperty, source);
			BasicChildControlBase.DoBind(this, CenterPointProperty, source);

			base.DataBinding(source);
		}

		protected override DesignMatrix4x4 GetMatrixResource(IMatrixHandlingControl parent, CD2DRenderTarget rendertarget) {
			// The aspect lookup below needs a parent, so a null parent is reported as a
			// BasicException before any matrix is built.
			if (parent == null) throw new BasicException(BasicErrorCode.AssertParent, "parent", GetType());

			var m = new DesignMatrix4x4();

			var aspect = parent.GetMyAspect(rendertarget);

			var align_pos = GetAlignmentPositon(parent, CenterHorz, CenterVert, Mode, CenterPoint);

			// The horizontal factor is multiplied by the aspect and the vertical one divided by
			// it. For example, aspect 2 turns SkewHorz 0.5 into h = 1 and SkewVert 0.5 into v =
			// 0.25.
			MatrixCalculator.MatrixSkewXY(m, SkewHorz * aspect, SkewVert / aspect);

			// The pivot is scaled crosswise: X by the vertical factor and Y by the horizontal one.
			// This matches a shear that adds h×y to x and v×x to y, which would shift the pivot by
			// (h×cy, v×cx).
			align_pos.X *= SkewVert / aspect;
			align_pos.Y *= SkewHorz * aspect;

			// For that reason Y fills the X slot and X fills the Y slot. With the factors above
			// and a pivot at (10,20), the offsets are 20×1 = 20 and 10×0.25 = 2.5, so the matrix
			// moves by (−20, −2.5).
			MatrixCalculator.MatrixTranslation(m, -align_pos.Y, -align_pos.X, 0);

			return m;
		}

	}
}
