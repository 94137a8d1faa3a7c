/*
 * Drives the main window: it reads the sensor config file once, keeps one docked panel per view
 * (force, camera, EMG) in Documents, and lets the three visibility flags add or remove those
 * panels. The constructor must call Init before it creates the panels, because each panel's view
 * model is built at once from the config strings that Init fills. Theme choice, update checks and
 * shutdown are handled here too. The update result is kept in a static property, so every instance
 * sees it, and Close disposes every panel's view model before the window closes.
 */
using ZenreVex.Core.Tool;
using ZenreVex.Sensors.Model;
using CalvaBex.Messenger;
using CalvaBex.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using AutoUpdaterDotNET;
using AvalonDock.Layout;
using AvalonDock.Themes;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace CalvaBex.ViewModel
{
    public partial class MainScottViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the settings of the enabled force sensor, serialised as JSON, for
        /// ForceScottViewModel. It stays empty if the config cannot be read or no entry is enabled.
        /// </summary>
        private string forceConfigStr = string.Empty;
        private string emgConfigStr = string.Empty;
        /// <summary>
        /// The {0} placeholder is filled by string.Format with a relative path, which gives a path
        /// under the application's base directory.
        /// </summary>
        private string _baseExecFilePath = AppDomain.CurrentDomain.BaseDirectory + "{0}";
        private string _baseConfigFilePath = "Assets\\Config\\Config.json";
        [ObservableProperty]
        private bool forceSensorsVisible = true;

        [ObservableProperty]
        private bool cameraVisible = true;

        [ObservableProperty]
        private bool emgVisible = true;

        [ObservableProperty]
        private bool hasNewVersion = false;

        /// <summary>
        /// Each entry is one dockable panel. Its Content is the panel's view model, and
        /// ScottPanelsTemplateSelector uses that type to pick the matching template.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<LayoutAnchorable> _documents = [];

        [ObservableProperty]
        private Tuple<string, Theme> selectedTheme;

        [ObservableProperty]
        private List<Tuple<string, Theme>> themes;

        /// <summary>
        /// Static, so the result of the last update check is shared by all instances. SwUpdate
        /// opens the update form only when this is set and HasNewVersion is true.
        /// </summary>
        public static UpdateInfoEventArgs UpdateInfo { get; private set; }

        private const string forceviewTitle = "Force Sensors";
        private const string forceviewContentId = "ForceSensorsView";

        private const string cameraviewTitle = "Camera";
        private const string cameraviewContentId = "CameraView";

        private const string emgviewTitle = "EMG Sensors";
        private const string emgviewContentId = "EMGView";
        public MainScottViewModel()
        {
            Init();

            Themes = new List<Tuple<string, Theme>>
            {
                { new Tuple<string, Theme>(nameof(AeroTheme),new AeroTheme())},
                { new Tuple<string, Theme>(nameof(GenericTheme),new GenericTheme())},
                { new Tuple<string, Theme>(nameof(Vs2013BlueTheme),new Vs2013BlueTheme())},
                { new Tuple<string, Theme>(nameof(Vs2013DarkTheme),new Vs2013DarkTheme())},
                { new Tuple<string, Theme>(nameof(Vs2013LightTheme),new Vs2013LightTheme())},
            };

            // The first entry, AeroTheme, is the default.
            SelectedTheme = Themes.First();

            // The field initializers set the three visibility flags to true without calling their
            // change hooks, so the panels have to be added here directly.
            ToggleDocument(forceviewTitle, forceviewContentId, true, () => new ForceScottViewModel(forceConfigStr));
            ToggleDocument(cameraviewTitle, cameraviewContentId, true, () => new CameraViewModel());
            ToggleDocument(emgviewTitle, emgviewContentId, true, () => new EMGScottViewModel(emgConfigStr));
        }

        [RelayCommand]
        private void ViewLoad(Grid grid)
        {
            ConfigureAutoUpdater();
        }

        private bool Init()
        {
            try
            {
                // Any read or parse error goes to the catch, which returns false and leaves the
                // config strings empty.
                ConfigModel configModel = JsonConvert.DeserializeObject<ConfigModel>(File.ReadAllText(string.Format(_baseExecFilePath, _baseConfigFilePath), Encoding.UTF8));
                if (configModel == null)
                {
                    return false;
                }

                // Each enabled entry overwrites the one before, so when several are enabled the
                // last one in the list wins. With none enabled, the string stays empty.
                foreach (ForceSensorConfig forceSensor in configModel.ForceSensors)
                {
                    if (forceSensor.Enable)
                    {
                        forceConfigStr = JsonConvert.SerializeObject(forceSensor);
                    }
                }

                // Same rule as for the force sensors: the last enabled entry wins.
                foreach (EmgSensorConfig emgSensor in configModel.EMGSensors)
                {
                    if (emgSensor.Enable)
                    {
                        emgConfigStr = JsonConvert.SerializeObject(emgSensor);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override void SubscribeMessage()
        {
            base.SubscribeMessage();
        }

        public override void UnsubscribeMessage()
        {
            base.UnsubscribeMessage();
        }

        /// <summary>
        /// Disposes every panel's view model but leaves the panels in Documents. Close calls it
        /// before the window shuts.
        /// </summary>
        public void StopSchedule()
        {
            foreach (var document in this.Documents)
            {
                if(document == null) continue;

                (document.Content as ViewModelBase)?.Dispose();
            }
        }

        [RelayCommand]
        public void Close(Window window)
        {
            // The panels are stopped first. Then the temp folder under the base directory is
            // deleted and the shared async utilities are disposed, and only after that does the
            // window close.
            StopSchedule();
            ToolClass.DeleteFile(0, AppDomain.CurrentDomain.BaseDirectory + "temp");
            ZenreVex.Core.AsynchUtils.Dispose();
            window.Close();
        }

        [RelayCommand]
        private void SwUpdate()
        {
            // Both conditions must hold. The update callback sets them together, and it runs only
            // after ViewLoad has started the check, so before then the up-to-date message is
            // shown.
            if (HasNewVersion && UpdateInfo != null)
            {
                AutoUpdater.ShowUpdateForm(UpdateInfo);
            }
            else
            {
                MessageBox.Show("当前已是最新版本，无需更新。", "检查更新", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Panels are matched by Title, not ContentId. Showing a panel that already exists does
        /// nothing, and the factory is not called. Hiding removes the first panel with that title
        /// and disposes its view model, so showing it again builds a fresh one. For example, each
        /// time CameraVisible turns true, a new CameraViewModel is created.
        /// </summary>
        private void ToggleDocument(String title, string contentId, bool isVisible, Func<object> viewModelFactory)
        {
            if (isVisible)
            {
                // 如果要显示布局，检查布局中是否已经存在该布局
                if (this.Documents.Any(d => d.Title == title))
                    // 如果已经存在，不执行任何操作
                    return;
                // 不存在，添加布局并按钮选中状态
                var newAnchorableObject = new LayoutAnchorable
                {
                    Title = title,
                    ContentId = contentId,
                    CanClose = false,
                    IsActive = true,
                    Content = viewModelFactory()
                };
                this.Documents.Add(newAnchorableObject);
            }
            else
            {
                // 如果要隐藏布局，删除与按钮关联的布局
                var existingDocument = this.Documents.FirstOrDefault(d => d.Title == title);
                if (existingDocument == null)
                    return;
                this.Documents.Remove(existingDocument);
                (existingDocument.Content as ViewModelBase)?.Dispose();
            }
        }

        /// <summary>
        /// Runs on every view load. It sets the dialog options, subscribes the result callback and
        /// starts the check against the update server, which runs asynchronously.
        /// </summary>
        private void ConfigureAutoUpdater()
        {
            // 设置AutoUpdater选项
            AutoUpdater.ShowSkipButton = true; // 显示 "跳过此版本" 按钮
            AutoUpdater.ShowRemindLaterButton = true; // 显示 "稍后提醒" 按钮
            AutoUpdater.ReportErrors = false; // 禁用错误报告
            AutoUpdater.CheckForUpdateEvent += AutoUpdater_CheckForUpdateEvent;
            AutoUpdater.Start("https://updates.example/WinPadApp/CalvaBex/update.xml");

        }

        /// <summary>
        /// AutoUpdater calls this with the result of the check. No form is shown here; the method
        /// only stores the arguments and the flag for SwUpdate.
        /// </summary>
        private void AutoUpdater_CheckForUpdateEvent(UpdateInfoEventArgs args)
        {
            if (args.IsUpdateAvailable)
            {
                UpdateInfo = args;
                HasNewVersion = true;
            }
            else
            {
                UpdateInfo = null;
                HasNewVersion = false;
            }
        }

        /// <summary>
        /// Generated hook that runs when ForceSensorsVisible changes, adding or removing the force
        /// panel to match the new value.
        /// </summary>
        partial void OnForceSensorsVisibleChanged(bool value)
        {
            this.ToggleDocument(forceviewTitle, forceviewContentId, value, () => new ForceScottViewModel(forceConfigStr));
        }

        partial void OnCameraVisibleChanged(bool value)
        {
            this.ToggleDocument(cameraviewTitle, cameraviewContentId, value, () => new CameraViewModel());
        }

        partial void OnEmgVisibleChanged(bool value)
        {
            this.ToggleDocument(emgviewTitle, emgviewContentId, value, () => new EMGScottViewModel(emgConfigStr));
        }
    }
}
