/*
 * Builds a backend event request with eventKey CloudSavePushData; the DataID string, a MetaData
 * object and the Data string are each added by a setter that returns the same request for
 * chaining.
 */
namespace GameSparks.Api.Requests{
	using GameSparks.Core;
	public class LogEventRequest_CloudSavePushData : GSTypedRequest<LogEventRequest_CloudSavePushData, GameSparks.Api.Responses.LogEventResponse>
	{
		public LogEventRequest_CloudSavePushData() : 
				base("LogEventRequest")
		{
			request.AddString("eventKey", "CloudSavePushData");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new GameSparks.Api.Responses.LogEventResponse((GSData)response);
		}

		public LogEventRequest_CloudSavePushData Set_DataID(string value)
		{
			request.AddString("DataID", value);
			return this;
		}

		public LogEventRequest_CloudSavePushData Set_MetaData(GSData value)
		{
			request.AddObject("MetaData", value);
			return this;
		}

		/// <summary>
		/// The saved data goes as one string field, while the metadata above goes as a GSData
		/// object.
		/// </summary>
		public LogEventRequest_CloudSavePushData Set_Data(string value)
		{
			request.AddString("Data", value);
			return this;
		}
	}
}
