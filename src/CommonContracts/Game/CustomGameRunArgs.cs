/*
 * Plain field bag for launching a game from a given path, with arguments, an app id and a free
 * flag.
 */
using System.IO;

namespace CommonContracts.Game
{
    internal class CustomGameRunArgs
    {
        public string Path;
        public string Args;
        public Uuid64 AppId;
        public bool IsFree;
    }
}
