// Plain stand-in for the Windows Phone 7.1 host's System.Windows types: only the members that the
// built code calls. There is no UI thread and no screen here.
using System;

namespace System.Windows
{
    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();

        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public class Dispatcher
    {
        /// <summary>
        /// Runs the action at once: there is no UI thread to queue it on.
        /// </summary>
        public void BeginInvoke(Action action)
        {
            action();
        }
    }

    public class Application
    {
        public static Application Current { get; } = new Application();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal void RaiseUnhandledException(Exception exception)
        {
            if (UnhandledException != null)
                UnhandledException(this, new ApplicationUnhandledExceptionEventArgs(exception));
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception exceptionObject)
        {
            ExceptionObject = exceptionObject;
        }

        public Exception ExceptionObject { get; private set; }
    }

    public static class MessageBox
    {
        /// <summary>
        /// Writes the text to standard output.
        /// </summary>
        public static void Show(string messageBoxText)
        {
            Console.WriteLine(messageBoxText);
        }
    }
}
