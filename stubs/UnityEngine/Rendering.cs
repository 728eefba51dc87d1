// Stand-in for the Unity engine (UnityEngine): cameras, renderers, sprites, text meshes, particles,
// GUI labels, gizmos and resources, written from the calls in src/. Nothing is drawn: these hold the
// state a renderer would draw from.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A view onto the scene. Camera.main is the first enabled camera tagged MainCamera.
    /// </summary>
    public class Camera : Behaviour
    {
        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5f;

        public static Camera main
        {
            get
            {
                foreach (Camera camera in Engine.FindSceneComponents<Camera>())
                {
                    if (camera.enabled && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }

        /// <summary>
        /// Pixel coordinates from the bottom left of the screen; z is the distance in front of the
        /// camera. The view is orthographic, orthographicSize units above and below the centre.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float aspect = (float)Screen.width / Screen.height;
            float x = (local.x / (2f * m_OrthographicSize * aspect) + 0.5f) * Screen.width;
            float y = (local.y / (2f * m_OrthographicSize) + 0.5f) * Screen.height;
            return new Vector3(x, y, local.z);
        }
    }

    /// <summary>
    /// What a renderer draws with; only its colour is kept.
    /// </summary>
    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
    }

    /// <summary>
    /// Something drawn. Reading material gives this renderer its own material, as in Unity.
    /// </summary>
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private string m_SortingLayerName = "Default";
        [SerializeField] private int m_SortingOrder;
        private Material m_Material;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public string sortingLayerName { get => m_SortingLayerName; set => m_SortingLayerName = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }

        public Material material
        {
            get => m_Material ??= new Material { name = name + " (Instance)" };
            set => m_Material = value;
        }
    }

    /// <summary>
    /// The renderer of a primitive mesh.
    /// </summary>
    public class MeshRenderer : Renderer
    {
    }

    /// <summary>
    /// The renderer of a trail behind a moving object.
    /// </summary>
    public class TrailRenderer : Renderer
    {
    }

    public enum SpriteDrawMode
    {
        Simple,
        Sliced,
        Tiled
    }

    /// <summary>
    /// Draws a sprite tinted by color.
    /// </summary>
    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private SpriteDrawMode m_DrawMode;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public SpriteDrawMode drawMode { get => m_DrawMode; set => m_DrawMode = value; }
    }

    /// <summary>
    /// An image for sprites; its pixels are kept as set.
    /// </summary>
    public class Texture2D : Object
    {
        private Color[] m_Pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_Pixels = new Color[width * height];
        }

        public int width { get; }
        public int height { get; }

        public void SetPixels(Color[] colors)
        {
            m_Pixels = (Color[])colors.Clone();
        }

        public void Apply()
        {
        }
    }

    /// <summary>
    /// A rectangle of a texture drawn as a 2D image. A sprite made with `new Sprite()` is a blank
    /// placeholder with no texture.
    /// </summary>
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, name = "Sprite" };
        }
    }

    public enum TextAlignment
    {
        Left,
        Center,
        Right
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    /// <summary>
    /// Text placed in the world.
    /// </summary>
    public class TextMesh : Component
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_FontSize;
        [SerializeField] private TextAlignment m_Alignment;
        [SerializeField] private TextAnchor m_Anchor;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private float m_CharacterSize = 1f;

        public string text { get => m_Text; set => m_Text = value; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public TextAlignment alignment { get => m_Alignment; set => m_Alignment = value; }
        public TextAnchor anchor { get => m_Anchor; set => m_Anchor = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public float characterSize { get => m_CharacterSize; set => m_CharacterSize = value; }
    }

    public enum ParticleSystemSimulationSpace
    {
        Local,
        World,
        Custom
    }

    public enum ParticleSystemShapeType
    {
        Sphere,
        Hemisphere,
        Cone,
        Box,
        Circle
    }

    /// <summary>
    /// A value for a particle setting; only constants are used.
    /// </summary>
    public struct MinMaxCurve
    {
        public float constant;

        public static implicit operator MinMaxCurve(float value)
        {
            return new MinMaxCurve { constant = value };
        }
    }

    /// <summary>
    /// A colour setting for particles; only gradients are used.
    /// </summary>
    public struct MinMaxGradient
    {
        public Gradient gradient;

        public static implicit operator MinMaxGradient(Gradient value)
        {
            return new MinMaxGradient { gradient = value };
        }
    }

    /// <summary>
    /// An emitter. Its modules are views that write straight to the system, as in Unity; whether it
    /// plays is all that changes over time.
    /// </summary>
    public class ParticleSystem : Component
    {
        [SerializeField] private bool m_IsPlaying = true;
        [SerializeField] private float m_StartSpeed = 5f;
        [SerializeField] private float m_StartSize = 1f;
        [SerializeField] private float m_StartLifetime = 5f;
        [SerializeField] private ParticleSystemSimulationSpace m_SimulationSpace;
        [SerializeField] private bool m_EmissionEnabled = true;
        [SerializeField] private float m_RateOverTime = 10f;
        [SerializeField] private ParticleSystemShapeType m_ShapeType = ParticleSystemShapeType.Cone;
        [SerializeField] private float m_ShapeAngle = 25f;
        [SerializeField] private bool m_ColorOverLifetimeEnabled;
        [SerializeField] private Gradient m_ColorOverLifetime;

        public bool isPlaying => m_IsPlaying;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        public void Play()
        {
            m_IsPlaying = true;
        }

        public void Stop()
        {
            m_IsPlaying = false;
        }

        /// <summary>
        /// Start speed, size, lifetime and simulation space.
        /// </summary>
        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system)
            {
                m_System = system;
            }

            public MinMaxCurve startSpeed { get => m_System.m_StartSpeed; set => m_System.m_StartSpeed = value.constant; }
            public MinMaxCurve startSize { get => m_System.m_StartSize; set => m_System.m_StartSize = value.constant; }
            public MinMaxCurve startLifetime { get => m_System.m_StartLifetime; set => m_System.m_StartLifetime = value.constant; }
            public ParticleSystemSimulationSpace simulationSpace { get => m_System.m_SimulationSpace; set => m_System.m_SimulationSpace = value; }
        }

        /// <summary>
        /// How many particles are emitted per second.
        /// </summary>
        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system)
            {
                m_System = system;
            }

            public bool enabled { get => m_System.m_EmissionEnabled; set => m_System.m_EmissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => m_System.m_RateOverTime; set => m_System.m_RateOverTime = value.constant; }
        }

        /// <summary>
        /// The shape particles leave from.
        /// </summary>
        public struct ShapeModule
        {
            private readonly ParticleSystem m_System;

            internal ShapeModule(ParticleSystem system)
            {
                m_System = system;
            }

            public ParticleSystemShapeType shapeType { get => m_System.m_ShapeType; set => m_System.m_ShapeType = value; }
            public float angle { get => m_System.m_ShapeAngle; set => m_System.m_ShapeAngle = value; }
        }

        /// <summary>
        /// The colour of particles over their life.
        /// </summary>
        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem m_System;

            internal ColorOverLifetimeModule(ParticleSystem system)
            {
                m_System = system;
            }

            public bool enabled { get => m_System.m_ColorOverLifetimeEnabled; set => m_System.m_ColorOverLifetimeEnabled = value; }
            public MinMaxGradient color { get => m_System.m_ColorOverLifetime; set => m_System.m_ColorOverLifetime = value.gradient; }
        }
    }

    /// <summary>
    /// A colour key of a gradient.
    /// </summary>
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    /// <summary>
    /// An alpha key of a gradient.
    /// </summary>
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    /// <summary>
    /// Colour and alpha keys over 0 to 1.
    /// </summary>
    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; private set; } = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys { get; private set; } = new GradientAlphaKey[0];

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    /// <summary>
    /// The text colour of a GUI style's state.
    /// </summary>
    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    /// <summary>
    /// How a GUI label is drawn.
    /// </summary>
    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
    }

    /// <summary>
    /// Immediate-mode GUI. The labels drawn in a frame's OnGUI are kept until the next frame's.
    /// </summary>
    public static class GUI
    {
        internal static readonly List<string> s_Labels = new List<string>();
        internal static readonly List<string> s_Drawing = new List<string>();

        public static void Label(Rect position, string text)
        {
            s_Drawing.Add(text);
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            s_Drawing.Add(text);
        }
    }

    /// <summary>
    /// Editor drawing; nothing is drawn in a player.
    /// </summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static Matrix4x4 matrix { get; set; }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawIcon(Vector3 center, string name, bool allowScaling)
        {
        }
    }

    /// <summary>
    /// Assets in a Resources folder. The project ships none, so every load gives null.
    /// </summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            return null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Scene loading. The game has one scene and loads no other; this type is here so the scripts'
    /// `using UnityEngine.SceneManagement;` compiles.
    /// </summary>
    public static class SceneManager
    {
    }
}
