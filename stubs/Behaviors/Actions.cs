// Stand-in for Microsoft.Xaml.Behaviors.Wpf (package not served here): actions a trigger runs;
// InvokeCommandAction executes Command with CommandParameter (or, without one, the event's
// arguments) when the command can execute.
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class TriggerAction : Freezable
    {
        internal void Invoke(object parameter)
        {
            InvokeCore(parameter);
        }

        protected abstract void InvokeCore(object parameter);
    }

    public sealed class TriggerActionCollection : FreezableCollection<TriggerAction>
    {
        protected override Freezable CreateInstanceCore() => new TriggerActionCollection();
    }

    public class InvokeCommandAction : TriggerAction
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        protected override void InvokeCore(object parameter)
        {
            // Without a locally set CommandParameter, this stub passes the event's arguments; the
            // library's InvokeCommandAction passes them only when PassEventArgsToCommand is true,
            // and passes null otherwise.
            object commandParameter = ReadLocalValue(CommandParameterProperty) == DependencyProperty.UnsetValue ? parameter : CommandParameter;
            if (Command != null && Command.CanExecute(commandParameter))
            {
                Command.Execute(commandParameter);
            }
        }

        protected override Freezable CreateInstanceCore() => new InvokeCommandAction();
    }
}
