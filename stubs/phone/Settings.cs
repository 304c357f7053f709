// Stand-in of the phone's IsolatedStorageSettings (not in .NET): a dictionary of live objects that Save()
// (and closing the app) writes to the isolated store, and the next start reads back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// Derives from Dictionary&lt;string, object&gt;, so it carries all of Dictionary's public
    /// members, while the phone's sealed class only implements IDictionary&lt;string, object&gt;
    /// and its companion interfaces.
    /// </summary>
    public sealed class IsolatedStorageSettings : Dictionary<string, object>
    {
        const string FileName = "__ApplicationSettings";
        static IsolatedStorageSettings settings;

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return settings ?? (settings = Load()); }
        }

        /// <summary>Forgets the live objects, so that the next use reads the store again (a new start).</summary>
        public static void Reset() { settings = null; }

        public bool TryGetValue<T>(string key, out T value)
        {
            if (base.TryGetValue(key, out var o) && o is T t) { value = t; return true; }
            value = default(T);
            return false;
        }

        public void Save()
        {
            var root = new XElement("settings");
            foreach (var kv in this)
            {
                if (kv.Value == null) { root.Add(new XElement("item", new XAttribute("key", kv.Key))); continue; }
                var type = kv.Value.GetType();
                var sw = new StringWriter();
                using (var w = XmlWriter.Create(sw)) new DataContractSerializer(type).WriteObject(w, kv.Value);
                root.Add(new XElement("item", new XAttribute("key", kv.Key), new XAttribute("type", type.AssemblyQualifiedName), sw.ToString()));
            }
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var s = new IsolatedStorageFileStream(FileName, FileMode.Create, store))
                root.Save(s);
        }

        static IsolatedStorageSettings Load()
        {
            var result = new IsolatedStorageSettings();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName)) return result;
                XElement root;
                using (var s = new IsolatedStorageFileStream(FileName, FileMode.Open, store)) root = XElement.Load(s);
                foreach (var item in root.Elements("item"))
                {
                    var typeName = (string)item.Attribute("type");
                    object value = null;
                    if (typeName != null)
                        using (var r = XmlReader.Create(new StringReader(item.Value)))
                            value = new DataContractSerializer(Type.GetType(typeName, true)).ReadObject(r);
                    result[(string)item.Attribute("key")] = value;
                }
            }
            return result;
        }
    }
}
