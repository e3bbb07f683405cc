/*
 * Single-color brush resource: Color is bound from the data source and, when a render target is
 * given, passed to CreateD2DSolidBrush.
 */
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Resources {
	public class SolidColorBrush : ResourceBase {
    public SolidColorBrush() 
      : base() {
    }

    protected override void DataBinding(object source) {
      BasicChildControlBase.DoBind(this, ColorProperty, source);

      base.DataBinding(source);
    }

    protected override CD2DResource GetResource(CD2DRenderTarget rendertarget) {
      // With no render target the brush yields null.
      if (rendertarget == null) {
        return null;
      }

      return rendertarget.CreateD2DSolidBrush(Color);
    }

    /// <summary>
    /// Read through GetAnimateValue, so brush creation uses that value rather than GetValue. The
    /// default is a new DesignColor().
    /// </summary>
    public DesignColor Color {
      get {
        return (DesignColor)GetAnimateValue(ColorProperty);
      }
      set {
        SetValue(ColorProperty, value);
      }
    }

    public static readonly DependencyProperty ColorProperty =
        DependencyProperty.Register(
          "Color",
          typeof(DesignColor),
          typeof(SolidColorBrush),
			 new PropertyMetadata(new DesignColor())
        );
  }
}
