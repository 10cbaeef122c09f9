using System.IO;
using System.Text.Json;
using CommonContracts;
using CommonContracts.Responses;
using Squirrel.Update.Entities.Helpers;

namespace Squirrel.Update.Contracts
{
    public interface IUpdateStorage
    {
        LastAuthenticatedUserStorage LastAuthenticatedUserStorage { get; }
    }

    internal class UpdateStorage : IUpdateStorage
    {
        public LastAuthenticatedUserStorage LastAuthenticatedUserStorage { get; } =
            new LastAuthenticatedUserStorage(Path.Combine(Helper.UpdateExeDirectory, "storage.json"));
    }

    /// <summary>
    /// The user that the launcher stored last, in a JSON object under the key Constants.UserUUID.
    /// </summary>
    public class LastAuthenticatedUserStorage
    {
        private readonly string path;

        public LastAuthenticatedUserStorage(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Null when no user is stored.
        /// </summary>
        internal UserData Get()
        {
            if (!File.Exists(path))
                return null;

            using (var document = JsonDocument.Parse(File.ReadAllText(path)))
            {
                return document.RootElement.TryGetProperty(Constants.UserUUID, out var id) ? new UserData { Id = id.GetString() } : null;
            }
        }
    }
}
