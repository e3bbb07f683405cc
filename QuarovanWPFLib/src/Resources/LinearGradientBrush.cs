/*
 * Builds a linear gradient brush from a start point, an end point and a collection of GradientStop
 * objects. DataBinding binds these and then copies the stops into an array of CD2DGradientStop
 * values. GetResource passes that array, with a matrix read from Parent, to the render target.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Resources {
	public class LinearGradientBrush : ResourceBase {
    public LinearGradientBrush()
      : base() {
      // Starts with an empty stop array, so GetResource called before any binding passes zero
      // stops rather than null.
      D2DGradientStops = new CD2DGradientStop[0];
      SetValue(GradientStopsProperty, new ObservableCollection<GradientStop>());
    }

    protected override void DataBinding(object source) {
      BasicChildControlBase.DoBind(this, StartPointProperty, source);
      BasicChildControlBase.DoBind(this, EndPointProperty, source);
      BasicChildControlBase.DoBind(this, GradientStopsProperty, source);

      base.DataBinding(source);
      // Runs after all bindings so the array is taken from the bound collection.
      // RecreateGradientStop is called only here, so later edits to GradientStops are not seen
      // until DataBinding runs again.
      RecreateGradientStop();
    }

    /// <summary>
    /// Copies each stop's offset and color in collection order. For example, three stops give a
    /// three-element array whose index 0 comes from the first stop, and an empty collection gives
    /// an empty array.
    /// </summary>
    private void RecreateGradientStop() {
      D2DGradientStops = new CD2DGradientStop[GradientStops.Count];
      int i = 0;
      foreach (GradientStop gs in GradientStops) {
        var target = new CD2DGradientStop(gs.Offset, gs.Color);
        D2DGradientStops[i++] = target;
      }
    }

    /// <summary>
    /// Reads the property named by MatrixPattern from Parent, or BrushLocalMatrix when the name is
    /// empty. It returns null when the value is not a DesignMatrix4x4.
    /// </summary>
    protected DesignMatrix4x4 GetMatrixPattern() {
      string matrixpattern = this.MatrixPattern;
      if (String.IsNullOrEmpty(matrixpattern)) {
        matrixpattern = "BrushLocalMatrix";
      }
      object matrixobj = ViewModelHelper.GetPropValue(Parent, matrixpattern);
      return matrixobj as DesignMatrix4x4;
    }

    protected override CD2DResource GetResource(CD2DRenderTarget rendertarget) {
      if (rendertarget == null) {
        return null;
      }

      // A null render target yields no brush. Otherwise the endpoints, the stop array and the
      // looked-up matrix, which may be null, go to the render target.
      return rendertarget.CreateD2DLinearGradientBrush(StartPoint, EndPoint, D2DGradientStops, GetMatrixPattern());
    }

    private CD2DGradientStop[] D2DGradientStops { get; set; }

    /// <summary>
    /// Read through GetAnimateValue, unlike MatrixPattern and GradientStops, which use GetValue.
    /// The registered defaults run from (0,0) to (1,1).
    /// </summary>
    public Point StartPoint {
      get {
        return (Point)GetAnimateValue(StartPointProperty);
      }
      set {
        SetValue(StartPointProperty, value);
      }
    }

    public Point EndPoint {
      get {
        return (Point)GetAnimateValue(EndPointProperty);
      }
      set {
        SetValue(EndPointProperty, value);
      }
    }

    public string MatrixPattern { 
      get {
        return (string)GetValue(MatrixPatternProperty);
      }
      set {
        SetValue(MatrixPatternProperty, value);
      }
    }

    public ObservableCollection<GradientStop> GradientStops { 
      get {
        return (ObservableCollection<GradientStop>)GetValue(GradientStopsProperty);
      }
      set {
        SetValue(GradientStopsProperty, value);
      }
    }

    public static readonly DependencyProperty StartPointProperty =
        DependencyProperty.Register(
          "StartPoint",
          typeof(Point),
          typeof(LinearGradientBrush),
			 new PropertyMetadata(new Point(0.0, 0.0))
        );

    public static readonly DependencyProperty EndPointProperty =
        DependencyProperty.Register(
          "EndPoint",
          typeof(Point),
          typeof(LinearGradientBrush),
			 new PropertyMetadata(new Point(1.0, 1.0))
        );

    public static readonly DependencyProperty MatrixPatternProperty =
        DependencyProperty.Register(
          "MatrixPattern",
          typeof(string),
          typeof(LinearGradientBrush),
			 new PropertyMetadata(string.Empty)
        );

    /// <summary>
    /// Each brush is given its own collection instance in the constructor.
    /// </summary>
    public static readonly DependencyProperty GradientStopsProperty =
        DependencyProperty.Register(
          "GradientStops",
          typeof(ObservableCollection<GradientStop>),
          typeof(LinearGradientBrush),
			 new PropertyMetadata(new ObservableCollection<GradientStop>())
        );
  }
}
