/// <summary>
/// Bonus kinds, valued 0 to 4 in declaration order.
/// </summary>
public enum BonusType
{
    ShowPicture,
    ShowBorder,
    Arrange,
    Tile4,
    Tile8
}
