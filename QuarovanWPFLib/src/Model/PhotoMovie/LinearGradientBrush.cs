/*
 * Models a linear gradient brush. The start point, end point and MatrixPattern string sit in
 * attribute objects, while the gradient stops live in an observable collection that is output,
 * copied and filled separately from those attributes.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Xml.XPath;
using System.Xml;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
	public class LinearGradientBrush : BaseElement
	{
		public LinearGradientBrush() : base()
		{
			_startpoint = CreateObjectAttribute("StartPoint",
				new Common.PointConverter(),
				typeof(Point),
				new Point(0.0, 0.0));
			_endpoint = CreateObjectAttribute("EndPoint",
				new Common.PointConverter(),
				typeof(Point),
				new Point(1.0, 1.0));
			_matrixpattern = CreateStringAttribute("MatrixPattern", "");
			GradientStops = new ObservableCollection<Common.GradientStop>();
		}

		/// <summary>
		/// Writes the base element first, then one custom object attribute per stop in collection
		/// order, so the output keeps the stops in the same order.
		/// </summary>
		protected override void OutputElement(IXPathNavigable dest, XmlDocument xmldoc)
		{
			base.OutputElement(dest, xmldoc);
			foreach (var item in GradientStops) {
				OutputCustomObjectAttribute(dest, xmldoc, item);
			}
		}

		/// <summary>
		/// Appends new GradientStop objects carrying each source stop's Color and Offset without
		/// clearing the existing stops, so copying into a brush that already has stops adds to
		/// them. A source of any other type copies only the base part.
		/// </summary>
		public override void Copy(IBasicModelElement source)
		{
			base.Copy(source);
			var elm = source as LinearGradientBrush;
			if (elm != null) {
				foreach (var s in elm.GradientStops) {
					var gs = new Common.GradientStop()
					{
						Color = s.Color,
						Offset = s.Offset,
					};
					GradientStops.Add(gs);
				}
			}
		}

		/// <summary>
		/// Builds one stop from an XML node through SetAttribute and appends it, so stops end up in
		/// the order this method is called.
		/// </summary>
		public void AddGradientStop(IXPathNavigable elm)
		{
			var gs = new Common.GradientStop();
			SetAttribute(gs, elm);
			GradientStops.Add(gs);
		}

		public Point StartPoint
		{
			get { return (Point) _startpoint.TargetObject; }
			set { _startpoint.TargetObject = value; }
		}

		public Point EndPoint
		{
			get { return (Point) _endpoint.TargetObject; }
			set { _endpoint.TargetObject = value; }
		}

		public string MatrixPattern
		{
			get { return _matrixpattern.TargetString; }
			set { _matrixpattern.TargetString = value; }
		}

		public ObservableCollection<Common.GradientStop> GradientStops
		{
			get;
			private set;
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

		IAttribute _startpoint;
		IAttribute _endpoint;
		IAttribute _matrixpattern;

		private static string _targetviewmodel = "LinearGradientBrushViewModel";
	}
}
