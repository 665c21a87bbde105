// Stand-in for Unity 4's built-in components and assets the game names: AudioSource, AudioClip, Collider,
// BoxCollider, Camera, ParticleSystem, Texture, Texture2D, Material. State holders: nothing is drawn or heard.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>
        /// Always 0 here; in Unity it is the clip's length in seconds.
        /// </summary>
        public float length { get { return 0; } }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public float pitch = 1;
        public bool loop;
        public bool playOnAwake = true;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = clip != null; }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
    }

    public class Camera : Behaviour
    {
        public static Camera mainCamera { get { return Engine.objects.Find(o => !o.isPrefab && o.GetComponent<Camera>() != null)?.GetComponent<Camera>(); } }
        /// <summary>
        /// Returns its argument unchanged; Unity maps screen pixels into world space through the
        /// camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
    }

    public class ParticleSystem : Component
    {
        public bool enableEmission = true;
    }

    public class Texture : Object
    {
        public FilterMode filterMode;
    }

    public class Material : Object
    {
        public Texture mainTexture = new Texture();
    }

    public class Texture2D : Texture
    {
        readonly Color[] pixels;
        readonly int width;
        public Texture2D(int width, int height) { this.width = width; pixels = new Color[width * height]; }
        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        public void Apply() { }
    }
}
