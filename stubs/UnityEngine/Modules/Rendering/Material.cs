// Stand-in for UnityEngine.Material and UnityEngine.MaterialPropertyBlock (Unity engine): plain
// replacements. Both keep the properties set on them by name and report them back (a renderer keeps a
// copy of the block given to SetPropertyBlock); a material also keeps its shader, keywords and render
// queue. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // The named values a material or property block keeps (lists, so that Instantiate copies them).
    [Serializable]
    internal sealed class MaterialProperties
    {
        readonly List<string> m_Names = new List<string>();
        readonly List<object> m_Values = new List<object>();

        public void Set(string name, object value)
        {
            int i = m_Names.IndexOf(name);
            if (i < 0)
            {
                m_Names.Add(name);
                m_Values.Add(value);
            }
            else
            {
                m_Values[i] = value;
            }
        }

        public T Get<T>(string name, T fallback)
        {
            int i = m_Names.IndexOf(name);
            if (i >= 0 && m_Values[i] is T)
                return (T)m_Values[i];
            return fallback;
        }

        public float GetFloat(string name)
        {
            return Get(name, 0f);
        }

        public bool Has(string name)
        {
            return m_Names.Contains(name);
        }

        public void CopyFrom(MaterialProperties source)
        {
            m_Names.Clear();
            m_Values.Clear();
            m_Names.AddRange(source.m_Names);
            m_Values.AddRange(source.m_Values);
        }
    }

    public class Material : Object
    {
        internal readonly MaterialProperties m_Properties = new MaterialProperties();
        readonly List<string> m_Keywords = new List<string>();
        int m_RenderQueue = -1;

        /// <summary>A blank placeholder material (what Resources.Load hands out for art).</summary>
        public Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            if (source == null)
                return;
            name = source.name;
            shader = source.shader;
            m_Properties.CopyFrom(source.m_Properties);
            m_Keywords.AddRange(source.m_Keywords);
            m_RenderQueue = source.m_RenderQueue;
        }

        public Shader shader { get; set; }

        /// <summary>-1 (the default) means the shader's queue, geometry (2000), as in the engine.</summary>
        public int renderQueue
        {
            get { return m_RenderQueue >= 0 ? m_RenderQueue : 2000; }
            set { m_RenderQueue = value; }
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public void EnableKeyword(string keyword)
        {
            if (!m_Keywords.Contains(keyword))
                m_Keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            m_Keywords.Remove(keyword);
        }

        /// <summary>True when the property has been set on this material.</summary>
        public bool HasProperty(string name)
        {
            return m_Properties.Has(name);
        }

        public void SetColor(string name, Color value) { m_Properties.Set(name, value); }
        public Color GetColor(string name) { return m_Properties.Get(name, new Color(0f, 0f, 0f, 0f)); }

        public void SetFloat(string name, float value) { m_Properties.Set(name, value); }
        public float GetFloat(string name) { return m_Properties.GetFloat(name); }

        public void SetInt(string name, int value) { m_Properties.Set(name, (float)value); }

        public void SetTexture(string name, Texture value) { m_Properties.Set(name, value); }
        public Texture GetTexture(string name) { return m_Properties.Get<Texture>(name, null); }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly MaterialProperties m_Properties = new MaterialProperties();

        public void SetColor(string name, Color value) { m_Properties.Set(name, value); }
        public void SetFloat(string name, float value) { m_Properties.Set(name, value); }
        public void SetTexture(string name, Texture value) { m_Properties.Set(name, value); }
    }
}
