/*
 * Builds a backend event request with eventKey CloudSaveFetchMetaData that sends only a DataID
 * string.
 */
namespace GameSparks.Api.Requests{
	using GameSparks.Core;
	public class LogEventRequest_CloudSaveFetchMetaData : GSTypedRequest<LogEventRequest_CloudSaveFetchMetaData, GameSparks.Api.Responses.LogEventResponse>
	{
		public LogEventRequest_CloudSaveFetchMetaData() : 
				base("LogEventRequest")
		{
			request.AddString("eventKey", "CloudSaveFetchMetaData");
		}
		
		/// <summary>
		/// Casts the raw reply and wraps it as a LogEventResponse; any metadata arrives inside that
		/// response.
		/// </summary>
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new GameSparks.Api.Responses.LogEventResponse((GSData)response);
		}

		public LogEventRequest_CloudSaveFetchMetaData Set_DataID(string value)
		{
			request.AddString("DataID", value);
			return this;
		}
	}
}
