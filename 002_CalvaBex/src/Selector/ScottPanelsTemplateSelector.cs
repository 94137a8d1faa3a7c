/*
 * Picks the data template for a docked panel by the type of view model in its Content. Force,
 * camera and EMG view models map to named resources looked up from the container, and anything
 * else falls back to the default selection.
 */
using CalvaBex.ViewModel;
using System.Windows;
using System.Windows.Controls;
using AvalonDock.Layout;

namespace CalvaBex.Selector
{
    public class ScottPanelsTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // FindResource searches upward from the container, so the three templates must be
            // defined in its resources or in an ancestor's. A missing key throws.
            var frameworkElement = container as FrameworkElement;

            var layoutContent = item as LayoutContent;
            if (layoutContent?.Content is ForceScottViewModel)
            {
                return frameworkElement.FindResource("ForceSensorsTemplate") as DataTemplate;
            }

            if (layoutContent?.Content is CameraViewModel)
            {
                return frameworkElement.FindResource("CameraTemplate") as DataTemplate;
            }

            if (layoutContent?.Content is EMGScottViewModel)
            {
                return frameworkElement.FindResource("EMGTemplate") as DataTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
