/*
 * Holds the export choices: file name, container format, compression preset, bitrate and output
 * resolution. Each setter raises a change notification. Three fixed lists supply the selectable
 * options, each pairing an enum value with display text. Resolution entries also record the movie
 * format they belong to: the device presets are all MP4 and the generic resolutions are all WMV.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Quarovan.WPFLibCore;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.Common;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;

namespace TiltShiftStudio.ViewModels
{
	public class MovieExportViewModel : VMBase
	{
		/// <summary>
		/// The defaults are this file name, MP4, middle compression and source resolution.
		/// </summary>
		private String _fileName = "TiltShiftMovie";
		public String FileName
		{
			get { return _fileName; }
			set { _fileName = value; OnPropertyChanged("FileName"); }
		}

		private MovieFormat _format = MovieFormat.MP4;
		public MovieFormat Format
		{
			get { return _format; }
			set { _format = value; OnPropertyChanged("Format"); }
		}

		private OutputVideoRate _videorate = OutputVideoRate.MiddleCompress;
		public OutputVideoRate VideoRate
		{
			get { return _videorate; }
			set { _videorate = value; OnPropertyChanged("VideoRate"); }
		}

		/// <summary>
		/// Bitrate has no initializer and starts at 0, and nothing in this class links it to
		/// VideoRate.
		/// </summary>
		private long _bitrate;
		public long Bitrate
		{
			get { return _bitrate; }
			set { _bitrate = value; OnPropertyChanged("Bitrate"); }
		}

		private OutputResolution _resolution = OutputResolution.Source;
		public OutputResolution Resolution
		{
			get { return _resolution; }
			set { _resolution = value; OnPropertyChanged("Resolution"); }
		}

		/// <summary>
		/// Rate choices in the order low, middle, high compression, with captions taken from
		/// resources so they follow the UI culture.
		/// </summary>
		private List<OutputVideoRateInfo> _outputVideoRateInfoList = new List<OutputVideoRateInfo>
		{	new OutputVideoRateInfo(OutputVideoRate.LowCompress, Properties.Resources.VideoRateLowCompress), 
			new OutputVideoRateInfo(OutputVideoRate.MiddleCompress, Properties.Resources.VideoRateMiddleCompress), 
			new OutputVideoRateInfo(OutputVideoRate.HighCompress, Properties.Resources.VideoRateHighCompress),
		};
		public List<OutputVideoRateInfo> OutputVideoRateInfoList
		{
			get { return _outputVideoRateInfoList; }
			set { _outputVideoRateInfoList = value; OnPropertyChanged("OutputVideoRateInfoList"); }
		}

		/// <summary>
		/// Device presets, each tagged MP4; the caption carries the pixel size for display, while
		/// the enum value identifies the choice.
		/// </summary>
		private List<OutputResolutionInfo> _outputHWInfoList = new List<OutputResolutionInfo>
		{	new OutputResolutionInfo(OutputResolution.PSP, "SONY PlayStation Portable(480x270)", MovieFormat.MP4), 
			new OutputResolutionInfo(OutputResolution.XGA_iPad, "Apple iPad (1024x768)", MovieFormat.MP4), 
			new OutputResolutionInfo(OutputResolution.VGA_iPhone3G, "Apple iPhone3G (640x480)", MovieFormat.MP4),
			new OutputResolutionInfo(OutputResolution.SVGA_iPhone4, "Apple iPhone4  (960x640)", MovieFormat.MP4), 
			new OutputResolutionInfo(OutputResolution.VGA_iPodTouch, "Apple iPod touch (640x480)", MovieFormat.MP4), 
			new OutputResolutionInfo(OutputResolution.SVGA_Touch4G, "Apple iPod touch 4G(960x640)", MovieFormat.MP4), 
			new OutputResolutionInfo(OutputResolution.VGA_HTCDesire, "HTC Desire (720x480)", MovieFormat.MP4), 
			new OutputResolutionInfo(OutputResolution.VGA_GALAXY_S, "Samsung GALAXY S (800x480)", MovieFormat.MP4), 
			new OutputResolutionInfo(OutputResolution.VGA_XPERIA_X10, "SonyEricsson XPERIA X10 (720x480)", MovieFormat.MP4), 
		};
		public List<OutputResolutionInfo> OutputHWInfoList
		{
			get { return _outputHWInfoList; }
			set { _outputHWInfoList = value; OnPropertyChanged("OutputHWInfoList"); }
		}

		/// <summary>
		/// Generic resolutions, each tagged WMV; Source comes first and matches the default of
		/// Resolution.
		/// </summary>
		private List<OutputResolutionInfo> _outputResolutionInfoList = new List<OutputResolutionInfo>
		{	new OutputResolutionInfo(OutputResolution.Source, Properties.Resources.Resolution_Source, MovieFormat.WMV), 
			new OutputResolutionInfo(OutputResolution.QVGA, Properties.Resources.Resolution_QVGA, MovieFormat.WMV), 
			new OutputResolutionInfo(OutputResolution.VGA, Properties.Resources.Resolution_VGA, MovieFormat.WMV),
			new OutputResolutionInfo(OutputResolution.HIVISION, Properties.Resources.Resolution_HIVISION, MovieFormat.WMV), 
		};
		public List<OutputResolutionInfo> OutputResolutionInfoList
		{
			get { return _outputResolutionInfoList; }
			set { _outputResolutionInfoList = value; OnPropertyChanged("OutputResolutionInfoList"); }
		}
	}

	/// <summary>
	/// A fixed pair of rate and caption; both are set only in the constructor, so no change
	/// notification is ever needed.
	/// </summary>
	public class OutputVideoRateInfo : VMBase
	{
		public OutputVideoRateInfo(OutputVideoRate type, String caption)
		{
			rateType = type;
			typeCaption = caption;
		}

		public String typeCaption { get; private set; }
		public OutputVideoRate rateType { get; private set; }
	}

	/// <summary>
	/// An immutable record: the setters are private and only the constructor assigns them.
	/// </summary>
	public class OutputResolutionInfo
	{
		public OutputResolutionInfo(OutputResolution resolution, String caption, MovieFormat format)
		{
			resolutionType = resolution;
			typeCaption = caption;
			videoFormat = format;
		}

		public OutputResolution resolutionType { get; private set; }
		public String typeCaption { get; private set; }
		public MovieFormat videoFormat { get; private set; }
	}
}
