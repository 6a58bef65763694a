// Stand-in for the Unity engine: Resolution.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width;
        public int height;
    }
}
