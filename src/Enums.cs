/// <summary>
/// Enum values; AudioType and AlertTypes double as array indices elsewhere.
/// </summary>
public enum ListTypes
{
	Coin, Ticket, Free
}

public enum AudioType
{
	UI_BUTTON, UI_BACK
}

public enum MessageBoxTypes
{
	OnlyOk, Wait
}

public enum AlertTypes
{
	Warning, Info, Congrats
}
