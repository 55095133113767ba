// Stand-in for the Unity engine's rendering, audio and effect components (Material, Light, Camera,
// RenderTexture, ParticleSystem, LineRenderer, AudioSource, AudioClip, AnimationCurve): they hold what
// the plugins set on them and report their state; nothing is drawn or heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps every value the plugins set in plain fields or lists, so later reads return those
    /// values unchanged.
    /// </summary>
    public class Material : Object
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();
        public Color color;
        public Vector2 mainTextureScale;
        public Vector2 mainTextureOffset;
        private readonly HashSet<string> keywords = new HashSet<string>();
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        /// <summary>
        /// Keys by string.GetHashCode here, unlike Unity, where a name and its Shader.PropertyToID
        /// id refer to the same property.
        /// </summary>
        public void SetColor(string name, Color c) => values[name.GetHashCode()] = c;
        public void SetColor(int id, Color c) => values[id] = c;
        public void SetFloat(int id, float f) => values[id] = f;
        public Color GetColor(int id) => values.TryGetValue(id, out object v) ? (Color)v : default;
        public float GetFloat(int id) => values.TryGetValue(id, out object v) ? (float)v : 0f;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
        public Material[] materials = new Material[0];
        public Material sharedMaterial { get => material; set => material = value; }
    }
    public class MeshRenderer : Renderer { }

    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightType type;
        public float spotAngle;
        public LightShadows shadows;
        public float range;
        public Color color;
        public float intensity;
    }

    public class RenderTexture : Object { }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;
        public static Camera main => Array.Find(Object.FindObjectsOfType<Camera>(), c => c.tag == "MainCamera");
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => Play(true);
        /// <summary>
        /// withChildren is ignored in this stub, unlike Unity, which also plays child systems when
        /// it is true.
        /// </summary>
        public void Play(bool withChildren) => isPlaying = true;
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => isPlaying = false;
    }

    public enum LineTextureMode { Stretch, Tile }

    public class LineRenderer : Renderer
    {
        public LineTextureMode textureMode;
        public Rendering.ShadowCastingMode shadowCastingMode;
        public AnimationCurve widthCurve;
        public int positionCount;
        public float startWidth, endWidth;
        public Color startColor, endColor;
        private Vector3[] positions = new Vector3[0];
        public void SetPosition(int index, Vector3 p)
        {
            if (positions.Length < positionCount) Array.Resize(ref positions, positionCount);
            positions[index] = p;
        }
        public Vector3 GetPosition(int index) => positions[index];
        public void SetPositions(Vector3[] p)
        {
            positions = (Vector3[])p.Clone();
            positionCount = p.Length;
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0, 0) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        private readonly List<Keyframe> keys = new List<Keyframe>();
        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
        public int AddKey(Keyframe key)
        {
            // Keys at an equal time are both kept here, unlike Unity, which adds none and returns
            // -1.
            keys.Add(key);
            keys.Sort((a, b) => a.time.CompareTo(b.time));
            return keys.IndexOf(key);
        }

        /// <summary>Linear between keys; a curve without keys eases in and out from (0,0) to (1,1).</summary>
        public float Evaluate(float time)
        {
            if (keys.Count == 0)
            {
                float t = Mathf.Clamp01(time);
                return t * t * (3f - 2f * t);
            }
            if (time <= keys[0].time) return keys[0].value;
            // Tangents are ignored here, unlike Unity, which interpolates with them.
            for (int i = 1; i < keys.Count; i++)
                if (time <= keys[i].time)
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, time));
            return keys[keys.Count - 1].value;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace Unity.VisualScripting
{
    public static class ComponentHolderProtocol
    {
        public static T AddComponent<T>(this UnityEngine.Component component) where T : UnityEngine.Component => component.gameObject.AddComponent<T>();
    }
}
