using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using mibeRio.commonClass;

namespace mibeRio
{
    public partial class App : Application
    {
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }
        /// <summary>
        /// These statics live for the whole process and are shared by every page. They are not
        /// persisted, so each launch starts from these initial values.
        /// </summary>
        public static string appLogin = "";
        public static bool needAutoDownload = false;
        public static bool appLoaded = false;
        public static ClassUserBookNode mUserBookNode = new ClassUserBookNode();        //帳本類別
        public static ClassUserItemsMain mUserItemsMain = new ClassUserItemsMain();     //分類主類別
        public static ClassUserItemsSub mUserItemsSub = new ClassUserItemsSub();        //細項類別
        /// <summary>
        /// Fixed three-entry label arrays. Their order matters to any code that picks an entry by
        /// position.
        /// </summary>
        public static string[] mType1 = new string[]{"需要","想要","忽略"};
        public static string[] mType2 = new string[] {"勞力","資產","忽略"};
        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Idle detection is turned off only while a debugger is attached, so a normal run
            // keeps the phone's screen-off and battery behaviour.
            if (Debugger.IsAttached)
            {
                // Prevent the screen from turning off while under the debugger by disabling
                // the application's idle detection.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }

        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // e.Handled is never set, so after the debugger break the exception still ends the
            // application.
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // The flag keeps a second call from subscribing the frame handlers twice.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // RootVisual is set only after the first navigation completes, which keeps the splash
            // screen up until the first page can render.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // The flag is set only after both handlers are attached, so an early return always
            // leaves the frame fully wired.
            phoneApplicationInitialized = true;
        }

        /// <summary>
        /// This runs once. It detaches itself after the first navigation, and the RootVisual check
        /// keeps it from reassigning the same frame.
        /// </summary>
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }


        #endregion
    }
}
