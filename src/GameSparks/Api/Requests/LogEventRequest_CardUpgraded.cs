/*
 * Builds a backend event request with eventKey CardUpgraded, carrying the card's name as a string
 * and its level as a number, each setter returning the request for chaining.
 */
namespace GameSparks.Api.Requests{
	using GameSparks.Core;
	public class LogEventRequest_CardUpgraded : GSTypedRequest<LogEventRequest_CardUpgraded, GameSparks.Api.Responses.LogEventResponse>
	{
		public LogEventRequest_CardUpgraded() : 
				base("LogEventRequest")
		{
			request.AddString("eventKey", "CardUpgraded");
		}
		
		/// <summary>
		/// Casts the raw reply and wraps it as a LogEventResponse.
		/// </summary>
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new GameSparks.Api.Responses.LogEventResponse((GSData)response);
		}

		public LogEventRequest_CardUpgraded Set_CardName(string value)
		{
			request.AddString("CardName", value);
			return this;
		}

		public LogEventRequest_CardUpgraded Set_CardLevel(long value)
		{
			request.AddNumber("CardLevel", value);
			return this;
		}
	}
}
