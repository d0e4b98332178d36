/*
 * Routes exceptions that reach the app domain unhandled to MainClass.ExceptionHandler, the same
 * handler the windows call from their catch blocks.
 */
namespace ObbeRex {
    using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : System.Windows.Application {
        
        /// <summary>
        /// App
        /// </summary>
        public App() {
            	var currentDomain = AppDomain.CurrentDomain;
			// Subscribing in the constructor puts the handler in place before any window is
			// created.
			currentDomain.UnhandledException += new UnhandledExceptionEventHandler(MyHandler);
        }
        
        private void MyHandler(object sender, UnhandledExceptionEventArgs args) {
            // ExceptionObject is typed as object, so it is cast back to Exception for the handler.
            PrileLix.ObbeRex.MainClass.ExceptionHandler((Exception)args.ExceptionObject);
        }
    }
}
