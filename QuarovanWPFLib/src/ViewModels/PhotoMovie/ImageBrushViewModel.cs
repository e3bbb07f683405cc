/*
 * Wraps an ImageBrush model element so a view can bind to and edit its alignment, image source,
 * stretch, tile mode and viewbox. Attach on the base class checks the element and calls Parse,
 * which first lets the base record the element and build its animation list, then keeps a typed
 * reference here. Each getter reads straight from that model and each setter writes to it and then
 * raises a change notification. Every property must therefore be used only after Attach has run.
 */
using System;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Model.PhotoMovie;
namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
	/// <summary>
	/// イメージブラシクラス
	/// </summary>
	public class ImageBrushViewModel : ResourceViewModelBase
	{
		/// <summary>
		/// Typed view of the attached model, assigned only in Parse; until then any property access
		/// dereferences null and throws NullReferenceException.
		/// </summary>
		private ImageBrush _imagebrush;
		public ImageBrushViewModel(ContextHandlerViewModel handler) : base(handler) { }
		/// <summary>
		/// The base runs first, so a null element is rejected there with ParameterIsNothing before
		/// the cast; a wrong type then fails with CastFailed, and the message carries the element's
		/// actual runtime type name.
		/// </summary>
		protected override void Parse(IBasicModelElement elm)
		{
			base.Parse(elm);
			_imagebrush = elm as ImageBrush;
			if (_imagebrush == null)
				throw new PhotoMovieException(BasicErrorCode.CastFailed, "(ImageBrush):" + elm.GetType().FullName, this.GetType());
		}
		//*********************************************************************
		//*********************************************************************
		//*********************************************************************
		//*********************************************************************
		public override string TargetModel { get { return "ImageBrush"; } }
		/// <summary>
		/// Model and control use the same name string for this brush.
		/// </summary>
		public override string TargetControl { get { return "ImageBrush"; } }
		/// <summary>
		/// Each enum property is tagged with an EnumConverter over its own WPF enum type.
		/// </summary>
		[ConverterAttribute(typeof(EnumConverter<System.Windows.Media.AlignmentX>))]
		public System.Windows.Media.AlignmentX AlignmentX
		{
			get { return _imagebrush.AlignmentX; }
			set
			{
				_imagebrush.AlignmentX = value;
				RaisePropertyChanged("AlignmentX");
			}
		}
		[ConverterAttribute(typeof(EnumConverter<System.Windows.Media.AlignmentY>))]
		public System.Windows.Media.AlignmentY AlignmentY
		{
			get { return _imagebrush.AlignmentY; }
			set
			{
				_imagebrush.AlignmentY = value;
				RaisePropertyChanged("AlignmentY");
			}
		}
		/// <summary>
		/// The image source is kept as a plain string and, unlike the other properties, has no
		/// converter attribute.
		/// </summary>
		public String ImageSource
		{
			get { return _imagebrush.ImageSource; }
			set
			{
				 _imagebrush.ImageSource = value;
				 RaisePropertyChanged("ImageSource");
			}
		}
		[ConverterAttribute(typeof(EnumConverter<System.Windows.Media.Stretch>))]
		public System.Windows.Media.Stretch Stretch
		{
			get { return _imagebrush.Stretch; }
			set
			{
				_imagebrush.Stretch = value;
				RaisePropertyChanged("Stretch");
			}
		}
		[ConverterAttribute(typeof(EnumConverter<System.Windows.Media.TileMode>))]
		public System.Windows.Media.TileMode TileMode
		{
			get { return _imagebrush.TileMode; }
			set
			{
				_imagebrush.TileMode = value;
				RaisePropertyChanged("TileMode");
			}
		}
		/// <summary>
		/// The viewbox is a WPF Rect, tagged with RectConverter.
		/// </summary>
		[ConverterAttribute(typeof(RectConverter))]
		public System.Windows.Rect Viewbox
		{
			get { return _imagebrush.Viewbox; }
			set
			{
				_imagebrush.Viewbox = value;
				RaisePropertyChanged("Viewbox");
			}
		}
	}
}
