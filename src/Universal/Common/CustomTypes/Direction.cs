/*
 * Names two opposite directions, Forward and Backward, as a plain enum.
 */
namespace Universal.Common.CustomTypes
{
    public enum Direction
    {
        Forward,
        Backward
    }
}
