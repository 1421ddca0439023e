// Stand-in for the Unity engine (UnityEngine): materials hold the property values set on them; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>Any name is found: a shader here is only its name.</summary>
        public static Shader Find(string name)
        {
            Shader shader = new Shader();
            shader.name = name;
            return shader;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
            this.name = shader == null ? string.Empty : shader.name;
        }

        /// <summary>A copy of source's shader and property values.</summary>
        public Material(Material source)
        {
            this.shader = source.shader;
            this.name = source.name;
            this.floats = new Dictionary<string, float>(source.floats);
            this.colors = new Dictionary<string, Color>(source.colors);
        }

        public void SetFloat(string name, float value)
        {
            this.floats[name] = value;
        }

        /// <summary>0 for a property never set.</summary>
        public float GetFloat(string name)
        {
            float value;
            return this.floats.TryGetValue(name, out value) ? value : 0f;
        }

        public void SetColor(string name, Color value)
        {
            this.colors[name] = value;
        }

        /// <summary>White for a property never set.</summary>
        public Color GetColor(string name)
        {
            Color value;
            return this.colors.TryGetValue(name, out value) ? value : new Color(1f, 1f, 1f, 1f);
        }
    }
}
