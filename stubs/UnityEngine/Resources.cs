// Stand-in for the Unity engine's Resources: built-in resources are blank objects, and
// FindObjectsOfTypeAll finds the components of every object, active or not.
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            Stubs.Engine.objects.SelectMany(g => g.components.OfType<T>()).ToArray();
    }
}
