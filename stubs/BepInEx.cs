/*
 * Stand-in for the BepInEx mod loader: the plug-in attribute and base class with its logger, and
 * a chain loader that loads a plug-in assembly from its path and starts each plug-in class in it
 * on a GameObject of its own, as the loader does in the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info?.Name ?? GetType().Name);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        public void LogInfo(object data) => Debug.Log($"[Info   :{SourceName}] {data}");
        public void LogError(object data) => Debug.LogError($"[Error  :{SourceName}] {data}");
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static readonly List<BaseUnityPlugin> Plugins = new();

        /// <summary>Loads the assembly at the path and adds each plug-in class in it to a kept GameObject.</summary>
        public static IEnumerable<BaseUnityPlugin> LoadPlugin(string assemblyPath)
        {
            var assembly = Assembly.LoadFrom(assemblyPath);
            foreach (var type in assembly.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var info = type.GetCustomAttribute<BepInPlugin>();
                var holder = new GameObject(info?.GUID ?? type.Name);
                UnityEngine.Object.DontDestroyOnLoad(holder);
                var plugin = (BaseUnityPlugin)holder.AddComponent(type);
                Plugins.Add(plugin);
            }
            return Plugins;
        }
    }
}
