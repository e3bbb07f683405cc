// Stand-in for Telerik RadControls for WPF (Telerik.Windows.Controls): only what this project uses, each on the plain WPF control.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows.Controls
{
    public class RadWindow : Window
    {
        private bool? dialogResult;

        /// <summary>持ち主のコントロールを含むウィンドウをオーナーにする</summary>
        public new ContentControl Owner
        {
            get { return base.Owner; }
            set { base.Owner = value == null ? null : GetWindow(value); }
        }

        /// <summary>表示前にも Show() で開いたウィンドウにも設定できる結果 (ウィンドウは閉じない)</summary>
        public new bool? DialogResult
        {
            get { return dialogResult; }
            set { dialogResult = value; }
        }

        public static void Alert(DialogParameters parameters) => ShowMessage(parameters, MessageBoxButton.OK);

        public static void Confirm(DialogParameters parameters) => ShowMessage(parameters, MessageBoxButton.OKCancel);

        /// <summary>モーダルのメッセージを出し、閉じたときの選択を Closed で返してから戻る</summary>
        private static void ShowMessage(DialogParameters parameters, MessageBoxButton button)
        {
            // Header and Content appear only as text through Convert.ToString, and Theme is never
            // read, whereas Telerik's dialogs show them as content and apply the Theme.
            Window owner = parameters.Owner == null ? null : GetWindow(parameters.Owner);
            string text = Convert.ToString(parameters.Content), caption = Convert.ToString(parameters.Header);
            MessageBoxResult result = owner == null ? MessageBox.Show(text, caption, button) : MessageBox.Show(owner, text, caption, button);
            parameters.Closed?.Invoke(null, new WindowClosedEventArgs { DialogResult = result == MessageBoxResult.OK });
        }
    }

    public class DialogParameters
    {
        public ContentControl Owner { get; set; }
        public object Header { get; set; }
        public object Content { get; set; }
        public object Theme { get; set; }
        public EventHandler<WindowClosedEventArgs> Closed { get; set; }
    }

    public class WindowClosedEventArgs : EventArgs
    {
        public bool? DialogResult { get; set; }
    }

    public class Expression_DarkTheme
    {
    }

    public class RadButton : Button
    {
    }

    public class RadSlider : Slider
    {
    }

    public class RadRangeBaseValueChangedEventArgs : EventArgs
    {
    }

    /// <summary>数の入力欄: Value を表示し、Enter かフォーカスを離れたときに打ち込んだ数を Value にする</summary>
    public class RadNumericUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double?), typeof(RadNumericUpDown),
            new PropertyMetadata((d, e) => ((RadNumericUpDown)d).OnValueChanged()));

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event EventHandler<RadRangeBaseValueChangedEventArgs> ValueChanged;

        private void OnValueChanged()
        {
            Text = Value?.ToString(CultureInfo.CurrentCulture);
            ValueChanged?.Invoke(this, new RadRangeBaseValueChangedEventArgs());
        }

        /// <summary>数でない文字は Value を変えず、Value を表示し直す</summary>
        private void Commit()
        {
            double value;
            // A typed number is taken unclamped, with no spin buttons, whereas Telerik's
            // RadNumericUpDown keeps Value within Minimum and Maximum.
            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value)) Value = value;
            Text = Value?.ToString(CultureInfo.CurrentCulture);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            Commit();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter) Commit();
            base.OnKeyDown(e);
        }
    }

    /// <summary>
    /// IsBusy changes nothing on screen, whereas Telerik's RadBusyIndicator covers its content
    /// while IsBusy is true.
    /// </summary>
    public class RadBusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(RadBusyIndicator));

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }
    }
}
