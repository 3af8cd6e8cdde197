/*
 * Builds the TournamentMatchLost log event. The constructor fixes eventKey, and the setters add
 * MatchId and a Deck object to the same request body. Each setter returns the request itself so
 * calls chain, and the reply comes back as a plain LogEventResponse.
 */
namespace GameSparks.Api.Requests{
	using GameSparks.Core;
	public class LogEventRequest_TournamentMatchLost : GSTypedRequest<LogEventRequest_TournamentMatchLost, GameSparks.Api.Responses.LogEventResponse>
	{
		public LogEventRequest_TournamentMatchLost() : 
				base("LogEventRequest")
		{
			request.AddString("eventKey", "TournamentMatchLost");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new GameSparks.Api.Responses.LogEventResponse((GSData)response);
		}

		public LogEventRequest_TournamentMatchLost Set_MatchId(string value)
		{
			request.AddString("MatchId", value);
			return this;
		}

		public LogEventRequest_TournamentMatchLost Set_Deck(GSData value)
		{
			request.AddObject("Deck", value);
			return this;
		}
	}
}
