/*
 * Exposes a LinearGradientBrush model element to the view: its start and end points, its matrix
 * pattern string and its gradient stops. Attach on the base calls Parse, which lets the base store
 * the element and its animations and then casts to the typed model. Each setter writes through to
 * the model and raises a change notification.
 */
using System;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Model.PhotoMovie;
using System.Collections.ObjectModel;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
	/// <summary>
	/// 線形グラデーションブラシクラス
	/// </summary>
	public class LinearGradientBrushViewModel : ResourceViewModelBase
	{
		/// <summary>
		/// Set only by Parse; every property dereferences it, so all access must come after Attach.
		/// </summary>
		private LinearGradientBrush _lineargradient;
		public LinearGradientBrushViewModel(ContextHandlerViewModel handler) : base(handler) { }
		/// <summary>
		/// Base first, which throws ParameterIsNothing on null; a non-LinearGradientBrush element
		/// then fails with CastFailed and its runtime type name.
		/// </summary>
		protected override void Parse(IBasicModelElement elm)
		{
			base.Parse(elm);
			_lineargradient = elm as LinearGradientBrush;
			if (_lineargradient == null)
				throw new PhotoMovieException(BasicErrorCode.CastFailed, "(LinearGradientBrush):" + elm.GetType().FullName, this.GetType());
		}
		//*********************************************************************
		//*********************************************************************
		//*********************************************************************
		//*********************************************************************
		public override string TargetModel { get { return "LinearGradientBrush"; } }
		public override string TargetControl { get { return "LinearGradientBrush"; } }
		/// <summary>
		/// Both endpoints are WPF Points, tagged with PointConverter.
		/// </summary>
		[ConverterAttribute(typeof(PointConverter))]
		public System.Windows.Point StartPoint
		{
			get { return _lineargradient.StartPoint; }
			set
			{
				_lineargradient.StartPoint = value;
				RaisePropertyChanged("StartPoint");
			}
		}
		[ConverterAttribute(typeof(PointConverter))]
		public System.Windows.Point EndPoint
		{
			get { return _lineargradient.EndPoint; }
			set
			{
				_lineargradient.EndPoint = value;
				RaisePropertyChanged("EndPoint");
			}
		}
		/// <summary>
		/// Plain string passed through to the model with no converter attribute.
		/// </summary>
		public String MatrixPattern
		{
			get { return _lineargradient.MatrixPattern; }
			set
			{
				_lineargradient.MatrixPattern = value;
				RaisePropertyChanged("MatrixPattern");
			}
		}
		/// <summary>
		/// Read-only: it hands out whatever collection the model's GradientStops returns, so stops
		/// are edited through that collection, and there is no setter to swap it out.
		/// </summary>
		public ObservableCollection<GradientStop> GradientStops
		{
			get { return _lineargradient.GradientStops; }
		}
	}
}
