/*
 * Builds a backend event request with eventKey CloudSavePullData that sends only a DataID string.
 */
namespace GameSparks.Api.Requests{
	using GameSparks.Core;
	public class LogEventRequest_CloudSavePullData : GSTypedRequest<LogEventRequest_CloudSavePullData, GameSparks.Api.Responses.LogEventResponse>
	{
		public LogEventRequest_CloudSavePullData() : 
				base("LogEventRequest")
		{
			request.AddString("eventKey", "CloudSavePullData");
		}
		
		/// <summary>
		/// Casts the raw reply and wraps it as a LogEventResponse; any pulled data arrives inside
		/// that response.
		/// </summary>
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new GameSparks.Api.Responses.LogEventResponse((GSData)response);
		}

		public LogEventRequest_CloudSavePullData Set_DataID(string value)
		{
			request.AddString("DataID", value);
			return this;
		}
	}
}
