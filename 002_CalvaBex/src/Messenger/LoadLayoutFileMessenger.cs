/*
 * A message carrying a single bool, sent through the CommunityToolkit messenger.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace CalvaBex.Messenger
{
    internal class LoadLayoutFileMessenger : ValueChangedMessage<bool>
    {
        public LoadLayoutFileMessenger(bool isLoad) : base(isLoad)
        {
        }
    }
}
