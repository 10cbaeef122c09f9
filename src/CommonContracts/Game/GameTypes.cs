/*
 * Declares a 64-bit id type and several status and stage enums with no members. Uuid64 only wraps
 * a ulong value.
 */
namespace CommonContracts.Game
{
    /// <summary>
    /// A 64-bit id of a game or application.
    /// </summary>
    internal readonly struct Uuid64
    {
        public static readonly Uuid64 Zero = new Uuid64(0);

        public Uuid64(ulong value)
        {
            Value = value;
        }

        public ulong Value { get; }
    }

    internal enum InstallStatus
    {
    }

    internal enum GameStatus
    {
    }

    internal enum GameInstallationStage
    {
    }

    internal enum GameSynchronizationStage
    {
    }

    internal enum CommandType
    {
        /// <summary>
        /// NotSet is the first and only member, so it has the value 0, which is the default of the
        /// enum.
        /// </summary>
        NotSet,
    }
}
