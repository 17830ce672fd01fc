/// <summary>
/// The server's error codes, sent as {"code": n} in a failed reply's body. 937 is the lockdown
/// (downtime) code BlockGamePanel shows its downtime message for.
/// </summary>
public enum EResposeCode
{
	WRSC_SERVICE_IS_BUSY = 936,
	WRSC_API_LOCKDOWN = 937,
	WRSC_API_VERSION_REQ_SEQ_MISMATCH = 611,
	WRSC_GAME_VERSION_OUT_OF_DATE = 612
}
