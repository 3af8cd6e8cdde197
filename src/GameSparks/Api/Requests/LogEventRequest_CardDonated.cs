/*
 * Builds a backend event request with eventKey CardDonated, carrying one RequestId string.
 */
namespace GameSparks.Api.Requests{
	using GameSparks.Core;
	public class LogEventRequest_CardDonated : GSTypedRequest<LogEventRequest_CardDonated, GameSparks.Api.Responses.LogEventResponse>
	{
		public LogEventRequest_CardDonated() : 
				base("LogEventRequest")
		{
			request.AddString("eventKey", "CardDonated");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new GameSparks.Api.Responses.LogEventResponse((GSData)response);
		}

		/// <summary>
		/// Returns the same request so this call can be chained before sending.
		/// </summary>
		public LogEventRequest_CardDonated Set_RequestId(string value)
		{
			request.AddString("RequestId", value);
			return this;
		}
	}
}
