/*
 * Builds a backend event request with eventKey CardRequested; the card is named by a string and
 * the amount is sent as a number, each setter returning the request for chaining.
 */
namespace GameSparks.Api.Requests{
	using GameSparks.Core;
	public class LogEventRequest_CardRequested : GSTypedRequest<LogEventRequest_CardRequested, GameSparks.Api.Responses.LogEventResponse>
	{
		public LogEventRequest_CardRequested() : 
				base("LogEventRequest")
		{
			request.AddString("eventKey", "CardRequested");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new GameSparks.Api.Responses.LogEventResponse((GSData)response);
		}

		/// <summary>
		/// CardName goes in as a string field, AmountNeeded below as a number.
		/// </summary>
		public LogEventRequest_CardRequested Set_CardName(string value)
		{
			request.AddString("CardName", value);
			return this;
		}

		public LogEventRequest_CardRequested Set_AmountNeeded(long value)
		{
			request.AddNumber("AmountNeeded", value);
			return this;
		}
	}
}
