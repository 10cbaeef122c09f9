/*
 * Pairs a command type with an app id.
 */
using CommonContracts.Game;

namespace CommonContracts
{
    internal class UriSchemeCommand
    {
        public CommandType Type { get; set; }
        public Uuid64 AppUuid { get; set; }

        /// <summary>
        /// One shared static instance with the NotSet type and Uuid64.Zero, so a change to its
        /// properties is seen by every reference to it.
        /// </summary>
        public static UriSchemeCommand NotSetCommand = new UriSchemeCommand
        {
            AppUuid = Uuid64.Zero,
            Type = CommandType.NotSet,
        };
    }
}
