/// <summary>
/// Passes authentication straight to GarnodorTools.PlayGames.Authenticate.
/// </summary>
public static class PlayCenter
{
	public static void Authenticate()
	{
		GarnodorTools.PlayGames.Authenticate();
	}
}
