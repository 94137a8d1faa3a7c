/*
 * Starts the app: it registers itself to start with the system, opens a console, builds the
 * Autofac container, then uses a named mutex so only the first running instance shows the main
 * window. A later instance shows a notice taken from application resources and shuts down. On exit
 * the container is disposed, the mutex is released if this process owns it, and the console is
 * closed.
 */
using Autofac;
using ZenreVex.Core.Debug;
using ZenreVex.Core.Tool;
using CalvaBex.Services;
using CalvaBex.View;
using CalvaBex.ViewModel;
using System.Threading;
using System.Windows;

namespace CalvaBex
{
    public partial class App : Application
    {
        private static Mutex mutex;

        public IContainer Container { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            AutoStart.SetMeStart(true);
            ConsoleHelper.Open();
            // The container is built before the instance check because OnExit disposes it even
            // when a second instance shuts down early.
            InitContainer();

            mutex = new Mutex(true, "CalvaBex");
            if (!mutex.WaitOne(0, false))
            {
                string message = (string)Current.Resources["Common_AppAlreadyRunning"];
                string caption = (string)Current.Resources["Common_Notice"];
                MessageBox.Show(message, caption);
                // Cleared so OnExit does not release a mutex this process never acquired, which
                // would throw.
                mutex = null;
                Shutdown();
                return;
            }

            // Resolving through the container lets Autofac pass a MainScottViewModel to the
            // window's constructor.
            Container.Resolve<MainScottWindow>().Show();
        }

        private void InitContainer()
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<MainScottWindow>().AsSelf();
            builder.RegisterType<MainScottViewModel>().AsSelf();
            builder.RegisterType<CameraService>().As<ICameraService>();
            Container = builder.Build();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Container.Dispose();
            mutex?.ReleaseMutex();
            mutex = null;
            ConsoleHelper.Close();
            base.OnExit(e);
        }
    }
}
