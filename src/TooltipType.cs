/// <summary>
/// Tooltip kinds as tooltips.xml gives them in ttType.
/// </summary>
public static class TooltipType
{
    public const int character = 1;
}
