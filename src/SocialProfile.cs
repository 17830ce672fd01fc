/// <summary>
/// A user of the social network: the local player or a friend.
/// </summary>
public class SocialProfile
{
    public string id;
    public string firstName;
    public string lastName;
    public UserSex sex;
    /// <summary>
    /// Photo URL; empty when the user has none.
    /// </summary>
    public string photo;
}
