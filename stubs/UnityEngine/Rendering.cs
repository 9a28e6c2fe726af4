// Stand-in for the Unity engine: Camera, renderers, materials, sprites, textures, assets, Animator (no drawing).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    // Orthographic camera looking down +z; the view is orthographicSize high (half) and aspect wide.
    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 9.6f;

        /// <summary>
        /// Unlike Unity, aspect has no setter here and always follows Screen.width over
        /// Screen.height, ignoring any viewport rect.
        /// </summary>
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        public static Camera main
        {
            get
            {
                foreach (Camera camera in Engine.Cameras())
                {
                    if (camera.isActiveAndEnabled && camera.m_GameObject.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        private float HalfWidth { get { return orthographicSize * aspect; } }

        /// <summary>
        /// Only the camera's position is used: its rotation is ignored, where Unity would apply it,
        /// so the view is always treated as unrotated and orthographic.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3((position.x - c.x) / (2f * HalfWidth) + 0.5f, (position.y - c.y) / (2f * orthographicSize) + 0.5f, position.z - c.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (position.x - 0.5f) * 2f * HalfWidth, c.y + (position.y - 0.5f) * 2f * orthographicSize, c.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
        }

    }

    public class Renderer : Component
    {
        internal bool m_Enabled = true;
        internal Material m_Material;
        internal MaterialPropertyBlock m_Block;
        internal bool m_Visible;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        internal override void ResetCloneState()
        {
            m_Visible = false;
            m_Block = m_Block?.Copy();
        }

        // Like Unity, .material gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (m_Material == null || m_Material.m_Owner != this)
                {
                    m_Material = m_Material == null ? new Material("Default") : new Material(m_Material);
                    m_Material.m_Owner = this;
                }
                return m_Material;
            }
            set { m_Material = value; }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.CopyFrom(m_Block);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_Block = properties?.Copy();
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public sealed class TrailRenderer : Renderer
    {
        /// <summary>
        /// The body is empty because this stub keeps no trail points, whereas Unity's Clear removes
        /// all points of the trail.
        /// </summary>
        public void Clear()
        {
        }
    }

    public class Material : Object
    {
        internal Renderer m_Owner;
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        public Material(string name)
        {
            this.name = name;
        }

        public Material(Material source)
        {
            name = source.name;
            m_Floats = new Dictionary<string, float>(source.m_Floats);
        }

        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        public float GetFloat(string name) { return m_Floats.TryGetValue(name, out float v) ? v : 0f; }
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        public void SetFloat(string name, float value) { m_Floats[name] = value; }

        internal MaterialPropertyBlock Copy()
        {
            MaterialPropertyBlock copy = new MaterialPropertyBlock();
            copy.CopyFrom(this);
            return copy;
        }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            m_Floats.Clear();
            if (other == null)
            {
                return;
            }
            foreach (KeyValuePair<string, float> pair in other.m_Floats)
            {
                m_Floats[pair.Key] = pair.Value;
            }
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public sealed class Texture2D : Texture
    {
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot argument is ignored and not stored, unlike Unity, whose sprite keeps it.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" };
        }
    }

    public sealed class AudioClip : Object
    {
    }

    public class TextAsset : Object
    {
        private readonly string m_Text;

        internal TextAsset(byte[] bytes)
        {
            m_Text = Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
        }

        public string text { get { return m_Text; } }
    }

    // No animation clips: remembers the state that was played.
    public sealed class Animator : Behaviour
    {
        public float speed = 1f;
        public string currentState { get; private set; } = "";

        /// <summary>
        /// The layer and normalizedTime arguments are ignored, while Unity uses them to pick the
        /// layer and the start time of the state.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            currentState = stateName;
        }
    }
}
