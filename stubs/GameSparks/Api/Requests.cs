// Stand-in for the GameSparks SDK: the SDK's own requests that the game sends.
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
    /// <summary>Signs in with a user name and password; fails with DETAILS: UNRECOGNISED.</summary>
    public class AuthenticationRequest : GSTypedRequest<AuthenticationRequest, AuthenticationResponse>
    {
        public AuthenticationRequest() : base("AuthenticationRequest")
        {
        }

        protected override GSTypedResponse BuildResponse(GSObject response)
        {
            return new AuthenticationResponse(response);
        }

        public AuthenticationRequest SetUserName(string userName)
        {
            request.AddString("userName", userName);
            return this;
        }

        public AuthenticationRequest SetPassword(string password)
        {
            request.AddString("password", password);
            return this;
        }
    }

    /// <summary>Creates a player and signs in as it; fails with USERNAME: TAKEN.</summary>
    public class RegistrationRequest : GSTypedRequest<RegistrationRequest, RegistrationResponse>
    {
        public RegistrationRequest() : base("RegistrationRequest")
        {
        }

        protected override GSTypedResponse BuildResponse(GSObject response)
        {
            return new RegistrationResponse(response);
        }

        public RegistrationRequest SetDisplayName(string displayName)
        {
            request.AddString("displayName", displayName);
            return this;
        }

        public RegistrationRequest SetUserName(string userName)
        {
            request.AddString("userName", userName);
            return this;
        }

        public RegistrationRequest SetPassword(string password)
        {
            request.AddString("password", password);
            return this;
        }
    }

    /// <summary>
    /// A page of a leaderboard from the top: entryCount rows from offset (0 is the first).
    /// Social limits it to the player and the player's friends.
    /// </summary>
    public class LeaderboardDataRequest : GSTypedRequest<LeaderboardDataRequest, LeaderboardDataResponse>
    {
        public LeaderboardDataRequest() : base("LeaderboardDataRequest")
        {
        }

        protected override GSTypedResponse BuildResponse(GSObject response)
        {
            return new LeaderboardDataResponse(response);
        }

        public LeaderboardDataRequest SetLeaderboardShortCode(string shortCode)
        {
            request.AddString("leaderboardShortCode", shortCode);
            return this;
        }

        public LeaderboardDataRequest SetEntryCount(long entryCount)
        {
            request.AddNumber("entryCount", entryCount);
            return this;
        }

        public LeaderboardDataRequest SetOffset(long offset)
        {
            request.AddNumber("offset", offset);
            return this;
        }

        public LeaderboardDataRequest SetSocial(bool social)
        {
            request.AddBoolean("social", social);
            return this;
        }
    }

    /// <summary>
    /// The page of a leaderboard around the player's own row; fails with the short code's
    /// NO_ENTRY when the player has no row on it.
    /// </summary>
    public class AroundMeLeaderboardRequest : GSTypedRequest<AroundMeLeaderboardRequest, AroundMeLeaderboardResponse>
    {
        public AroundMeLeaderboardRequest() : base("AroundMeLeaderboardRequest")
        {
        }

        protected override GSTypedResponse BuildResponse(GSObject response)
        {
            return new AroundMeLeaderboardResponse(response);
        }

        public AroundMeLeaderboardRequest SetLeaderboardShortCode(string shortCode)
        {
            request.AddString("leaderboardShortCode", shortCode);
            return this;
        }

        public AroundMeLeaderboardRequest SetEntryCount(long entryCount)
        {
            request.AddNumber("entryCount", entryCount);
            return this;
        }

        public AroundMeLeaderboardRequest SetSocial(bool social)
        {
            request.AddBoolean("social", social);
            return this;
        }
    }
}
