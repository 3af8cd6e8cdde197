/*
 * Builds a backend event request with eventKey FeedFetch and no other fields, so it can be sent as
 * constructed.
 */
namespace GameSparks.Api.Requests{
	using GameSparks.Core;
	public class LogEventRequest_FeedFetch : GSTypedRequest<LogEventRequest_FeedFetch, GameSparks.Api.Responses.LogEventResponse>
	{
		public LogEventRequest_FeedFetch() : 
				base("LogEventRequest")
		{
			request.AddString("eventKey", "FeedFetch");
		}
		
		/// <summary>
		/// Casts the raw reply and wraps it as a LogEventResponse.
		/// </summary>
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new GameSparks.Api.Responses.LogEventResponse((GSData)response);
		}
	}
}
