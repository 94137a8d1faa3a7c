// Stand-in for AvalonDock's LayoutAnchorableItem (Dirkster.AvalonDock, not served here): the
// element that DockingManager.LayoutItemContainerStyle styles for each panel; its DataContext
// is itself, so the style binds Title and ContentId to Model.Title and Model.ContentId.
using System.Windows;
using AvalonDock.Layout;

namespace AvalonDock.Controls
{
    public class LayoutAnchorableItem : FrameworkElement
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(LayoutAnchorableItem));

        public static readonly DependencyProperty ContentIdProperty =
            DependencyProperty.Register(nameof(ContentId), typeof(string), typeof(LayoutAnchorableItem));

        internal LayoutAnchorableItem(LayoutContent model, Style style)
        {
            Model = model;
            DataContext = this;
            Style = style;
        }

        public object Model { get; }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string ContentId
        {
            get { return (string)GetValue(ContentIdProperty); }
            set { SetValue(ContentIdProperty, value); }
        }

        internal LayoutContent Content => (LayoutContent)Model;

        internal string ShownTitle => Title ?? Content.Title;

        internal string ShownContentId => ContentId ?? Content.ContentId;
    }
}
