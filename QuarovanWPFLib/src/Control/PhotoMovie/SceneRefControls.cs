/*
 * Two controls that draw nothing and only carry one value from the scene to a template: a double
 * and a string. Each binds ObjectName, Active and Value to its view model before the base class
 * adds its own bindings. Each reads Value through the base class's GetAnimateValue rather than
 * GetValue.
 */
using System.Windows;

namespace Quarovan.WPFLib.Control.PhotoMovie
{
    /// <summary>
    /// シーンがテンプレートへ渡す数値(SceneDoubleRefViewModel)のコントロール
    /// 描画するものはなく、値(Value)を持つだけです。
    /// </summary>
    public class SceneDoubleRefControl : ChildControlBase
    {
        /// <summary>
        /// Binds the three properties this control exposes, then lets the base class bind the rest.
        /// </summary>
        protected override void DataBinding()
        {
            DoBind(ObjectNameProperty);
            DoBind(ActiveProperty);
            DoBind(ValueProperty);
            base.DataBinding();
        }

        public double Value
        {
            // The cast assumes GetAnimateValue hands back a boxed double for this property.
            get { return (double)GetAnimateValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Defaults to 0.0. AffectsRender invalidates rendering whenever the value changes, even
        /// though this control draws nothing itself.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(SceneDoubleRefControl),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
    }

    /// <summary>
    /// シーンがテンプレートへ渡す文字列(SceneStringRefViewModel)のコントロール
    /// 描画するものはなく、値(Value)を持つだけです。
    /// </summary>
    public class SceneStringRefControl : ChildControlBase
    {
        protected override void DataBinding()
        {
            DoBind(ObjectNameProperty);
            DoBind(ActiveProperty);
            DoBind(ValueProperty);
            base.DataBinding();
        }

        public string Value
        {
            // The cast yields null if the stored value is null.
            get { return (string)GetAnimateValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Defaults to an empty string, so an unset Value reads as empty rather than null.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(SceneStringRefControl),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));
    }
}
