/*
 * Names the six directions along the three axes, two for each axis.
 */
namespace Common.Types
{
    public enum Direction
    {
        Up,
        Down,
        Left,
        Right,
        Forward,
        Backward
    }
}
