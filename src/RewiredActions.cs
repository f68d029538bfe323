/// <summary>
/// Holds compile-time integer ids for eight input actions, Channel0 through Channel7, numbered 5 to
/// 12. Each id carries a Rewired attribute giving its category and friendly name. Because they are
/// const, their values are copied into calling code at compile time, so changing one needs the
/// callers rebuilt.
/// </summary>
public static class RewiredActions
{
    [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Channel0")]
    public const int Channel0 = 5;

    [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Channel1")]
    public const int Channel1 = 6;

    [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Channel2")]
    public const int Channel2 = 7;

    [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Channel3")]
    public const int Channel3 = 8;

    [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Channel4")]
    public const int Channel4 = 9;

    [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Channel5")]
    public const int Channel5 = 10;

    [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Channel6")]
    public const int Channel6 = 11;

    [Rewired.Dev.ActionIdFieldInfo(categoryName = "Default", friendlyName = "Channel7")]
    public const int Channel7 = 12;
}
