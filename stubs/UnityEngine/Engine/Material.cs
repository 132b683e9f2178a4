// Stand-in for Unity's UnityEngine.Material, MaterialPropertyBlock and Shader (CoreModule): properties and keywords are kept by name; no shader code runs.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

        // No shader files exist here: any name gives the one placeholder shader of that name.
        public static Shader Find(string name)
        {
            lock (s_shaders)
            {
                if (!s_shaders.TryGetValue(name, out Shader s) || s == null) s_shaders[name] = s = new Shader { name = name };
                return s;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (s_ids)
            {
                if (!s_ids.TryGetValue(name, out int id)) s_ids[name] = id = s_ids.Count + 1;
                return id;
            }
        }
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> _props = new Dictionary<string, object>();

        public void SetFloat(string name, float value) => _props[name] = value;
        public float GetFloat(string name) => _props.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public void SetColor(string name, Color value) => _props[name] = value;
        public Color GetColor(string name) => _props.TryGetValue(name, out object v) && v is Color c ? c : default;
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _props = new Dictionary<string, object>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        private Material() { }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            foreach (var kv in source._props) _props[kv.Key] = kv.Value;
            _keywords.UnionWith(source._keywords);
        }

        public Shader shader { get; set; }
        /// <summary>
        /// Starts at 2000 here whatever the shader, whereas Unity takes the shader's own queue
        /// until one is set.
        /// </summary>
        public int renderQueue { get; set; } = 2000;

        public Color color
        {
            get => _props.TryGetValue("_Color", out object v) && v is Color c ? c : Color.white;
            set => _props["_Color"] = value;
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        // No shader source is here to list its properties: every name is taken as declared, so setting it keeps the value.
        public bool HasProperty(string name) => true;

        public void SetFloat(string name, float value) => _props[name] = value;
        public float GetFloat(string name) => _props.TryGetValue(name, out object v) ? v is float f ? f : v is int i ? i : 0f : 0f;
        public void SetInt(string name, int value) => _props[name] = (float)value;
        public void SetColor(string name, Color value) => _props[name] = value;
        public Color GetColor(string name) => _props.TryGetValue(name, out object v) && v is Color c ? c : default;
        public void SetVector(string name, Vector4 value) => _props[name] = value;
        public Vector4 GetVector(string name) => _props.TryGetValue(name, out object v) && v is Vector4 c ? c : default;
        public void SetMatrix(string name, Matrix4x4 value) => _props[name] = value;
        public Matrix4x4 GetMatrix(string name) => _props.TryGetValue(name, out object v) && v is Matrix4x4 m ? m : default;
        public void SetTexture(string name, Texture value) => _props[name] = value;
        public Texture GetTexture(string name) => _props.TryGetValue(name, out object v) ? v as Texture : null;

        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);
        public string[] shaderKeywords
        {
            get { var a = new string[_keywords.Count]; _keywords.CopyTo(a); return a; }
            set { _keywords.Clear(); if (value != null) _keywords.UnionWith(value); }
        }
    }
}
