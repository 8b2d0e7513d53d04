/*
 * Opens a fixed web page in the phone's browser for the given WebPage value, and logs failures
 * instead of throwing them.
 */
using System;
using Microsoft.Phone.Tasks;
using Snotify.Common;

namespace Snotify.Services
{
    public class WebBrowserUtility
    {
        public static void Launch(WebPage page)
        {
            try
            {
                WebBrowserTask task = new WebBrowserTask();
                string url = "";

                // Only Blog maps to an address; any other value leaves url unchanged.
                switch (page)
                {
                    case WebPage.Blog:
                        url = "http://www.blog.example";
                        break;
                }

                task.Uri = new Uri(url);
                task.Show();
            }
            catch (Exception ex)
            {
                Log.Write(DeviceLogLevel.Error, ex);
            }
        }
    }
}
