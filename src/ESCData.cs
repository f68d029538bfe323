/// <summary>
/// Governor set-up of an ESC, stored as JSON in the "escdata" attribute: the governor mode (see
/// EGovernorMode) and the head speeds of its three rpm switch positions.
/// </summary>
[System.Serializable]
public class ESCData
{
    public int mode = 0;
    public float rpm1;
    public float rpm2;
    public float rpm3;
}

/// <summary>
/// Governor modes in the order of the governor dropdown, which stores the index.
/// </summary>
public enum EGovernorMode
{
    OFF,
    ON,
    SENSITIVITY
}
