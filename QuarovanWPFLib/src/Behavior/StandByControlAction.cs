/*
 * Trigger action that passes a Prism interaction request on to one of several public methods on
 * the attached element. The method is chosen by the StandByControlParam value carried in the
 * confirmation's Content. The parameter must be InteractionRequestedEventArgs whose Context is a
 * Confirmation. After any dispatch, the confirmation is marked true and the callback run.
 */
namespace Quarovan.WPFLib.Behavior
{
    using System.Diagnostics.Contracts;
    using System.Windows.Interactivity;
    using Microsoft.Practices.Prism.Interactivity.InteractionRequest;

    /// <summary>
    /// PrismのExecuteCommandを起動するかわりに、任意のオブジェクトに対して
    /// 直接メソッド呼び出しを行うためのTrriggerAction
    /// for StandByControl
    /// </summary>
    /// <remarks>
    /// <PRE>
    /// プロパティ値の変更が必ず後にくるため、画面の更新処理が必要な場合は、good.
    /// 値が変更されないとInvokeされないのが難点。状態での分岐等は難しい。
    /// </PRE>
    /// </remarks>
    public class StandByControlAction : TriggerActionControlBase
    {
        /// <summary>
        /// Triggerの起動
        /// </summary>
        /// <param name="parameter">起動パラメータ(InteractionRequestedEventArgsが渡されてくると想定される)</param>
        protected override void Invoke(object parameter)
        {
            InteractionRequestedEventArgs args = (InteractionRequestedEventArgs)parameter;
            Confirmation confirmation = (Confirmation)args.Context;

            // Confirmation derives from Notification, so this is the same object.
            Notification notification = confirmation;
            // Content that is null or of another type, or a missing attached element, skips the
            // dispatch, but the request is still confirmed below.
            if (notification.Content is StandByControlParam && this.AssociatedObject != null)
            {
                StandByControlParam code = (StandByControlParam)notification.Content;
                // Each case calls the method whose name matches the enum member; for example,
                // StandByStop invokes the element's StandByStop method. Values without a case fall
                // through to default and invoke nothing.
                switch (code)
                {
                    case StandByControlParam.StandByPreview: this.InvokeMethod(this.AssociatedObject, "StandByPreview"); break;
                    case StandByControlParam.StandByPreRender: this.InvokeMethod(this.AssociatedObject, "StandByPreRender"); break;
                    case StandByControlParam.StandByStop: this.InvokeMethod(this.AssociatedObject, "StandByStop"); break;
                    case StandByControlParam.StandByRedraw: this.InvokeMethod(this.AssociatedObject, "StandByRedraw"); break;
                    case StandByControlParam.ReleasePreRender: this.InvokeMethod(this.AssociatedObject, "ReleasePreRender"); break;
                    case StandByControlParam.FinalizePreRender: this.InvokeMethod(this.AssociatedObject, "FinalizePreRender"); break;
                    default: break;
                }
            }

            // Confirme Stateの場合は、confirmation.Confirmedへの返事が必要。TriggerDetail<InteractionRequestedEventArgs>
            confirmation.Confirmed = true;
            // Confirmed is set before the callback runs, so the requester reads the request as
            // accepted.
            args.Callback();
        }
    }
}
