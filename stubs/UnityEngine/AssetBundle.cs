// Stand-in for the Unity engine's AssetBundle (not served by any registry). It reads the plain JSON
// placeholder bundles of this repository, not real bundles:
//   { "assets": [ { "name": ..., "path": ..., "type": ..., ... } ] }
// An asset is looked up by its name or by its path.
// A "GameObject" asset is a prefab: "components" names component types, "children" holds child
// objects of the same form. Any other type is a blank asset whose listed fields are set: a GameObject
// field from an object of that form, an array of assets from a count of blank ones, others from the value.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly List<(string name, string path, Type type, JObject node)> entries = new List<(string, string, Type, JObject)>();
        private readonly Dictionary<int, Object> loaded = new Dictionary<int, Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
                return null;
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            foreach (JObject node in JObject.Parse(File.ReadAllText(path))["assets"])
                bundle.entries.Add(((string)node["name"], (string)node["path"], FindType((string)node["type"]), node));
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            int index = entries.FindIndex(e => (e.name == name || e.path == name) && typeof(T).IsAssignableFrom(e.type));
            return index < 0 ? null : (T)Load(index);
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            return Enumerable.Range(0, entries.Count).Where(i => typeof(T).IsAssignableFrom(entries[i].type)).Select(i => (T)Load(i)).ToArray();
        }

        private Object Load(int index)
        {
            if (!loaded.TryGetValue(index, out var asset))
                loaded[index] = asset = Build(entries[index].type, entries[index].node);
            return asset;
        }

        private static Type FindType(string name) => typeof(Object).Assembly.GetType(name) ?? typeof(Object).Assembly.GetType("UnityEngine." + name);

        private static Object Build(Type type, JObject node)
        {
            if (type == typeof(GameObject))
                return BuildPrefab(node);
            var asset = (Object)Activator.CreateInstance(type);
            asset.name = (string)node["name"];
            foreach (var property in node.Properties().Where(p => p.Name != "name" && p.Name != "path" && p.Name != "type"))
            {
                var field = type.GetField(property.Name);
                if (field.FieldType == typeof(GameObject))
                    field.SetValue(asset, BuildPrefab((JObject)property.Value));
                else if (field.FieldType.IsArray && typeof(Object).IsAssignableFrom(field.FieldType.GetElementType()))
                {
                    var array = Array.CreateInstance(field.FieldType.GetElementType(), (int)property.Value);
                    for (int i = 0; i < array.Length; i++)
                        array.SetValue(Build(field.FieldType.GetElementType(), new JObject { ["name"] = asset.name + " " + i }), i);
                    field.SetValue(asset, array);
                }
                else
                    field.SetValue(asset, property.Value.ToObject(field.FieldType));
            }
            return asset;
        }

        private static GameObject BuildPrefab(JObject node)
        {
            var prefab = GameObject.Prefab((string)node["name"]);
            foreach (var component in node["components"] ?? new JArray())
                prefab.AddComponent(FindType((string)component));
            foreach (JObject child in node["children"] ?? new JArray())
                BuildPrefab(child).transform.SetParent(prefab.transform, false);
            return prefab;
        }
    }
}
