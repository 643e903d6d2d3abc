// Stand-in for Unity: materials, renderers, the camera, sound and the UI's image and text. No renderer and no
// sound device stand behind them: they keep state only.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(Shader shader) { name = ""; }

        public Material(Material source)
        {
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
        }

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float value) ? value : 0f;
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color value) ? value : default;
    }

    public class Renderer : Component
    {
        [SerializeField] Material shared;
        bool instanced;

        // Reading it gives this renderer its own copy of the material the first time.
        public Material material
        {
            get
            {
                if (shared != null && !instanced)
                {
                    shared = new Material(shared) { name = shared.name + " (Instance)" };
                    instanced = true;
                }
                return shared;
            }
            set
            {
                shared = value;
                instanced = false;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    // A 60 degree vertical field of view on a 1920x1080 screen.
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (GameObject go in StandIn.objects)
                    if (go.live && go.tag == "MainCamera" && go.GetComponent<Camera>() is Camera camera && camera.enabled) return camera;
                return null;
            }
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float perPixel = (float)Math.Tan(Math.PI / 6) / 540;
            Vector3 direction = transform.rotation * new Vector3((pos.x - 960) * perPixel, (pos.y - 540) * perPixel, 1);
            return new Ray(transform.position + direction * 0.3f, direction);
        }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        float endTime = float.NegativeInfinity;

        [field: SerializeField] public AudioClip clip { get; set; }
        [field: SerializeField] public float spatialBlend { get; set; }
        public bool isPlaying => Time.time < endTime;

        public void Play()
        {
            if (clip == null) return;
            endTime = Time.time + clip.length;
            StandIn.sounds.Add(clip.name);
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        [field: SerializeField] public Material material { get; set; }
        [field: SerializeField] public Color color { get; set; } = Color.white;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        [field: UnityEngine.SerializeField] public string text { get; set; } = "";
        [field: UnityEngine.SerializeField] public float fontSize { get; set; } = 36;
        [field: UnityEngine.SerializeField] public UnityEngine.Color color { get; set; } = UnityEngine.Color.white;
    }
}
