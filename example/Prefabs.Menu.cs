using UnityEngine;

namespace Example
{
    public static partial class Prefabs
    {
        // The speaker the developer panel shows where it plays a sound (DevPanelSounds fades it out).
        public static SpriteFX Speaker => Get("Speaker", () =>
        {
            var go = New("Speaker");
            Look(go, 0.5f, 0.5f, 0.5f, 0.5f);
            return go.AddComponent<SpriteFX>();
        });
    }
}
