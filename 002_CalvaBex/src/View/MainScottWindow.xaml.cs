/*
 * Main window that gets its view model through constructor injection and saves or restores the
 * AvalonDock layout of DockManager. Three pairs of handlers write or read numbered XML files in
 * the application base directory. Layout 1 is restored automatically once the window has loaded.
 * Before each restore, a LoadLayoutFileMessenger carrying true is sent through the weak-reference
 * messenger.
 */
using AvalonDock.Themes;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using CalvaBex.Messenger;
using CalvaBex.Model;
using CalvaBex.ViewModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Xml;

namespace CalvaBex.View
{
    /// <summary>
    /// Interaction logic for MainScottWindow.xaml
    /// </summary>
    public partial class MainScottWindow : Window
    {
        /// <summary>
        /// 构造注入MainScottViewModel
        /// </summary>
        public MainScottWindow(MainScottViewModel viewModel)
        {
            InitializeComponent();
            Loaded += MainWindow_Loaded;
            DataContext = viewModel;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // If layoutScott1.xml is absent, the layout defined in XAML stays.
            LoadLayout(1);
        }

        private void OnDumpToConsole(object sender, RoutedEventArgs e)
        {
        }

        private void LayoutRoot_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
        }

        private void SaveLayout(int index)
        {
            // BaseDirectory ends with a separator, so index 2 gives layoutScott2.xml directly
            // inside the application folder.
            var file = $"{AppDomain.CurrentDomain.BaseDirectory}layoutScott{index}.xml";
            // Creates or overwrites the file; disposal at the end of the method flushes the
            // serialized layout.
            using var writer = new XmlTextWriter(file, Encoding.UTF8);
            var xmlLayout = new AvalonDock.Layout.Serialization.XmlLayoutSerializer(DockManager);
            xmlLayout.Serialize(writer);
        }
        private void LoadLayout(int index)
        {
            var file = $"{AppDomain.CurrentDomain.BaseDirectory}layoutScott{index}.xml";
            if (!File.Exists(file)) return;
            var xmlLayout = new AvalonDock.Layout.Serialization.XmlLayoutSerializer(DockManager);
            using var reader = new XmlTextReader(file);
            // A file containing a DTD fails to parse instead of having it processed.
            reader.DtdProcessing = DtdProcessing.Prohibit;
            // Sent only when the file exists, and before Deserialize, so receivers get it before
            // the panels are rebuilt.
            WeakReferenceMessenger.Default.Send(new LoadLayoutFileMessenger(true));
            xmlLayout.Deserialize(reader);
        }

        private void SaveLayoutXml1(object sender, RoutedEventArgs e)
        {
            SaveLayout(1);
        }

        private void LoadLayoutXml1(object sender, RoutedEventArgs e)
        {
            LoadLayout(1);
        }

        private void SaveLayoutXml2(object sender, RoutedEventArgs e)
        {
            SaveLayout(2);
        }

        private void LoadLayoutXml2(object sender, RoutedEventArgs e)
        {
            LoadLayout(2);
        }

        private void SaveLayoutXml3(object sender, RoutedEventArgs e)
        {
            SaveLayout(3);
        }

        private void LoadLayoutXml3(object sender, RoutedEventArgs e)
        {
            LoadLayout(3);
        }

        private void TopBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which is why it is called only from this
            // left-button-down handler.
            DragMove();
        }
    }
}
