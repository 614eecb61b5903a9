/// <summary>
/// Sixteen menu identifiers, numbered from MAIN as 0 up to LOCKSCREEN as 15.
/// </summary>
public enum MPMenuID
{
	MAIN,
	LOBBY_PLAYER,
	LOBBY_HOST,
	VOTING,
	PRESHOW,
	OPTIONS,
	NAME_CHANGE,
	PASS_CHANGE,
	KICK_PLAYER,
	LEAVE_LOBBY,
	CLOSE_LOBBY,
	PASSWORD,
	QUIT,
	INVITE,
	HOWTO,
	LOCKSCREEN
}
