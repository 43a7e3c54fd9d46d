// Stand-in for the Unity engine's drawing, animation and effects components (UnityEngine): they
// keep the state that the scripts set and read, and draw, animate and emit nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material
    {
        Dictionary<string, float> floats = new Dictionary<string, float>();

        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out float v) ? v : 0; }
    }

    public class Renderer : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public int sortingOrder { get; set; }
        [field: SerializeField] public string sortingLayerName { get; set; } = "Default";
        public Material material { get; } = new Material();
    }

    public class Sprite : Object
    {
        [field: SerializeField] public Bounds bounds { get; set; } = new Bounds(Vector3.zero, new Vector3(1, 1, 0));
    }

    public class SpriteRenderer : Renderer
    {
        [field: SerializeField] public Sprite sprite { get; set; }
        [field: SerializeField] public Color color { get; set; } = Color.white;
        [field: SerializeField] public bool flipX { get; set; }
        [field: SerializeField] public bool flipY { get; set; }
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash;
    }

    public class Animator : Behaviour
    {
        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        Dictionary<int, float> weights = new Dictionary<int, float>();

        [field: SerializeField] public float speed { get; set; } = 1;

        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { return bools.TryGetValue(name, out bool v) && v; }
        /// <summary>
        /// The trigger stays set until SetBool clears it, because no transition consumes it as in
        /// Unity.
        /// </summary>
        public void SetTrigger(string name) { bools[name] = true; }
        public void SetLayerWeight(int layer, float weight) { weights[layer] = weight; }
        public float GetLayerWeight(int layer) { return weights.TryGetValue(layer, out float w) ? w : layer == 0 ? 1 : 0; }

        /// <summary>No clip plays, so no layer is ever in a named state.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name) hash = (hash ^ c) * 16777619;
                return hash;
            }
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public int particleCount { get; private set; }

        /// <summary>
        /// Particles never expire here: the count only grows, and Stop does not lower it.
        /// </summary>
        public void Emit(int count) { particleCount += count; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class Camera : Behaviour
    {
        [field: SerializeField] public float orthographicSize { get; set; } = 5;
        public float aspect { get { return Screen.width / (float)Screen.height; } }
    }

    public class Canvas : Behaviour { }
}
