/*
 * Vertical direction of travel, which SpikeBall reverses when it reaches the top or bottom edge.
 */
namespace Bounce.Enums
{
    public enum MoveVertical
    { Up, Down}
}
