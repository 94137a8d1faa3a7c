/*
 * Code-behind for this chart panel; the constructor only loads its XAML and handles no events.
 */
using System.Windows.Controls;

namespace CalvaBex.View
{
    /// <summary>
    /// Interaction logic for EMGScottPlotView.xaml
    /// </summary>
    public partial class EMGScottPlotView : UserControl
    {
        #region 构造
        public EMGScottPlotView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
