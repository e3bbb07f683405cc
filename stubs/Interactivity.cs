// Stand-in for System.Windows.Interactivity (Blend SDK): only what this project's trigger actions need.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    public abstract class TriggerAction : DependencyObject
    {
        internal abstract void Attach(DependencyObject obj);

        /// <summary>
        /// Invoke runs with no IsEnabled check, since this stub has none; the Blend SDK's
        /// TriggerAction skips Invoke while IsEnabled is false.
        /// </summary>
        internal void CallInvoke(object parameter) => Invoke(parameter);

        protected abstract void Invoke(object parameter);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        public T AssociatedObject { get; private set; }

        internal override void Attach(DependencyObject obj) => AssociatedObject = obj as T;
    }

    /// <summary>Actions を持ち、発火時に各 Action の Invoke を呼ぶトリガーの基底</summary>
    [ContentProperty("Actions")]
    public abstract class TriggerBase : Freezable
    {
        public List<TriggerAction> Actions { get; } = new List<TriggerAction>();

        internal void Attach(DependencyObject obj)
        {
            Actions.ForEach(a => a.Attach(obj));
        }

        protected void InvokeActions(object parameter)
        {
            Actions.ForEach(a => a.CallInvoke(parameter));
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    /// <summary>SourceObject の GetEventName() という名前のイベントで Actions を起動するトリガー</summary>
    public abstract class EventTrigger : TriggerBase
    {
        /// <summary>
        /// Only a set SourceObject is hooked, so with none the trigger never fires; the Blend SDK's
        /// EventTrigger then listens on its attached object.
        /// </summary>
        public static readonly DependencyProperty SourceObjectProperty = DependencyProperty.Register("SourceObject", typeof(object), typeof(EventTrigger),
            new PropertyMetadata((d, e) => { ((EventTrigger)d).Hook(e.OldValue, false); ((EventTrigger)d).Hook(e.NewValue, true); }));

        public object SourceObject
        {
            get { return GetValue(SourceObjectProperty); }
            set { SetValue(SourceObjectProperty, value); }
        }

        protected abstract string GetEventName();

        private void Hook(object source, bool add)
        {
            EventInfo info = source?.GetType().GetEvent(GetEventName());
            if (info == null) return;
            Delegate handler = Delegate.CreateDelegate(info.EventHandlerType, this, typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic));
            if (add) info.AddEventHandler(source, handler); else info.RemoveEventHandler(source, handler);
        }

        private void OnEvent(object sender, EventArgs e) => InvokeActions(e);
    }

    /// <summary>Freezable のコレクションにして、トリガーの Binding が持ち主の DataContext を引き継げるようにする</summary>
    public sealed class TriggerCollection : FreezableCollection<TriggerBase>
    {
        internal TriggerCollection(DependencyObject owner)
        {
            ((INotifyCollectionChanged)this).CollectionChanged += (s, e) =>
            {
                // Removed triggers are not detached here, unlike the Blend SDK.
                if (e.NewItems != null) foreach (TriggerBase trigger in e.NewItems) trigger.Attach(owner);
            };
        }

        protected override Freezable CreateInstanceCore() => new TriggerCollection(null);
    }

    public static class Interaction
    {
        // "ShadowTriggers" so that XAML goes through GetTriggers instead of setting the property itself.
        private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction));

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            TriggerCollection triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null) obj.SetValue(TriggersProperty, triggers = new TriggerCollection(obj));
            return triggers;
        }
    }
}
