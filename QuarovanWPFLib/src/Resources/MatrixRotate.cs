 /*
  * Builds a 4x4 matrix that turns a parent control's content in the XY plane about a pivot point.
  * The Degree angle and four pivot settings are dependency properties. DataBinding hooks each of
  * them to a source before the base class binds its own. On each call GetMatrixResource reads the
  * properties, gets the pivot from GetAlignmentPositon and the aspect from the parent, and chains
  * translation, scaling and Z rotation into a new matrix.
  */
 using System;
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Resources {
	public class MatrixRotate : MatrixResourceBase {

		/// <summary>
		/// The five properties are registered in the static constructor rather than in field
		/// initializers. It runs before any instance is made, so the readonly fields are set before
		/// a getter or setter uses them.
		/// </summary>
		static MatrixRotate() {
			DegreeProperty = DependencyProperty.Register("Degree", typeof(double), typeof(MatrixRotate),
				new PropertyMetadata(0.0));

			CenterHorzProperty = DependencyProperty.Register("CenterHorz", typeof(ObjectAlignHorz), typeof(MatrixRotate),
				new PropertyMetadata(ObjectAlignHorz.Left));

			CenterVertProperty = DependencyProperty.Register("CenterVert", typeof(ObjectAlignVert), typeof(MatrixRotate),
				new PropertyMetadata(ObjectAlignVert.Top));

			ModeProperty = DependencyProperty.Register("Mode", typeof(MatrixCenterMode), typeof(MatrixRotate),
				new PropertyMetadata(MatrixCenterMode.NineVertex));

			CenterPointProperty = DependencyProperty.Register("CenterPoint", typeof(Point), typeof(MatrixRotate),
				new PropertyMetadata(new Point(0, 0)));
		}

		public static readonly DependencyProperty DegreeProperty;
		public static readonly DependencyProperty CenterHorzProperty;
		public static readonly DependencyProperty CenterVertProperty;
		public static readonly DependencyProperty ModeProperty;
		public static readonly DependencyProperty CenterPointProperty;

		/// <summary>
		/// The angle is in degrees and defaults to 0. Unlike the pivot properties, it is read
		/// through GetAnimateValue rather than plain GetValue.
		/// </summary>
		public double Degree {
			get {
				return (double)GetAnimateValue(DegreeProperty);
			}
			set {
				SetValue(DegreeProperty, value);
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

		public MatrixRotate() {
		}

		/// <summary>
		/// Each property declared here needs its own DoBind call, or it is not bound from the
		/// source.
		/// </summary>
		protected override void DataBinding(object source) {
			BasicChildControlBase.DoBind(this, DegreeProperty, source);
			BasicChildControlBase.DoBind(this, CenterHorzProperty, source);
			BasicChildControlBase.DoBind(this, CenterVertProperty, source);
			BasicChildControlBase.DoBind(this, ModeProperty, source);
			BasicChildControlBase.DoBind(this, CenterPointProperty, source);

			base.DataBinding(source);
		}

		protected override DesignMatrix4x4 GetMatrixResource(IMatrixHandlingControl parent, CD2DRenderTarget rendertarget) {
			if (parent == null) throw new BasicException(BasicErrorCode.AssertParent, "parent", GetType());

			var m = new DesignMatrix4x4();
			var align_pos = GetAlignmentPositon(parent, CenterHorz, CenterVert, Mode, CenterPoint);
			var aspect = parent.GetMyAspect(rendertarget);
			// Converts degrees to the radians that MatrixRotationZ takes; for example, 90 gives 90
			// × π / 180 ≈ 1.5708.
			var deg = Degree * Math.PI / 180;

			MatrixCalculator.MatrixTranslation(m, -align_pos.X, -align_pos.Y, 0);
			// Read in call order, the steps move the pivot to the origin, divide X by the aspect,
			// rotate, scale X back and return the pivot, so the pivot stays fixed. With an aspect
			// of 1 the two scalings do nothing and a plain rotation remains.
			MatrixCalculator.MatrixScaling(m, 1 / aspect, 1, 1);
			MatrixCalculator.MatrixRotationZ(m, deg);
			MatrixCalculator.MatrixScaling(m, aspect, 1, 1);
			MatrixCalculator.MatrixTranslation(m, align_pos.X, align_pos.Y, 0);

			return m;
		}
	}
}
