namespace CommonContracts.Responses;

/// <summary>
/// The signed-in user as the launcher stores it.
/// </summary>
internal class UserData
{
    public string Id { get; set; }
}
