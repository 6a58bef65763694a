using UnityEngine;

namespace Example
{
    // Blank placeholders for the game's art and sound: sizes and lengths are all they carry.
    public static class Art
    {
        public const float PixelsPerUnit = ScreenManager.pixelsPerUnit;

        // A blank sprite of width x height units; the pivot is normalized (0.5, 0 = bottom centre).
        public static Sprite Sprite(float width, float height, float pivotX = 0.5f, float pivotY = 0f)
        {
            var texture = new Texture2D(Mathf.RoundToInt(width * PixelsPerUnit), Mathf.RoundToInt(height * PixelsPerUnit));
            return UnityEngine.Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(pivotX, pivotY), PixelsPerUnit);
        }

        public static Sprite[] Sprites(int count, float width, float height, float pivotX = 0.5f, float pivotY = 0f)
        {
            var sprites = new Sprite[count];
            for (int i = 0; i < count; i++)
                sprites[i] = Sprite(width, height, pivotX, pivotY);
            return sprites;
        }

        public static AudioClip Clip(string name, float length) =>
            AudioClip.Create(name, Mathf.Max(1, Mathf.RoundToInt(length * 44100)), 1, 44100, false);

        public static RuntimeAnimatorController Animations(string name) => new RuntimeAnimatorController { name = name };

        // A state's clip: its events are (time, method) pairs, which the animator runs as animation events.
        public static AnimationClip Animation(string name, float length, bool loop, params (float time, string method)[] events) =>
            new AnimationClip
            {
                name = name, length = length, isLooping = loop,
                events = System.Array.ConvertAll(events, e => new AnimationEvent { time = e.time, functionName = e.method })
            };

        public static Material Material(string shader) => new Material(Shader.Find(shader));

        public static Font Font(string name) => new Font { name = name };
    }
}
