/// <summary>
/// Declares enums for terrain rendering settings: color channels, fog kinds and level-of-detail
/// modes, plus the menu and settings sections used to pick among terrain options.
/// </summary>
public enum RTPColorChannels
{
    /// <summary>
    /// R to A take 0 to 3, the same order as the indices of a Unity Color.
    /// </summary>
    R = 0,
    G = 1,
    B = 2,
    A = 3,
}

public enum RTPFogType
{
    Exponential = 0,
    Exp2 = 1,
    Linear = 2,
    None = 3,
}

public enum RTPLodLevel
{
    POM_SoftShadows = 0,
    POM_HardShadows = 1,
    POM_NoShadows = 2,
    PM = 3,
    SIMPLE = 4,
}

public enum ReliefTerrainControlTexturesItems
{
    Compose = 0,
    Acquire = 1,
    Controlmaps = 2,
}

public enum ReliefTerrainDerivedTexturesItems
{
    Atlasing = 0,
    Heightmaps = 1,
    Bumpmaps = 2,
    Globalnormal = 3,
}

public enum ReliefTerrainMenuItems
{
    Details = 0,
    Control = 1,
    CombinedTextures = 2,
    GeneralSettings = 3,
}

public enum ReliefTerrainSettingsItems
{
    MainSettings = 0,
    UVblend = 1,
    GlobalColor = 2,
    GlobalNormal = 3,
    Superdetail = 4,
    POMSettings = 5,
    VerticalTex = 6,
    Snow = 7,
    Water = 8,
    Glitter = 9,
}
