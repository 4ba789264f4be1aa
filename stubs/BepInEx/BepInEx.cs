// Stand-in for the BepInEx plug-in loader: plug-in base class, attributes, log source and the loader's part.
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID;
        public DependencyFlags Flags;
        public BepInDependency(string guid, DependencyFlags flags = DependencyFlags.HardDependency) { DependencyGUID = guid; Flags = flags; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info == null ? GetType().Name : info.Name);
        }
    }

    // The loader's part: every [BepInPlugin] BaseUnityPlugin of an assembly becomes a component on one kept object.
    public static class Chainloader
    {
        public static GameObject ManagerObject;

        /// <summary>
        /// Reads no BepInDependency: plug-ins load in type order, while BepInEx sorts them by
        /// dependency and skips one whose hard dependency is missing.
        /// </summary>
        public static List<BaseUnityPlugin> LoadPlugins(Assembly assembly)
        {
            if (ManagerObject == null)
            {
                ManagerObject = new GameObject("BepInEx_Manager");
                UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
            }
            List<BaseUnityPlugin> loaded = new List<BaseUnityPlugin>();
            foreach (Type type in assembly.GetTypes())
            {
                if (!type.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(type) && type.GetCustomAttribute<BepInPlugin>() != null)
                    loaded.Add((BaseUnityPlugin)ManagerObject.AddComponent(type));
            }
            return loaded;
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        // Every line written by any source, in order, for a caller to read.
        public static readonly List<string> Lines = new List<string>();
        public string SourceName { get; }

        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void LogInfo(object data) { Log("Info", data); }
        public void LogWarning(object data) { Log("Warning", data); }
        public void LogError(object data) { Log("Error", data); }

        /// <summary>
        /// Always prints and stores the line; in BepInEx a source only raises an event that
        /// registered listeners handle.
        /// </summary>
        private void Log(string level, object data)
        {
            string line = "[" + level.PadRight(7) + ":" + SourceName + "] " + data;
            lock (Lines) Lines.Add(line);
            Console.WriteLine(line);
        }
    }
}
