/// <summary>
/// Full available list of cloud servers. Like "eu" for Europe or "us" for USA.
/// </summary>
public enum CloudRegionCode
{
    eu,
    us,
    asia,
    jp,
    /// <summary>
    /// jp is 3, none is 4 and au is 5, so sorting by value places none before au.
    /// </summary>
    au = 5,
    none = 4,
}
