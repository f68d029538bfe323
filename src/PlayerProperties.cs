/// <summary>
/// Holds the string keys "id" and "name" for player properties.
/// </summary>
public class PlayerProperties
{
	public const	string id					= "id";
	public const	string name					= "name";
}
