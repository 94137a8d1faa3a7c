// Stand-in for AvalonDock's DockingManager (Dirkster.AvalonDock, not served here). Each
// LayoutContent in AnchorablesSource becomes a titled panel; the panels stand side by side with
// splitters between them. A panel shows its item through a ContentPresenter whose content is the
// item and whose template LayoutItemTemplateSelector picks. Items added to or removed from the
// source (INotifyCollectionChanged) add or remove panels. LayoutItemContainerStyle styles each
// panel's LayoutAnchorableItem (title, id); Theme colours the panels. XmlLayoutSerializer saves
// and restores the panels' order and widths by ContentId.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using AvalonDock.Controls;
using AvalonDock.Layout;
using AvalonDock.Themes;

namespace AvalonDock
{
    public class DockingManager : Control
    {
        public static readonly DependencyProperty AnchorablesSourceProperty =
            DependencyProperty.Register(nameof(AnchorablesSource), typeof(IEnumerable), typeof(DockingManager),
                new PropertyMetadata(null, (d, e) => ((DockingManager)d).OnAnchorablesSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));

        public static readonly DependencyProperty LayoutItemTemplateSelectorProperty =
            DependencyProperty.Register(nameof(LayoutItemTemplateSelector), typeof(DataTemplateSelector), typeof(DockingManager),
                new PropertyMetadata(null, (d, e) => ((DockingManager)d).RebuildPanels()));

        public static readonly DependencyProperty LayoutItemContainerStyleProperty =
            DependencyProperty.Register(nameof(LayoutItemContainerStyle), typeof(Style), typeof(DockingManager),
                new PropertyMetadata(null, (d, e) => ((DockingManager)d).RebuildPanels()));

        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.Register(nameof(Theme), typeof(Theme), typeof(DockingManager),
                new PropertyMetadata(null, (d, e) => ((DockingManager)d).ApplyTheme()));

        private readonly Grid _host = new Grid();
        private readonly List<DockPanelEntry> _panels = new List<DockPanelEntry>();

        public DockingManager()
        {
            AddLogicalChild(_host);
            AddVisualChild(_host);
        }

        public IEnumerable AnchorablesSource
        {
            get { return (IEnumerable)GetValue(AnchorablesSourceProperty); }
            set { SetValue(AnchorablesSourceProperty, value); }
        }

        public DataTemplateSelector LayoutItemTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(LayoutItemTemplateSelectorProperty); }
            set { SetValue(LayoutItemTemplateSelectorProperty, value); }
        }

        public Style LayoutItemContainerStyle
        {
            get { return (Style)GetValue(LayoutItemContainerStyleProperty); }
            set { SetValue(LayoutItemContainerStyleProperty, value); }
        }

        public Theme Theme
        {
            get { return (Theme)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => _host;

        protected override IEnumerator LogicalChildren => new object[] { _host }.GetEnumerator();

        protected override Size MeasureOverride(Size constraint)
        {
            _host.Measure(constraint);
            return _host.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _host.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        /// <summary>
        /// The panels in their shown order, with each one's share of the width.
        /// </summary>
        internal IReadOnlyList<(string ContentId, string Title, double Width)> GetPanels()
        {
            return _panels.Select((p, i) => (p.Item.ShownContentId, p.Item.ShownTitle, PanelWidth(i))).ToList();
        }

        /// <summary>
        /// Puts the panels whose ids are listed first, in the listed order and widths; the others
        /// follow in their current order.
        /// </summary>
        internal void ApplyLayout(IList<(string ContentId, double Width)> layout)
        {
            var ordered = new List<DockPanelEntry>();
            foreach (var (contentId, width) in layout)
            {
                var panel = _panels.FirstOrDefault(p => p.Item.ShownContentId == contentId && !ordered.Contains(p));
                if (panel == null)
                {
                    continue;
                }
                panel.Width = width > 0 ? width : 1;
                ordered.Add(panel);
            }
            ordered.AddRange(_panels.Where(p => !ordered.Contains(p)));
            _panels.Clear();
            _panels.AddRange(ordered);
            ArrangePanels();
        }

        private void OnAnchorablesSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldNotifier)
            {
                oldNotifier.CollectionChanged -= Source_CollectionChanged;
            }
            if (newSource is INotifyCollectionChanged newNotifier)
            {
                newNotifier.CollectionChanged += Source_CollectionChanged;
            }
            SyncPanels();
        }

        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SyncPanels();
        }

        /// <summary>
        /// Drops the panels whose item left the source and adds one at the end for each new item.
        /// </summary>
        private void SyncPanels()
        {
            // Only items that are LayoutContent get a panel, and other objects in the source are
            // skipped without error; AvalonDock instead wraps any object from AnchorablesSource in
            // a LayoutAnchorable of its own.
            var items = AnchorablesSource?.OfType<LayoutContent>().ToList() ?? new List<LayoutContent>();
            foreach (var panel in _panels.Where(p => !items.Contains(p.Item.Content)).ToList())
            {
                _panels.Remove(panel);
                _host.Children.Remove(panel.Root);
            }
            foreach (var item in items.Where(i => _panels.All(p => p.Item.Content != i)))
            {
                var panel = new DockPanelEntry(new LayoutAnchorableItem(item, LayoutItemContainerStyle), LayoutItemTemplateSelector);
                _panels.Add(panel);
                _host.Children.Add(panel.Root);
            }
            ApplyTheme();
            ArrangePanels();
        }

        private void RebuildPanels()
        {
            foreach (var panel in _panels)
            {
                _host.Children.Remove(panel.Root);
            }
            _panels.Clear();
            SyncPanels();
        }

        /// <summary>
        /// Panels always stand in one horizontal row with splitters between them; AvalonDock also
        /// lets the user drag panels into other dock positions, tab groups or floating windows,
        /// which this stub cannot do.
        /// </summary>
        private void ArrangePanels()
        {
            foreach (var splitter in _host.Children.OfType<GridSplitter>().ToList())
            {
                _host.Children.Remove(splitter);
            }
            _host.ColumnDefinitions.Clear();
            for (int i = 0; i < _panels.Count; i++)
            {
                if (i > 0)
                {
                    _host.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    var splitter = new GridSplitter { Width = 5, HorizontalAlignment = HorizontalAlignment.Stretch, Background = Brushes.Transparent };
                    Grid.SetColumn(splitter, _host.ColumnDefinitions.Count - 1);
                    _host.Children.Add(splitter);
                }
                _host.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(_panels[i].Width, GridUnitType.Star) });
                Grid.SetColumn(_panels[i].Root, _host.ColumnDefinitions.Count - 1);
            }
        }

        private double PanelWidth(int index)
        {
            // Panel i sits in column 2i (splitters take the odd columns); after a drag the actual
            // width is the share to keep.
            var column = index * 2 < _host.ColumnDefinitions.Count ? _host.ColumnDefinitions[index * 2] : null;
            return column != null && column.ActualWidth > 0 ? column.ActualWidth : _panels[index].Width;
        }

        private void ApplyTheme()
        {
            var theme = Theme ?? new GenericTheme();
            Background = new SolidColorBrush(theme.Background);
            foreach (var panel in _panels)
            {
                panel.Header.Background = new SolidColorBrush(theme.HeaderBackground);
                panel.Title.Foreground = new SolidColorBrush(theme.HeaderForeground);
                panel.Root.Background = new SolidColorBrush(theme.Background);
            }
        }

        private sealed class DockPanelEntry
        {
            public DockPanelEntry(LayoutAnchorableItem item, DataTemplateSelector selector)
            {
                Item = item;
                Title = new TextBlock { Margin = new Thickness(6, 3, 6, 3), FontWeight = FontWeights.SemiBold };
                Title.SetBinding(TextBlock.TextProperty, new Binding(nameof(LayoutAnchorableItem.Title))
                {
                    Source = item,
                    TargetNullValue = item.Content.Title,
                    FallbackValue = item.Content.Title,
                });
                // The header holds only the title and has none of AvalonDock's close, pin or menu
                // buttons, so CanClose and IsActive change nothing in this stub.
                Header = new Border { Child = Title };
                DockPanel.SetDock(Header, Dock.Top);
                var presenter = new ContentPresenter { Content = item.Content, ContentTemplateSelector = selector };
                Root = new DockPanel();
                Root.Children.Add(Header);
                Root.Children.Add(presenter);
            }

            public LayoutAnchorableItem Item { get; }
            public TextBlock Title { get; }
            public Border Header { get; }
            public DockPanel Root { get; }
            public double Width { get; set; } = 1;
        }
    }
}
