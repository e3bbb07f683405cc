/*
 * Line reveal transition driven by four shader parameters: LineOrigin, LineNormal and LineOffset
 * as Points and FuzzyAmount as a double, with defaults (-0.2, -0.2), (1, 1), (1.4, 1.4) and 0.2.
 * SetupShader loads the embedded shader and resolves each parameter's variable, throwing if any is
 * absent, before TransitionBase resolves the shared ones. Render copies the four values into the
 * shader on every call, then the base binds both inputs and progress and draws pass 0. DataBinding
 * binds all four properties ahead of the base timing bindings.
 */
using System.Windows;

using System.Xml.Schema;
using System.Xml.Serialization;

using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Control;

namespace Quarovan.WPFLib.Effect
{
	public class LineRevealTransition : TransitionBase
	{
		//-----------------------------------------
		// 些 娠殻猟周
		//-----------------------------------------

		//----------------------
		// 援兵継観 LineOrigin
		//----------------------

		/// <summary>
		/// DependencyProperty as the backing store for LineOrigin.
		/// </summary>
		public static readonly DependencyProperty LineOriginProperty =
				DependencyProperty.Register("LineOrigin", typeof(Point), typeof(LineRevealTransition),
				new PropertyMetadata(new Point(-0.2, -0.2)));

		/// <summary>
		/// LineOrigin
		/// </summary>
		public Point LineOrigin
		{
			// The stored Point is unboxed on each read, and Render reads it twice, once for X and
			// once for Y.
			get { return (Point)GetValue(LineOriginProperty); }
			set { SetValue(LineOriginProperty, value); }
		}

		//----------------------
		// 援兵継観 LineNormal
		//----------------------

		/// <summary>
		/// DependencyProperty as the backing store for LineNormal.
		/// </summary>
		public static readonly DependencyProperty LineNormalProperty =
				DependencyProperty.Register("LineNormal", typeof(Point), typeof(LineRevealTransition),
				new PropertyMetadata(new Point(1, 1)));

		/// <summary>
		/// LineNormal
		/// </summary>
		public Point LineNormal
		{
			get { return (Point)GetValue(LineNormalProperty); }
			set { SetValue(LineNormalProperty, value); }
		}

		//----------------------
		// 援兵継観 LineOffset
		//----------------------

		/// <summary>
		/// DependencyProperty as the backing store for LineOffset.
		/// </summary>
		public static readonly DependencyProperty LineOffsetProperty =
				DependencyProperty.Register("LineOffset", typeof(Point), typeof(LineRevealTransition),
				new PropertyMetadata(new Point(1.4, 1.4)));

		/// <summary>
		/// LineOffset
		/// </summary>
		public Point LineOffset
		{
			get { return (Point)GetValue(LineOffsetProperty); }
			set { SetValue(LineOffsetProperty, value); }
		}

		//----------------------
		// 援兵継観 FuzzyAmount
		//----------------------

		/// <summary>
		/// DependencyProperty as the backing store for FuzzyAmount.
		/// </summary>
		public static readonly DependencyProperty FuzzyAmountProperty =
				DependencyProperty.Register("FuzzyAmount", typeof(double), typeof(LineRevealTransition),
				new PropertyMetadata(0.2));

		/// <summary>
		/// FuzzyAmount
		/// </summary>
		public double FuzzyAmount
		{
			get { return (double)GetValue(FuzzyAmountProperty); }
			set { SetValue(FuzzyAmountProperty, value); }
		}


		//----------------------	
		// 句更 _lineorigin
		//----------------------

		CD3D10EffectVectorVar _lineorigin;

		//----------------------	
		// 句更 _linenormal
		//----------------------

		CD3D10EffectVectorVar _linenormal;

		//----------------------	
		// 句更 _lineoffset
		//----------------------

		CD3D10EffectVectorVar _lineoffset;

		//----------------------	
		// 句更 _fuzzyamount
		//----------------------

		CD3D10EffectScalarVar _fuzzyamount;

		/// <summary>
		/// Nothing is set up here, so the four shader handles stay null until SetupShader runs.
		/// </summary>
		public LineRevealTransition()
		{
		}

		#region WPFLib3 側から呼ばれる

		// 軸粁竃Ｗ侭
		protected override void SetupShader()
		{
			// 軸粁竃Ｗ肇　弊墾乣豚床鯱二加

			//----------
			//
			// 弊墾乣豚床鯱
			//
			//----------

			AttachResource(
					"WPFLibCS.PixelShader.LineRevealTransitionEffect.ps",
					EffectBody
				);

			//----------
			//
			// S0 G竃床術嗤定
			//
			//----------

			_lineorigin = EffectBody.GetVectorValueVar("g_lineorigin");
			// Each of the four lookups must succeed. The first missing name stops setup with a
			// PhotoMovieException carrying that name, and handles resolved before it stay
			// assigned.
			if (_lineorigin == null)
				throw new PhotoMovieException(BasicErrorCode.Texture_Login, "SetupShader()/g_lineorigin", GetType());

			_linenormal = EffectBody.GetVectorValueVar("g_linenormal");
			if (_linenormal == null)
				throw new PhotoMovieException(BasicErrorCode.Texture_Login, "SetupShader()/g_linenormal", GetType());

			_lineoffset = EffectBody.GetVectorValueVar("g_lineoffset");
			if (_lineoffset == null)
				throw new PhotoMovieException(BasicErrorCode.Texture_Login, "SetupShader()/g_lineoffset", GetType());

			// This shader's fuzziness variable is looked up in lower case, g_fuzzyamount, whereas
			// the circle-reveal shader is asked for g_fuzzyAmount.
			_fuzzyamount = EffectBody.GetScalarValueVar("g_fuzzyamount");
			if (_fuzzyamount == null)
				throw new PhotoMovieException(BasicErrorCode.Texture_Login, "SetupShader()/g_fuzzyamount", GetType());


			// 斤葎
			base.SetupShader();
		}

		// 俊窃涙峙
		protected override void DataBinding(object source)
		{
			//	俊窃序參涙
			BasicChildControlBase.DoBind(this, LineOriginProperty, source);
			BasicChildControlBase.DoBind(this, LineNormalProperty, source);
			BasicChildControlBase.DoBind(this, LineOffsetProperty, source);
			BasicChildControlBase.DoBind(this, FuzzyAmountProperty, source);

			// Calling the base last binds BeginTime and Duration after the line parameters.
			base.DataBinding(source);
		}
		#endregion

		# region 亟資源Ｗ
		// 茅幹弊墾
		protected override void Render(
				DesignTexture old,
				DesignTexture implict,
				DesignTexture dest,
				CD3DSquarePoly poly,
				bool alphablend
			)
		{
			// G竃床術弦強
			_lineorigin.Set(new double[2] { LineOrigin.X, LineOrigin.Y });
			// Points are sent as two-element double arrays in X, Y order, so the default origin
			// arrives as {-0.2, -0.2} and the default normal as {1, 1}.
			_linenormal.Set(new double[2] { LineNormal.X, LineNormal.Y });
			_lineoffset.Set(new double[2] { LineOffset.X, LineOffset.Y });
			// FuzzyAmount goes as a single scalar. All four writes happen before base.Render, so
			// the one draw sees them together.
			_fuzzyamount.Set(FuzzyAmount);


			// 資源Ｗ
			base.Render(old, implict, dest, poly, alphablend);
		}
#endregion
	}
}
