/// <summary>
/// Player balances and flags shared program-wide as static fields.
/// </summary>
public static class MainManager
{
	public static int playerCoin;
	public static int playerTicket;
	public static int rateShow;
	public static bool rejectedSignIn;
}
