// Stand-in for the BepInEx mod loader: the plug-in attribute and base class with its logger.
using System;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public class ManualLogSource
    {
        /// <summary>
        /// Plain console print, bypassing BepInEx log listeners.
        /// </summary>
        public void LogInfo(object data) => System.Console.WriteLine(data);
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; } = new ManualLogSource();
    }
}
