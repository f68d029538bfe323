/// <summary>
/// Serializable pairing of an integer id with a prefab name, which is empty by default.
/// </summary>
[System.Serializable]
public class PrefabData
{
    public	int		id;
	public	string	prefabName		= string.Empty;
}
