/*
 * Exposes a SolidColorBrush model's colour for editing. The base Attach and Parse store the
 * element and its animations, then Parse here casts to the typed model, and the Color setter
 * writes through and notifies the view.
 */
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Model.PhotoMovie;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
	/// <summary>
	/// 単色ブラシクラス
	/// </summary>
	public class SolidColorBrushViewModel : ResourceViewModelBase
	{
		private SolidColorBrush _solidbrush;
		public SolidColorBrushViewModel(ContextHandlerViewModel handler) : base(handler) { }
		/// <summary>
		/// Base first, which throws ParameterIsNothing on null; a wrong element type then throws
		/// CastFailed with its runtime type name.
		/// </summary>
		protected override void Parse(IBasicModelElement elm)
		{
			base.Parse(elm);
			_solidbrush = elm as SolidColorBrush;
			if (_solidbrush == null)
				throw new PhotoMovieException(BasicErrorCode.CastFailed, "(SolidColorBrush):" + elm.GetType().FullName, this.GetType());
		}
		//*********************************************************************
		//*********************************************************************
		//*********************************************************************
		//*********************************************************************
		public override string TargetModel { get { return "SolidColorBrush"; } }
		public override string TargetControl { get { return "SolidColorBrush"; } }
		/// <summary>
		/// Color is the library's DesignColor and is converted with ColorParameterConverter.
		/// </summary>
		[ConverterAttribute(typeof(ColorParameterConverter))]
		public DesignColor Color
		{
			get { return _solidbrush.Color; }
			set
			{
				_solidbrush.Color = value;
				RaisePropertyChanged("Color");
			}
		}
	}
}
