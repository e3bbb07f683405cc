/*
 * Abstract base for trigger actions attached to a FrameworkElement. It exposes a bindable Command
 * dependency property and a helper that calls a public instance method by name on a target through
 * reflection, which the derived actions use from their Invoke overrides.
 */
namespace Quarovan.WPFLib.Behavior
{
    using System;
    using System.Diagnostics.Contracts;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interactivity;

    /// <summary>
    /// PrismのExecuteCommandを起動するかわりに、任意のオブジェクトに対して
    /// 直接メソッド呼び出しを行うためのTrriggerAction
    /// </summary>
    /// <remarks>
    /// <PRE>
    /// プロパティ値の変更が必ず後にくるため、画面の更新処理が必要な場合は、good.
    /// 値が変更されないとInvokeされないのが難点。状態での分岐等は難しい。
    /// 
    /// (参考）
    /// TriggerActionをdll化する場合、その方法。
    /// http://wpfsamples.codeplex.com/
    /// 
    /// 参考
    /// メソッドの動的呼び出し
    /// http://www.atmarkit.co.jp/fdotnet/chushin/kaeruc_16/kaeruc_16_02.html
    /// </PRE>
    /// </remarks>
    public abstract class TriggerActionControlBase : TriggerAction<FrameworkElement>
    {
        /// <summary>
        /// Commandに対応する　依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(TriggerActionControlBase), new UIPropertyMetadata());

        public TriggerActionControlBase()
            : base()
        {
        }

        /// <summary>
        /// 指定のオブジェクトのメソッドを起動する
        /// </summary>
        /// <param name="target"></param>
        /// <param name="method"></param>
        protected void InvokeMethod(Object target, string method)
        {
            // A null target or an empty method name returns quietly, so derived actions need no
            // checks of their own.
            if (target == null || string.IsNullOrEmpty(method))
            {
                return;
            }

            Type type = target.GetType();
            // Only a public, parameterless instance method matches, because no arguments are
            // passed. A name with no such method makes InvokeMember throw MissingMethodException,
            // and an exception raised inside the method arrives wrapped in
            // TargetInvocationException.
            type.InvokeMember(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, target, null, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 依存関係プロパティ Command : ExecuteCommand用のコマンドをセットする
        /// </summary>
        public ICommand Command
        {
            // The value lives in the dependency property system under CommandProperty, so it can
            // be set by a binding in XAML.
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
    }
}
