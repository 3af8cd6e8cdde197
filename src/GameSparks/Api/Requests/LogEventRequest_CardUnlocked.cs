/*
 * Builds a backend event request with eventKey CardUnlocked, carrying the card's name and a Source
 * string, each set by a setter that returns the request for chaining.
 */
namespace GameSparks.Api.Requests{
	using GameSparks.Core;
	public class LogEventRequest_CardUnlocked : GSTypedRequest<LogEventRequest_CardUnlocked, GameSparks.Api.Responses.LogEventResponse>
	{
		public LogEventRequest_CardUnlocked() : 
				base("LogEventRequest")
		{
			request.AddString("eventKey", "CardUnlocked");
		}
		
		/// <summary>
		/// Casts the raw reply and wraps it as a LogEventResponse.
		/// </summary>
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new GameSparks.Api.Responses.LogEventResponse((GSData)response);
		}

		public LogEventRequest_CardUnlocked Set_CardName(string value)
		{
			request.AddString("CardName", value);
			return this;
		}

		public LogEventRequest_CardUnlocked Set_Source(string value)
		{
			request.AddString("Source", value);
			return this;
		}
	}
}
