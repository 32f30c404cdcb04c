using Universal.Patterns;

namespace WrappingManagement
{
    // The width of a world that wraps around horizontally, as the characters' carousel does.
    public class WrappingManager : SingletonBehaviour<WrappingManager>
    {
        public float Width;

        // How far right one goes from fromX to toX, across the wrap when there is one.
        public float WrappedDistance(float fromX, float toX)
        {
            float distance = toX - fromX;
            return Width > 0f ? (distance % Width + Width) % Width : distance;
        }
    }
}
