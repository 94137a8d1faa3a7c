// Stand-in for Microsoft.Xaml.Behaviors.Wpf (package not served here): a trigger runs its actions;
// EventTrigger does so each time the element it is attached to raises the event named EventName.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

namespace Microsoft.Xaml.Behaviors
{
    [ContentProperty("Actions")]
    public abstract class TriggerBase : Freezable
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(Actions), typeof(TriggerActionCollection), typeof(TriggerBase), new PropertyMetadata(null));

        public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

        protected TriggerBase()
        {
            SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsProperty);

        protected DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = associatedObject;
            OnAttached();
        }

        internal void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }

        protected void InvokeActions(object parameter)
        {
            // Every action runs here, whereas the library's TriggerAction has an IsEnabled
            // property and skips actions that are disabled.
            foreach (TriggerAction action in Actions)
            {
                action.Invoke(parameter);
            }
        }
    }

    /// <summary>
    /// Listens only on the element it is attached to, whereas the library's EventTrigger can also
    /// listen on another object named by SourceObject or SourceName.
    /// </summary>
    public class EventTrigger : TriggerBase
    {
        public static readonly DependencyProperty EventNameProperty =
            DependencyProperty.Register(nameof(EventName), typeof(string), typeof(EventTrigger),
                new PropertyMetadata("Loaded", (d, e) => ((EventTrigger)d).Rehook((string)e.OldValue)));

        private Delegate _handler;

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        protected override void OnAttached()
        {
            Hook(EventName);
        }

        protected override void OnDetaching()
        {
            Unhook(EventName);
        }

        protected override Freezable CreateInstanceCore() => new EventTrigger();

        private void Rehook(string oldName)
        {
            if (AssociatedObject == null)
            {
                return;
            }
            Unhook(oldName);
            Hook(EventName);
        }

        private void Hook(string eventName)
        {
            EventInfo eventInfo = AssociatedObject.GetType().GetEvent(eventName);
            if (eventInfo == null)
            {
                throw new ArgumentException($"{AssociatedObject.GetType().Name} has no event {eventName}.");
            }
            MethodInfo onEvent = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);
            _handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, onEvent);
            eventInfo.AddEventHandler(AssociatedObject, _handler);
        }

        private void Unhook(string eventName)
        {
            if (_handler != null)
            {
                AssociatedObject.GetType().GetEvent(eventName)?.RemoveEventHandler(AssociatedObject, _handler);
                _handler = null;
            }
        }

        private void OnEvent(object sender, EventArgs eventArgs)
        {
            InvokeActions(eventArgs);
        }
    }
}
