/// <summary>
/// Maps HTTP status codes to an enum in which category names share values with specific codes
/// (SUCCESS and Ok are both 200). Success counts any code below 300, including 1xx, as successful.
/// </summary>
public class HTTPResponse 
{
	public enum Code
	{
		INFO = 100,
		Continue = 100,
		
		SUCCESS = 200,
		Ok = 200,
		Created = 201,
		Accepted = 202,
		
		REDIRECT = 300,
		
		CLIENTERROR = 400,
		BadRequest = 400,
		Unauthorized = 401,
		Forbidden 				   = 403,
		NotFound 				   = 404,
		MethodNotFound			   = 405,
		NotAcceptable			   = 406,
		ProxyAuthenicationRequired = 407,
		RequestTimeout 	= 408,
		RequestConflicit = 409,
		RequestGone	   = 410,
		ContentLengthRequired = 411,
		
		SERVERERROR = 500,
		InternalServerError 	= 500,
		NotImplemented			= 501		
	};
	
	
	public HTTPResponse()
	{
	}
	
	
	
	public static bool Success ( int code )
	{
		return code < (int)Code.REDIRECT;
	}
}
