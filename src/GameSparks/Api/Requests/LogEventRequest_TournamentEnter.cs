/*
 * Builds a backend event request with eventKey TournamentEnter; Coins and Level go in as numbers
 * and Deck as a GSData object, each added by a setter that returns the same request for chaining.
 */
namespace GameSparks.Api.Requests{
	using GameSparks.Core;
	public class LogEventRequest_TournamentEnter : GSTypedRequest<LogEventRequest_TournamentEnter, GameSparks.Api.Responses.LogEventResponse>
	{
		public LogEventRequest_TournamentEnter() : 
				base("LogEventRequest")
		{
			request.AddString("eventKey", "TournamentEnter");
		}
		
		/// <summary>
		/// Casts the raw reply and wraps it as a LogEventResponse.
		/// </summary>
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new GameSparks.Api.Responses.LogEventResponse((GSData)response);
		}

		public LogEventRequest_TournamentEnter Set_Coins(long value)
		{
			request.AddNumber("Coins", value);
			return this;
		}

		public LogEventRequest_TournamentEnter Set_Level(long value)
		{
			request.AddNumber("Level", value);
			return this;
		}

		public LogEventRequest_TournamentEnter Set_Deck(GSData value)
		{
			request.AddObject("Deck", value);
			return this;
		}
	}
}
