// Part of the host program stand-in: reads each plugin.json under Plugins/ and loads its assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json;
using Nop.Services.Plugins;

namespace Nop.Web
{
    public class PluginDescriptor
    {
        public string SystemName { get; set; }
        public string FriendlyName { get; set; }
        public string Version { get; set; }
        public string FileName { get; set; }
        public Assembly Assembly { get; private set; }
        public Type PluginType { get; private set; }

        public static List<PluginDescriptor> LoadAll(string pluginsPath)
        {
            var descriptors = new List<PluginDescriptor>();
            foreach (var file in Directory.Exists(pluginsPath) ? Directory.GetFiles(pluginsPath, "plugin.json", SearchOption.AllDirectories) : [])
            {
                var descriptor = JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(file));
                var path = Path.Combine(Path.GetDirectoryName(file), descriptor.FileName);
                // An assembly that the application already references (as under the tests) is used as it is.
                try
                {
                    descriptor.Assembly = Assembly.Load(AssemblyName.GetAssemblyName(path));
                }
                catch (FileNotFoundException)
                {
                    descriptor.Assembly = AssemblyLoadContext.Default.LoadFromAssemblyPath(path);
                }
                descriptor.PluginType = descriptor.Assembly.GetTypes().First(type => typeof(IPlugin).IsAssignableFrom(type) && !type.IsAbstract);
                descriptors.Add(descriptor);
            }
            return descriptors;
        }
    }
}
