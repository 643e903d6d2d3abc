/// <summary>
/// State that outlives scene loads.
/// </summary>
public static class GameData
{
    public static int score;
}
