// Stand-in for the Unity engine's rendering, audio and effect components (Material, Light, Camera,
// RenderTexture, ParticleSystem, LineRenderer, AudioSource, AudioClip, AnimationCurve): they hold what
// the plugins set on them and report their state; nothing is drawn or heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();
        public Color color;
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
        public void Play(bool withChildren) => isPlaying = true;
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => isPlaying = false;
    }

    public class LineRenderer : Renderer
    {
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

    public class AnimationCurve
    {
        /// <summary>Linear from (0,0) to (1,1) with smoothstep easing, as an in-out curve.</summary>
        public float Evaluate(float time)
        {
            float t = Mathf.Clamp01(time);
            return t * t * (3f - 2f * t);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
}

namespace Unity.VisualScripting
{
    public static class ComponentHolderProtocol
    {
        public static T AddComponent<T>(this UnityEngine.Component component) where T : UnityEngine.Component => component.gameObject.AddComponent<T>();
    }
}
