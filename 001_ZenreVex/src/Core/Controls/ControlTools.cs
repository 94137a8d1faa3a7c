/*
 * WPF helpers (built only for net8.0-windows). GetChildObject finds a named element below a
 * container, e.g. the chart named "scottPlot1" in a panel's Grid.
 */
using System.Windows;

namespace ZenreVex.Core.Tool
{
    public static class ControlTools
    {
        /// <summary>
        /// Searches the logical tree below element, depth first, for the first T whose Name is
        /// name; null when there is none.
        /// </summary>
        public static T GetChildObject<T>(this DependencyObject element, string name) where T : DependencyObject
        {
            foreach (object child in LogicalTreeHelper.GetChildren(element))
            {
                if (child is not DependencyObject dependencyObject)
                {
                    continue;
                }
                if (dependencyObject is T found && (string)dependencyObject.GetValue(FrameworkElement.NameProperty) == name)
                {
                    return found;
                }
                T inner = GetChildObject<T>(dependencyObject, name);
                if (inner != null)
                {
                    return inner;
                }
            }
            return null;
        }
    }
}
