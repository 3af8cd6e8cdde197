/*
 * Builds the TournamentRetrieveMatch log event, which carries a numeric Level and a Deck object
 * rather than a match id. The constructor fixes eventKey, each setter returns the request itself
 * so calls chain, and BuildResponse wraps the reply as a LogEventResponse.
 */
namespace GameSparks.Api.Requests{
	using GameSparks.Core;
	public class LogEventRequest_TournamentRetrieveMatch : GSTypedRequest<LogEventRequest_TournamentRetrieveMatch, GameSparks.Api.Responses.LogEventResponse>
	{
		public LogEventRequest_TournamentRetrieveMatch() : 
				base("LogEventRequest")
		{
			request.AddString("eventKey", "TournamentRetrieveMatch");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new GameSparks.Api.Responses.LogEventResponse((GSData)response);
		}

		public LogEventRequest_TournamentRetrieveMatch Set_Level(long value)
		{
			request.AddNumber("Level", value);
			return this;
		}

		public LogEventRequest_TournamentRetrieveMatch Set_Deck(GSData value)
		{
			request.AddObject("Deck", value);
			return this;
		}
	}
}
