/*
 * Opens a prefilled support email whose body carries the build string and the diagnostic log text.
 * If showing the compose task throws, the exception text is displayed in a message box.
 */
using Microsoft.Phone.Tasks;
using Snotify.Common;
using Snotify.Common.Services;
using System.Windows;

namespace Snotify.Services
{
    public class SupportHelper
    {
        public static void ComposeEmail()
        {
            string message = Log.Get().GetDiagnosticLogMessage(31744);
            
            EmailComposeTask task = new EmailComposeTask();

            try
            {
                task.Subject = "Snotify 技术支持";
                task.To = "Snotify@snotify-support.example";
                task.Body = "\r\n\r\nSnotify 1.0.0.1153R (2012-04-22)\r\n" + message;
                task.Show();
            }
            catch(System.Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }
    }
}
