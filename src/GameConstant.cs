/// <summary>
/// The choices that the selection screens hand on to the next scene, numbered from 1.
/// </summary>
public static class GameConstant
{
    public static int currentPlayer;
    public static int currentBike;
}
