/*
 * Builds a GameSparks LogEventRequest whose eventKey the constructor fixes to TournamentFetch. It
 * has no setters, so no other fields are sent, and BuildResponse wraps the reply as a plain
 * LogEventResponse.
 */
namespace GameSparks.Api.Requests{
	using GameSparks.Core;
	public class LogEventRequest_TournamentFetch : GSTypedRequest<LogEventRequest_TournamentFetch, GameSparks.Api.Responses.LogEventResponse>
	{
		public LogEventRequest_TournamentFetch() : 
				base("LogEventRequest")
		{
			request.AddString("eventKey", "TournamentFetch");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new GameSparks.Api.Responses.LogEventResponse((GSData)response);
		}
	}
}
