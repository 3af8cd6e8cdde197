/*
 * Builds a typed request that logs a challenge event under a fixed event key, optionally naming a
 * challenge instance, and wraps the reply as a LogChallengeEventResponse.
 */
namespace GameSparks.Api.Requests{
	using GameSparks.Core;
	public class LogChallengeEventRequest_TournamentClaimRewards : GSTypedRequest<LogChallengeEventRequest_TournamentClaimRewards, GameSparks.Api.Responses.LogChallengeEventResponse>
	{
		public LogChallengeEventRequest_TournamentClaimRewards() : 
				base("LogChallengeEventRequest")
		{
			// Set in the constructor, so every instance carries this same event key.
			request.AddString("eventKey", "LogChallengeEventRequest_TournamentClaimRewards");
		}
		
		protected override GSTypedResponse BuildResponse(GSObject response)
		{
			return new GameSparks.Api.Responses.LogChallengeEventResponse((GSData)response);
		}

		public LogChallengeEventRequest_TournamentClaimRewards SetChallengeInstanceId(string challengeInstanceId)
		{
			request.AddString("challengeInstanceId", challengeInstanceId);
			// Returning this lets callers chain setter calls.
			return this;
		}
	}
}
