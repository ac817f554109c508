/// <summary>
/// Value type pairing a user ID with a movie path, copied on assignment.
/// </summary>
public struct DubCommand
{
    public string userId;
    public string moviePath;
}
