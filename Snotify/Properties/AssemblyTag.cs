/*
 * Holds build version and configuration constants shown on the main page.
 */
namespace Snotify.Properties
{
    public class AssemblyTag
    {
        public const string ApplicationVersion = "1.0.0.1153";
        public const string Configuration = "R";
        public const string Info = "1.0.0.1153R (2012-04-22)";
    }
}
