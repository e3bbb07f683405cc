// Stand-in for Prism 4 (Microsoft.Practices.Prism): only the members this project calls.
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.ViewModel
{
    public abstract class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace Microsoft.Practices.Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> executeMethod;

        public DelegateCommand(Action<T> executeMethod)
        {
            this.executeMethod = executeMethod;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// CanExecute is fixed at true and CanExecuteChanged is never raised; Prism's
        /// DelegateCommand asks a canExecute delegate, which this stub cannot take.
        /// </summary>
        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => executeMethod((T)parameter);
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action executeMethod) : base(o => executeMethod()) { }
    }
}

namespace Microsoft.Practices.Prism.Interactivity.InteractionRequest
{
    /// <summary>
    /// Only Content is kept; Prism's Notification also has Title.
    /// </summary>
    public class Notification
    {
        public object Content { get; set; }
    }

    public class Confirmation : Notification
    {
        public bool Confirmed { get; set; }
    }

    public class InteractionRequestedEventArgs : EventArgs
    {
        public InteractionRequestedEventArgs(Notification context, Action callback)
        {
            Context = context;
            Callback = callback;
        }

        public Notification Context { get; }
        public Action Callback { get; }
    }

    public class InteractionRequest<T> where T : Notification
    {
        public event EventHandler<InteractionRequestedEventArgs> Raised;

        /// <summary>Raised を発火する。callback はハンドラ側が args.Callback() を呼んだときに context を渡して呼ばれる。</summary>
        public void Raise(T context, Action<T> callback)
        {
            Raised?.Invoke(this, new InteractionRequestedEventArgs(context, () => callback(context)));
        }
    }

    /// <summary>SourceObject に結びつけた InteractionRequest の Raised イベントで Actions を起動するトリガー</summary>
    public class InteractionRequestTrigger : System.Windows.Interactivity.EventTrigger
    {
        protected override string GetEventName() => "Raised";
    }
}
