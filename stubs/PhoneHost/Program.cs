// Stand-in for the phone's part in running the background agent, and no more: reads the
// WMAppManifest.xml beside it, loads the agent that its BackgroundServiceAgent names and invokes
// it as the scheduler does, then prints the sound values the agent may have written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Phone.Scheduler;
using WP7RootToolsSDK;

namespace PhoneHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "WMAppManifest.xml"));
            var agentElement = manifest.Descendants().First(x => x.Name.LocalName == "BackgroundServiceAgent");
            var agentType = Assembly.Load((string)agentElement.Attribute("Source"))
                .GetType((string)agentElement.Attribute("Type"), true);
            var agent = (ScheduledTaskAgent)Activator.CreateInstance(agentType);

            // The phone's limits: 25 seconds for a periodic run, 10 minutes for a resource-intensive one.
            var resourceIntensive = args.Contains("ResourceIntensive");
            ScheduledTask task = resourceIntensive
                ? (ScheduledTask)new ResourceIntensiveTask("Snotify.Agent.ResourceIntensive")
                : new PeriodicTask("Snotify.Agent");
            var completed = agent.Invoke(task, TimeSpan.FromSeconds(resourceIntensive ? 600 : 25));
            Console.WriteLine(task.Name + (completed ? ": completed" : ": did not complete"));

            foreach (var sound in new[] { "E-mail", "IM", "SMS", "NotificationToast" })
            {
                var key = "ControlPanel\\Sounds\\" + sound;
                try
                {
                    Console.WriteLine(key + "\\Disabled = " + Registry.GetDWordValue(RegistryHyve.CurrentUser, key, "Disabled"));
                }
                catch (KeyNotFoundException)
                {
                    Console.WriteLine(key + "\\Disabled: never written");
                }
            }
            return completed ? 0 : 1;
        }
    }
}
