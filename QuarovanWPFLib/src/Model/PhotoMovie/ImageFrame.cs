/*
 * Describes an image frame through seven named attributes created in the constructor: a source
 * string, arrays of cell widths and heights, a stretch mode, a wrap thickness and two spacing
 * values. Each property forwards to its attribute's TargetString, TargetObject or Value, so the
 * attributes are the only storage. The view model name sits in one static field that all instances
 * share, so assigning ViewModelCreate changes TargetViewModel for every ImageFrame at once.
 */
using System.Xml.XPath;
using System.Windows;
using System.Xaml;
using System.ComponentModel;

using Quarovan.WPFLib.Common;
using ThicknessConverter = Quarovan.WPFLib.Common.ThicknessConverter;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
	public class ImageFrame : BaseElement
	{
        private IAttribute _source;
        private IAttribute _cellwidth;
        private IAttribute _cellheight;
        private IAttribute _frametype;
        private IAttribute _framewrap;
        private IAttribute _framespacinghorz;
        private IAttribute _framespacingvert;

        public ImageFrame()
        {
            _source = CreateStringAttribute("Source", string.Empty);
            // Cell widths and heights start as empty arrays, so a fresh frame holds no cell sizes.
            // Both arrays are read and written through DoubleArrayConverter.
            _cellwidth = CreateObjectAttribute("CellWidth", new DoubleArrayConverter(), typeof(double[]), new double[] {  });
            _cellheight = CreateObjectAttribute("CellHeight", new DoubleArrayConverter(), typeof(double[]), new double[] { });
            _frametype = CreateObjectAttribute("FrameType", new EnumConverter<FrameStretch>(), typeof(FrameStretch), FrameStretch.Stretch);
            _framewrap = CreateObjectAttribute("FrameWrap", new ThicknessConverter(), typeof(Thickness), new Thickness(0.0, 0.0, 0.0, 0.0));
            // Both spacing values default to -1.0, while FrameSpacing in ImagePartFrame defaults
            // to 0.0.
            _framespacinghorz = CreateValueAttribute("FrameSpacingHorz", -1.0);
            _framespacingvert = CreateValueAttribute("FrameSpacingVert", -1.0);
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

        public double[] CellWidth
        {
            get
            {
                return (double[])_cellwidth.TargetObject;
            }
            set
            {
                _cellwidth.TargetObject = value;
            }
        }

        public double[] CellHeight
        {
            get
            {
                return (double[])_cellheight.TargetObject;
            }
            set
            {
                _cellheight.TargetObject = value;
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
                // Thickness is a struct, so the cast unboxes a copy. Edits to the returned value
                // reach the attribute only when it is assigned back through the setter.
                return (Thickness)_framewrap.TargetObject;
            }
            set
            {
                _framewrap.TargetObject = value;
            }
        }

        public double FrameSpacingHorz
        {
            get
            {
                return _framespacinghorz.Value;
            }
            set
            {
                _framespacinghorz.Value = value;
            }
        }

        public double FrameSpacingVert
        {
            get
            {
                return _framespacingvert.Value;
            }
            set
            {
                _framespacingvert.Value = value;
            }
        }

        /// <summary>
        /// This field is static and shared by all ImageFrame instances. TargetViewModel reads it on
        /// every call, so a change made through ViewModelCreate also applies to objects that
        /// already exist.
        /// </summary>
        private static string _targetviewmodel = "ImageFrameViewModel";

        public static string ViewModelCreate
        {
            get { return ImageFrame._targetviewmodel; }
            set { ImageFrame._targetviewmodel = value; }
        }

        public override string TargetViewModel
        {
            get { return _targetviewmodel; }
        }

	}


}
