/*
 * Base for the panel view models. It offers two observable text properties and subscribe,
 * unsubscribe and dispose hooks for subclasses to override. The base Dispose removes every
 * WeakReferenceMessenger registration of the instance, and the main view model relies on this when
 * it hides a panel or closes the window.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

namespace CalvaBex.Model
{
    public partial class ViewModelBase : ObservableObject
    {
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        [ObservableProperty]
        private string title;

        [ObservableProperty]
        private string content;

        public virtual void SubscribeMessage() { }

        public virtual void UnsubscribeMessage() { }

        public virtual void Dispose()
        {
            WeakReferenceMessenger.Default.UnregisterAll(this);
        }
    }
}
