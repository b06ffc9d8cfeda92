using Windows.UI;
using Microsoft.UI.Windowing;
using WinRT;
using WinRT.Interop;
using Microsoft.UI.Xaml;
using Microsoft.UI.Dispatching;
using System.Threading;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace InsightConnect.WinUI
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public partial class App : MauiWinUIApplication
    {
        private static Mutex _mutex;

        /// <summary>
        /// Initializes the singleton application object.  This is the first line of authored code
        /// executed, and as such is the logical equivalent of main() or WinMain().
        /// </summary>
        public App()
        {
            this.InitializeComponent();
        }

        protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();

        /// <summary>
        /// A second launch ends its own process before base startup, so no window is ever created
        /// for it.
        /// </summary>
        protected override void OnLaunched(LaunchActivatedEventArgs args)
        {
            if (IsSingleInstance())
            {
                base.OnLaunched(args);
            }
            else
            {
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            
        }
        
        
        /// <summary>
        /// Holds the mutex in a static field so it lives as long as the process; ownership ends
        /// when the process exits.
        /// </summary>
        private static bool IsSingleInstance()
        {
            // The fixed name must stay identical across builds, or two versions could run side by
            // side.
            const string mutexName = "3D412E03-F517-49A4-88D4-95E9862FF10A";
            _mutex = new Mutex(false, mutexName);
            GC.KeepAlive(_mutex);
            try
            {
                // Zero timeout: returns false at once when another instance owns the mutex, never
                // blocking startup.
                return _mutex.WaitOne(0, false);
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex is already acquired by this thread when the exception is
                // thrown, so it is released and taken again to report ownership.
                _mutex.ReleaseMutex();
                return _mutex.WaitOne(0, false);
            }
        }
    }
}
