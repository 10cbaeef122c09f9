/*
 * Class form of a status change that holds the old and new status, app id and name as public
 * fields.
 */
using CommonContracts.Game;

namespace CommonContracts
{
    internal class GameStatusEventArgs
    {
        public GameStatus OldStatus;
        public GameStatus NewStatus;
        public Uuid64 AppUuid;
        public string Name;
    }
}
