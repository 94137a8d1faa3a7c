/*
 * Code-behind for the force chart panel, which hooks Loaded and Unloaded in its constructor. When
 * the panel is unloaded and its DataContext is a ForceScottViewModel, it calls CleanUp on that
 * view model; any other DataContext is ignored.
 */
using CalvaBex.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CalvaBex.View
{
    /// <summary>
    /// Interaction logic for ForceScottPlotView.xaml
    /// </summary>
    public partial class ForceScottPlotView : UserControl
    {
        private DispatcherTimer _refreshTimer;

        #region 构造
        public ForceScottPlotView()
        {
            InitializeComponent();
            Unloaded += ForceSensorsView_Unloaded;
            Loaded += ForceSensorsView_Loaded;
        }
        #endregion

        #region 页面初始化，事件
        private void ForceSensorsView_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is not ForceScottViewModel viewModel) return;
        }

        /// <summary>
        /// mySensorsView卸载后执行的操作
        /// </summary>
        private void ForceSensorsView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is not ForceScottViewModel viewModel) return;

            // Unloaded fires each time the panel leaves the visual tree, for example when its dock
            // host rearranges it, so CleanUp can run more than once.
            viewModel.CleanUp();
        }
        #endregion
    }
}
