/*
 * Labels an operation as shape deletion, line move or shape move.
 */
namespace Layer
{
    public enum OpSource
    {
        DelShape = 0, MoveLine = 1, MoveShape = 2
    }
}
