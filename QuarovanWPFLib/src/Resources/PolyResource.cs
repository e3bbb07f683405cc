using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;

namespace Quarovan.WPFLib.Resources {
	/// <summary>
	/// Polygon that a child scene is drawn into. Data holds the corners as x,y pairs in the order
	/// left-top, right-top, right-bottom, left-bottom (PolyResourceViewModel.Data).
	/// </summary>
	public class PolyResource : ResourceBase {
    public static readonly DependencyProperty DataProperty =
        DependencyProperty.Register("Data", typeof(double[]), typeof(PolyResource),
          new PropertyMetadata(new double[] { 0, 0, 1, 0, 1, 1, 0, 1 }));

    protected override void DataBinding(object source) {
      BasicChildControlBase.DoBind(this, DataProperty, source);

      base.DataBinding(source);
    }

    public double[] Data {
      get { return (double[])GetAnimateValue(DataProperty); }
      set { SetValue(DataProperty, value); }
    }

    /// <summary>
    /// A new polygon each call (callers transform it in place), on the z = 0 plane.
    /// </summary>
    public CD3DSquarePoly GetPoly(long time) {
      CurrentTime = time;
      double[] data = Data;
      return new CD3DSquarePoly() {
        LTx = data[0], LTy = data[1],
        RTx = data[2], RTy = data[3],
        RBx = data[4], RBy = data[5],
        LBx = data[6], LBy = data[7],
      };
    }
  }
}
