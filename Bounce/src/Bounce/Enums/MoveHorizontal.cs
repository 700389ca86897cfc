/*
 * Horizontal direction of travel, which SpikeBall reverses when it reaches a side edge.
 */
namespace Bounce.Enums
{
    public enum MoveHorizontal
    { Left, Right}
}
