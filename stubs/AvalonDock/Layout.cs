// Stand-in for AvalonDock's layout model (Dirkster.AvalonDock, not served here): a panel's
// title, id (matched by the layout serializer), close flag, active flag and content.
namespace AvalonDock.Layout
{
    public abstract class LayoutContent
    {
        public string Title { get; set; }
        public string ContentId { get; set; }
        public bool CanClose { get; set; } = true;
        public bool IsActive { get; set; }
        public object Content { get; set; }
    }

    public class LayoutAnchorable : LayoutContent
    {
    }
}
