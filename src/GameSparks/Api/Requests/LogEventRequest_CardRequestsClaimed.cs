/*
 * Builds a backend event request with eventKey CardRequestsClaimed whose only field, RequestIds,
 * is a GSData object rather than a single string id.
 */
namespace GameSparks.Api.Requests{
	using GameSparks.Core;
	public class LogEventRequest_CardRequestsClaimed : GSTypedRequest<LogEventRequest_CardRequestsClaimed, GameSparks.Api.Responses.LogEventResponse>
	{
		public LogEventRequest_CardRequestsClaimed() : 
				base("LogEventRequest")
		{
			request.AddString("eventKey", "CardRequestsClaimed");
		}
		
		/// <summary>
		/// Casts the raw reply and wraps it as a LogEventResponse.
		/// </summary>
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new GameSparks.Api.Responses.LogEventResponse((GSData)response);
		}

		public LogEventRequest_CardRequestsClaimed Set_RequestIds(GSData value)
		{
			request.AddObject("RequestIds", value);
			return this;
		}
	}
}
