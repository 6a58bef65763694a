// Stand-in for the Unity engine: LayerMask. Layer names get numbers in the order they are first
// asked for ("Default" is layer 0), up to layer 31, like a project's layer list.
using System.Collections.Generic;

namespace UnityEngine
{
    [System.Serializable]
    public struct LayerMask
    {
        static readonly List<string> s_names = new List<string> { "Default" };

        [SerializeField] int _mask;

        public static implicit operator int(LayerMask mask) => mask._mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { _mask = intVal };

        public static int NameToLayer(string layerName)
        {
            int layer = s_names.IndexOf(layerName);
            if (layer >= 0 || string.IsNullOrEmpty(layerName)) return layer;
            if (s_names.Count > 31) return -1;
            s_names.Add(layerName);
            return s_names.Count - 1;
        }

        public static string LayerToName(int layer) => layer >= 0 && layer < s_names.Count ? s_names[layer] : "";

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
