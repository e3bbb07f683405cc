/*
 * Trigger action that answers a Prism interaction request by calling the public parameterless
 * Calculation method on the attached element, through the base class's reflection helper. The
 * request must carry InteractionRequestedEventArgs whose Context is a Confirmation. The
 * confirmation is marked true and the callback run even when no element is attached.
 */
namespace Quarovan.WPFLib.Behavior
{
    using System.Diagnostics.Contracts;
    using System.Windows.Interactivity;
    using Microsoft.Practices.Prism.Interactivity.InteractionRequest;

    /// <summary>
    /// PrismのExecuteCommandを起動するかわりに、任意のオブジェクトに対して
    /// 直接メソッド呼び出しを行うためのTrriggerAction
    /// for Calculation
    /// </summary>
    /// <remarks>
    /// <PRE>
    /// プロパティ値の変更が必ず後にくるため、画面の更新処理が必要な場合は、good.
    /// 値が変更されないとInvokeされないのが難点。状態での分岐等は難しい。
    /// </PRE>
    /// </remarks>
    public class CalculationAction : TriggerActionControlBase
    {
        /// <summary>
        /// Triggerの起動
        /// </summary>
        /// <param name="parameter">起動パラメータ(InteractionRequestedEventArgsが渡されてくると想定される)</param>
        protected override void Invoke(object parameter)
        {
            // A parameter of any other type makes this cast throw before the callback is run.
            InteractionRequestedEventArgs args = (InteractionRequestedEventArgs)parameter;
            Confirmation confirmation = (Confirmation)args.Context;

            if (this.AssociatedObject != null)
            {
                // 渡されてきたパラメータは使わない
                this.InvokeMethod(this.AssociatedObject, "Calculation");
            }


            // Confirme Stateの場合は、confirmation.Confirmedへの返事が必要。TriggerDetail<InteractionRequestedEventArgs>
            confirmation.Confirmed = true;
            args.Callback();
        }
    }
}
