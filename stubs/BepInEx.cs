/*
 * Stand-in for BepInEx (not the loader itself): the plugin base with its config file and log, the
 * plugin attributes, and the plain "[section]" / "key = value" config file that Bind reads and
 * writes. The loader's part, creating the plugin's object, is the start's.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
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

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInIncompatibility : Attribute
    {
        public string IncompatibilityGUID { get; }
        public BepInIncompatibility(string guid) { IncompatibilityGUID = guid; }
    }

    public static class Paths
    {
        /// <summary>
        /// BepInEx/config under the game's folder, here the working folder.
        /// </summary>
        public static string ConfigPath = Path.Combine("BepInEx", "config");
    }

    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public void LogInfo(object data) => System.Console.WriteLine("[Info   :" + SourceName + "] " + data);
        public void LogWarning(object data) => System.Console.WriteLine("[Warning:" + SourceName + "] " + data);
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected Configuration.ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new Configuration.ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        public string Section, Key, Description;
        public object DefaultValue;
        public abstract object BoxedValue { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        /// <summary>
        /// Setting Value here only stores it. In BepInEx the setter also raises SettingChanged and,
        /// by default, saves the file.
        /// </summary>
        public T Value { get; set; }
        public override object BoxedValue => Value;
    }

    public class ConfigFile
    {
        public string ConfigFilePath { get; }
        private readonly Dictionary<(string, string), string> _leido = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> _entradas = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            ConfigFilePath = path;
            if (!File.Exists(path))
                return;
            string seccion = "";
            foreach (string linea in File.ReadAllLines(path).Select(l => l.Trim()))
                if (linea.StartsWith("[") && linea.EndsWith("]"))
                    seccion = linea.Substring(1, linea.Length - 2);
                else if (!linea.StartsWith("#") && linea.Contains('='))
                    _leido[(seccion, linea.Substring(0, linea.IndexOf('=')).Trim())] = linea.Substring(linea.IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// A value found in the file is used; then the file is written again with every entry.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Binding the same section and key twice makes a second entry here, which Save then
            // writes twice. BepInEx returns the entry already bound.
            var e = new ConfigEntry<T> { Section = section, Key = key, Description = description, DefaultValue = defaultValue, Value = defaultValue };
            // A value that does not parse leaves the default.
            if (_leido.TryGetValue((section, key), out string texto))
                try { e.Value = (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), texto, true) : Convert.ChangeType(texto, typeof(T), CultureInfo.InvariantCulture)); }
                catch (Exception) { }
            _entradas.Add(e);
            Save();
            return e;
        }

        public void Save()
        {
            var sb = new StringBuilder();
            foreach (IGrouping<string, ConfigEntryBase> g in _entradas.GroupBy(e => e.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.Append('[').Append(g.Key).Append("]\n\n");
                foreach (ConfigEntryBase e in g)
                    sb.Append("## ").Append(e.Description).Append("\n# Setting type: ").Append(e.DefaultValue.GetType().Name)
                      .Append("\n# Default value: ").Append(Escribir(e.DefaultValue)).Append('\n')
                      .Append(e.Key).Append(" = ").Append(Escribir(e.BoxedValue)).Append("\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }

        private static string Escribir(object v) => v is bool b ? (b ? "true" : "false") : Convert.ToString(v, CultureInfo.InvariantCulture);
    }
}
