/*
 * Lists the pages that WebBrowserUtility.Launch can open.
 */
namespace Snotify.Services
{
    public enum WebPage
    {
        Blog
    }
}
