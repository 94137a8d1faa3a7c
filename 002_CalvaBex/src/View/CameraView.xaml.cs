/*
 * Code-behind for the camera panel; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace CalvaBex.View
{
    /// <summary>
    /// Interaction logic for CameraView.xaml
    /// </summary>
    public partial class CameraView : UserControl
    {
        public CameraView()
        {
            InitializeComponent();
        }
    }

}
