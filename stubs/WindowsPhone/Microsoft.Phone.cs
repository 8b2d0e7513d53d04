// Plain stand-in for the Windows Phone 7.1 host's Microsoft.Phone.Scheduler, .Info and .Tasks
// types: only the members that the built code calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name)
        {
            Name = name;
            BeginTime = DateTime.Now;
            ExpirationTime = DateTime.MaxValue;
        }

        public string Name { get; private set; }
        public DateTime BeginTime { get; set; }
        public DateTime ExpirationTime { get; set; }
        public bool IsEnabled { get; } = true;
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name) : base(name)
        {
        }

        public string Description { get; set; }
        public AgentExitReason LastExitReason { get; }
    }

    public sealed class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name) : base(name)
        {
        }
    }

    public sealed class ResourceIntensiveTask : ScheduledTask
    {
        public ResourceIntensiveTask(string name) : base(name)
        {
        }
    }

    public sealed class Reminder : ScheduledAction
    {
        public Reminder(string name) : base(name)
        {
        }

        public string Title { get; set; }
        public string Content { get; set; }
    }

    public enum AgentExitReason
    {
        None,
        Completed,
        Other,
        Terminated
    }

    /// <summary>
    /// Keeps the actions by name for the process.
    /// </summary>
    public static class ScheduledActionService
    {
        private static readonly Dictionary<string, ScheduledAction> _actions = new Dictionary<string, ScheduledAction>();

        public static void Add(ScheduledAction action)
        {
            lock (_actions)
            {
                if (_actions.ContainsKey(action.Name))
                    throw new InvalidOperationException("An action named " + action.Name + " is already scheduled.");
                _actions.Add(action.Name, action);
            }
        }

        public static ScheduledAction Find(string name)
        {
            lock (_actions)
            {
                ScheduledAction action;
                return _actions.TryGetValue(name, out action) ? action : null;
            }
        }

        public static void Remove(string name)
        {
            lock (_actions)
            {
                _actions.Remove(name);
            }
        }
    }

    public abstract class ScheduledTaskAgent
    {
        private readonly ManualResetEvent _completed = new ManualResetEvent(false);

        /// <summary>
        /// The scheduler's entry: runs OnInvoke and gives true once the agent calls NotifyComplete
        /// within the timeout. An exception that escapes the agent raises
        /// Application.UnhandledException, as on the phone.
        /// </summary>
        public bool Invoke(ScheduledTask task, TimeSpan timeout)
        {
            try
            {
                OnInvoke(task);
            }
            catch (Exception ex)
            {
                Application.Current.RaiseUnhandledException(ex);
                return false;
            }
            return _completed.WaitOne(timeout);
        }

        protected virtual void OnInvoke(ScheduledTask task)
        {
        }

        protected void NotifyComplete()
        {
            _completed.Set();
        }
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceStatus
    {
        public static long ApplicationPeakMemoryUsage
        {
            get { return Process.GetCurrentProcess().PeakWorkingSet64; }
        }
    }

    public static class DeviceExtendedProperties
    {
        /// <summary>
        /// ApplicationWorkingSetLimit is the memory this process may use; a name not held throws
        /// ArgumentOutOfRangeException, as on the phone.
        /// </summary>
        public static object GetValue(string propertyName)
        {
            if (propertyName == "ApplicationWorkingSetLimit")
                return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
            throw new ArgumentOutOfRangeException("propertyName", propertyName, "Unknown device property.");
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    /// <summary>
    /// No mail app here to hand the message to: Show writes it to standard output.
    /// </summary>
    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        public void Show()
        {
            Console.WriteLine("To: " + To + "\nSubject: " + Subject + "\n\n" + Body);
        }
    }

    /// <summary>
    /// No browser here: Show writes the address it would open to standard output.
    /// </summary>
    public class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show()
        {
            Console.WriteLine("Open: " + Uri);
        }
    }
}
