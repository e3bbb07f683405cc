/*
 * Describes an image brush through six stored attributes: two alignments, an image source kept as
 * plain text, stretch, tile mode and viewbox, each with a default set in the constructor. The WPF
 * enums go through the generic EnumConverter and the viewbox through RectConverter, and the typed
 * properties cast the stored objects back.
 */
using System.Windows;
using System.Windows.Media;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
	/// <summary>
	/// Inside this namespace the name ImageBrush resolves to this class, so the WPF brush from the
	/// imported System.Windows.Media has to be written fully qualified here.
	/// </summary>
	public class ImageBrush : BaseElement
	{
		public ImageBrush() : base()
		{
			_alignmentx = CreateObjectAttribute("AlignmentX",
				new Common.EnumConverter<AlignmentX>(),
				typeof(AlignmentX),
				AlignmentX.Center);
			_alignmenty = CreateObjectAttribute("AlignmentY",
				new Common.EnumConverter<AlignmentY>(),
				typeof(AlignmentY),
				AlignmentY.Center);
			// Only text is kept here, not a loaded image, and the default is the empty string
			// rather than null.
			_imagesource = CreateStringAttribute("ImageSource", string.Empty);
			_stretch = CreateObjectAttribute("Stretch",
				new Common.EnumConverter<Stretch>(),
				typeof(Stretch),
				Stretch.Fill);
			_tilemode = CreateObjectAttribute("TileMode",
				new Common.EnumConverter<TileMode>(),
				typeof(TileMode),
				TileMode.None);
			_viewbox = CreateObjectAttribute("Viewbox",
				new Common.RectConverter(),
				typeof(Rect),
				new Rect(0.0, 0.0, 1.0, 1.0));
		}

		public AlignmentX AlignmentX
		{
			get { return (AlignmentX) _alignmentx.TargetObject; }
			set { _alignmentx.TargetObject = value; }
		}

		public AlignmentY AlignmentY
		{
			get { return (AlignmentY) _alignmenty.TargetObject; }
			set { _alignmenty.TargetObject = value; }
		}

		public string ImageSource
		{
			get { return _imagesource.TargetString; }
			set { _imagesource.TargetString = value; }
		}

		public Stretch Stretch
		{
			get { return (Stretch) _stretch.TargetObject; }
			set { _stretch.TargetObject = value; }
		}

		public TileMode TileMode
		{
			get { return (TileMode) _tilemode.TargetObject; }
			set { _tilemode.TargetObject = value; }
		}

		public Rect Viewbox
		{
			get { return (Rect) _viewbox.TargetObject; }
			set { _viewbox.TargetObject = value; }
		}

		public static string ViewModelCreate
		{
			get { return _targetviewmodel; }
			set { _targetviewmodel = value; }
		}

		public override string TargetViewModel
		{
			get { return _targetviewmodel; }
		}


		IAttribute _alignmentx;
		IAttribute _alignmenty;
		IAttribute _imagesource;
		IAttribute _stretch;
		IAttribute _tilemode;
		IAttribute _viewbox;

		private static string _targetviewmodel = "ImageBrushViewModel";
	}
}
