/*
 * Describes an image part frame through nine named attributes created in the constructor. They
 * cover a source string, a cell-size array, an edge value, a stretch mode, a wrap thickness,
 * spacing, offset, a size cap and an auto-fit flag. No property stores anything itself; each
 * forwards to its attribute's TargetString, TargetObject or Value. As in ImageFrame, the view
 * model name lives in a single static field, so assigning ViewModelCreate changes TargetViewModel
 * for all instances.
 */
using System.Xml.XPath;
using System.Windows;
using System.Xaml;
using System.ComponentModel;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using ThicknessConverter = Quarovan.WPFLib.Common.ThicknessConverter;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
	public class ImagePartFrame : BaseElement
	{
        private IAttribute _source;
        private IAttribute _cellsize;
        private IAttribute _frameedge;
        private IAttribute _frametype;
        private IAttribute _framewrap;
        private IAttribute _framespacing;
        private IAttribute _offset;
        private IAttribute _sizecap;
        private IAttribute _autofit;

        public ImagePartFrame()
        {
            _source = CreateStringAttribute("Source", string.Empty);
            // A single CellSize array takes the place of ImageFrame's separate width and height
            // arrays, and it starts empty.
            _cellsize = CreateObjectAttribute("CellSize", new DoubleArrayConverter(), typeof(double[]), new double[] { });
            // FrameEdge defaults to EdgeParam.Top and FrameType to Stretch. Both go to and from
            // text through the generic EnumConverter.
            _frameedge = CreateObjectAttribute("FrameEdge", new EnumConverter<EdgeParam>(), typeof(EdgeParam),EdgeParam.Top);
            _frametype = CreateObjectAttribute("FrameType", new EnumConverter<FrameStretch>(), typeof(FrameStretch), FrameStretch.Stretch);
            _framewrap = CreateObjectAttribute("FrameWrap", new ThicknessConverter(), typeof(Thickness), new Thickness(0.0, 0.0, 0.0, 0.0));
            // Spacing and Offset default to 0.0 and SizeCap defaults to -1.0. All three are plain
            // double value attributes.
            _framespacing = CreateValueAttribute("FrameSpacing", 0.0);
            _offset = CreateValueAttribute("Offset", 0.0);
            _sizecap = CreateValueAttribute("SizeCap", -1.0);
            // AutoFit is an object attribute typed bool with BoolConverter, so its getter has to
            // unbox TargetObject instead of reading Value.
            _autofit = CreateObjectAttribute("AutoFit", new BoolConverter(), typeof(bool), false);
        }

        public string Source
        {
            get
            {
                return _source.TargetString;
            }
            set
            {
                _source.TargetString = value;
            }
        }

        public double[] CellSize
        {
            get
            {
                return (double[])_cellsize.TargetObject;
            }
            set
            {
                _cellsize.TargetObject = value;
            }
        }

        public EdgeParam FrameEdge
        {
            get
            {
                return  (EdgeParam)_frameedge.TargetObject;
            }
            set
            {
                _frameedge.TargetObject = value;
            }
        }

        public FrameStretch FrameType
        {
            get
            {
                return (FrameStretch)_frametype.TargetObject;
            }
            set
            {
                _frametype.TargetObject = value;
            }
        }

        public Thickness FrameWrap
        {
            get
            {
                return (Thickness)_framewrap.TargetObject;
            }
            set
            {
                _framewrap.TargetObject = value;
            }
        }

        public double FrameSpacing
        {
            get
            {
                return _framespacing.Value;
            }
            set
            {
                _framespacing.Value = value;
            }
        }

        public double Offset
        {
            get
            {
                return _offset.Value;
            }
            set
            {
                _offset.Value = value;
            }
        }

        public double SizeCap
        {
            get
            {
                return _sizecap.Value;
            }
            set
            {
                _sizecap.Value = value;
            }
        }

        public bool AutoFit
        {
            get
            {
                // Unboxing throws if TargetObject is null or not a bool. The constructor's default
                // of false means a value is there from the start.
                return (bool)_autofit.TargetObject;
            }
            set
            {
                _autofit.TargetObject = value;
            }

        }
        /// <summary>
        /// This field is shared by every ImagePartFrame and TargetViewModel returns it directly, so
        /// ViewModelCreate works as a class-wide setting.
        /// </summary>
        private static string _targetviewmodel = "ImagePartFrameViewModel";

        public static string ViewModelCreate
        {
            get { return ImagePartFrame._targetviewmodel; }
            set { ImagePartFrame._targetviewmodel = value; }
        }

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }
	}

}
