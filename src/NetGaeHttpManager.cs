/// <summary>
/// The HTTP status codes the game server's replies are checked against.
/// </summary>
public static class NetGaeHttpManager
{
	public enum HttpStatus
	{
		HTTP_OK = 200,
		HTTP_BAD_REQUEST = 400,
		HTTP_NOT_FOUND = 404,
		HTTP_SERVER_ERROR = 500,
	}
}
