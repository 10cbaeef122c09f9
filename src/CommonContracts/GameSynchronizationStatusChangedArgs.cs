/*
 * Value-type payload naming a game by id and name, with the synchronization stage it reached.
 */
using CommonContracts.Game;

namespace CommonContracts
{
    internal struct GameSynchronizationStatusChangedArgs
    {
        public Uuid64 GameId { get; set; }
        public string GameName { get; set; }
        public GameSynchronizationStage Stage { get; set; }
    }
}
