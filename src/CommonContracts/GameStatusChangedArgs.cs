/*
 * Value-type payload for a game status transition that carries both the old and the new status, so
 * a receiver can react to the change itself.
 */
using CommonContracts.Game;

namespace CommonContracts
{
    internal struct GameStatusChangedArgs
    {
        public Uuid64 AppId { get; set; }
        public string Name { get; set; }

        public GameStatus OldGameStatus { get; set; }

        public GameStatus NewGameStatus { get; set; }
        public long GameDuration { get; set; }
    }
}
