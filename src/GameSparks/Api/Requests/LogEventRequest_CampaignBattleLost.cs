/*
 * Builds a backend event request with eventKey CampaignBattleLost; Territory, Checkpoint and Deck
 * are added one field per setter, and each setter returns the same request so the calls can be
 * chained before it is sent.
 */
namespace GameSparks.Api.Requests{
	using GameSparks.Core;
	public class LogEventRequest_CampaignBattleLost : GSTypedRequest<LogEventRequest_CampaignBattleLost, GameSparks.Api.Responses.LogEventResponse>
	{
		public LogEventRequest_CampaignBattleLost() : 
				base("LogEventRequest")
		{
			request.AddString("eventKey", "CampaignBattleLost");
		}
		
		/// <summary>
		/// Casts the raw reply and wraps it as a LogEventResponse.
		/// </summary>
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new GameSparks.Api.Responses.LogEventResponse((GSData)response);
		}

		public LogEventRequest_CampaignBattleLost Set_Territory(long value)
		{
			request.AddNumber("Territory", value);
			return this;
		}

		public LogEventRequest_CampaignBattleLost Set_Checkpoint(long value)
		{
			request.AddNumber("Checkpoint", value);
			return this;
		}

		public LogEventRequest_CampaignBattleLost Set_Deck(GSData value)
		{
			request.AddObject("Deck", value);
			return this;
		}
	}
}
