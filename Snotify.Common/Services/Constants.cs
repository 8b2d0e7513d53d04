/*
 * Holds the app and background-agent names and the scheduling limits. AGENT_MAX_SCHEDUE is read as
 * a day count by Settings.Default, and RESOURCE_INTENSIVE_AGENT_MAX_RUNTIME is a mutable static
 * field rather than a constant.
 */
namespace Snotify.Common.Services
{
    public static class Constants
    {
        public const string APP_NAME = "Snotify";
        public const string PERIODIC_AGENT_NAME = "Snotify.Agent";
        public const string RESOURCE_INTENSIVE_AGENT_NAME = "Snotify.Agent.ResourceIntensive";
        public const string AGENT_REMINDER_NAME = "Snotify.Agent.Reminder";

        public const int AGENT_MAX_SCHEDUE = 14;
        public const int PERIOIDIC_AGENT_MAX_RUNTIME = 25;
        public static int RESOURCE_INTENSIVE_AGENT_MAX_RUNTIME = 600;
    }
}
