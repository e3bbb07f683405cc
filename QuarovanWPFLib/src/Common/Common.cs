/*
 * Shared delegate shapes with no arguments, and enums for layout, stretching, rotation, shader
 * results, tilt-shift, overlay blending, text animation, alignment and play stages.
 */
using System;
using System.Windows;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common.PhotoMovie;

namespace Quarovan.WPFLib.Common
{
	public delegate bool BoolFunc();
	public delegate int IntFunc();
	public delegate object ObjectFunc();
	public delegate void SimpleFunc();

	public enum MatrixCenterMode
	{
		None,
		Inherit,		//  親コントロールのイメージサイズを晒ボードサイズとして、中の座標系のセンターはコントロールのトランスフォームセンターとなる
		NineVertex,		//  9頂点
		Immediate,		//  その時点での親コントロールのサイズ	
	}
	public enum StretchMode
	{
		None,
		Uniform,
		UniformToFill,
		Fill,
		FitIntoWidth,
		FitIntoHeight,
		Inherit,
	}
	public enum RotateMode
	{
		None,
		Rotate0,
		Rotate90,
		Rotate180,
		Rotate270,
	}
	public enum EdgeParam
	{
		None,
		Top,
		Bottom,
		Left,
		Right,
	}
	public enum OutOfTimeOrder
	{
		True,
		False,
		Inherit,
	}
	public enum ShaderResult
	{
		None,
		Effective,
		Transparent,
		Force,
		Skip,
	}
	/// <summary>
	/// The Japanese and English names are separate members with values 0 to 3. The Japanese word
	/// for linear is 0 and Linear is 2, so the two do not compare equal.
	/// </summary>
	public enum TiltShiftFocusType
	{
		線形,
		円形,
		Linear,
		Circular,
	}
	/// <summary>
	/// This follows the same pattern: four distinct values, with the Japanese names first.
	/// </summary>
	public enum TiltShiftBlurType
	{
		クリップ,
		リニア,
		Clip,
		Linear,
	}
	/// <summary>
	/// There are eight distinct values. The four Japanese names are 0 to 3, and the English Blend
	/// through Screen are 4 to 7.
	/// </summary>
	public enum PixelShaderOverlayMode
	{
		ブレンド,
		オーバーレイ,
		乗算,
		スクリーン,
		Blend,
		Overlay,
		Mul,
		Screen,
	}
	public enum SolidAspect
	{
		None,
		Fill,
		Uniform,		//ポートレート時は高さを基準、ランドスケープ時は幅を基準
		UniformToFill,//ポートレート時は幅を基準、ランドスケープ時は高さを基準
	}
	public enum TextAnimationType
	{
		Letter,
		Line,
		All,
		None,	//Attributeを使用することで、文字中アニメーションを封印したりさせる
	}
	public enum ObjectAlignHorz
	{
		Left,
		Right,
		Center,
		Inherit,
	}
	public enum ObjectAlignVert
	{
		Top,
		Bottom,
		Center,
		Inherit,
	}
	public enum TextFitType
	{
		None,
		Scaling,
		ScalingByRunning,
		Wrapping,
	}
	public enum TextBrushingType
	{
		Letter,
		Line,
		All,
	}
	/// <summary>
	/// None is 3 and Word is 4, so Word comes after None in numeric order.
	/// </summary>
	public enum TextPickupType
	{
		Forward,
		Backward,
		Random,
		None,
		Word,
	}
	public enum TextDelayType
	{
		Overwrap,		//0.5秒遅延で1.5秒継続時、1.0秒が終了点とみなす
		NoOverwrap,		//0.5秒遅延で1.5秒継続時、1.5秒が終了点　1.0秒以降はdrawしない
		Monospace,
	}
	/// <summary>
	/// Action is an alias of Normal, so both are 0.
	/// </summary>
	public enum PlayStage
    {
        Normal,
        Prev,
        Post,
        /// <summary>進行時間(Normalと同じ)</summary>
        Action = Normal,
    }
}
