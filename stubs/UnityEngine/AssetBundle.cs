// Stand-in for the Unity engine's AssetBundle. A bundle here is a plain text file: one line an object,
// "asset path | object path in the prefab (. for its root) | type, assembly | field=value ...", or
// "asset path | type, assembly | field=value ..." for a material, an Item or a ScriptableObject. A field's value is a number,
// a word, or the path of an object in the same prefab, whose component of the field's type it takes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            var bundle = new AssetBundle();
            var fields = new List<(GameObject root, Object component, string assignment)>();
            foreach (string line in File.ReadAllLines(path).Where(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith("#")))
            {
                string[] parts = line.Split('|').Select(p => p.Trim()).ToArray();
                if (parts[1].Contains(","))
                {
                    var asset = (Object)Activator.CreateInstance(Type.GetType(parts[1], true), true);
                    asset.name = Path.GetFileNameWithoutExtension(parts[0]);
                    bundle.assets[parts[0]] = asset;
                    foreach (string assignment in parts.Skip(2)) fields.Add((null, asset, assignment));
                    continue;
                }
                if (!bundle.assets.TryGetValue(parts[0], out Object found))
                {
                    found = new GameObject(Path.GetFileNameWithoutExtension(parts[0]));
                    ((GameObject)found).SetActive(false);
                    bundle.assets[parts[0]] = found;
                }
                var root = (GameObject)found;
                GameObject target = ObjectAt(root, parts[1], true);
                Component component = parts[2].Length == 0 ? null : target.AddComponent(Type.GetType(parts[2], true));
                foreach (string assignment in parts.Skip(3)) fields.Add((root, component, assignment));
            }
            foreach (var (root, component, assignment) in fields)
            {
                string[] pair = assignment.Split(new[] { '=' }, 2);
                FieldInfo field = component.GetType().GetField(pair[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                field.SetValue(component, typeof(Component).IsAssignableFrom(field.FieldType)
                    ? ObjectAt(root, pair[1], false).GetComponent(field.FieldType)
                    : field.FieldType.IsEnum ? Enum.Parse(field.FieldType, pair[1]) : Convert.ChangeType(pair[1], field.FieldType, System.Globalization.CultureInfo.InvariantCulture));
            }
            // Prefabs are not in the scene: they stay asleep until instantiated.
            foreach (GameObject prefab in bundle.assets.Values.OfType<GameObject>())
            {
                foreach (Transform t in prefab.transform.SelfAndDescendants(true)) Stubs.Engine.objects.Remove(t.gameObject);
                prefab.SetActive(true);
            }
            return bundle;
        }

        private static GameObject ObjectAt(GameObject root, string path, bool create)
        {
            Transform t = root.transform;
            if (path == ".") return root;
            foreach (string name in path.Split('/'))
            {
                Transform next = t.Find(name);
                if (next is null && create) (next = new GameObject(name).transform).SetParent(t, false);
                t = next;
            }
            return t.gameObject;
        }

        public string[] GetAllAssetNames() => assets.Keys.Select(k => k.ToLowerInvariant()).ToArray();

        public T LoadAsset<T>(string name) where T : Object =>
            assets.FirstOrDefault(a => string.Equals(a.Key, name, StringComparison.OrdinalIgnoreCase)).Value as T;
    }
}
