// Stand-in for the game server: the campaign battle reports (cloud code of the campaign events),
// state in memory.
using System;
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Server
{
    /// <summary>
    /// Records each reported campaign battle: who fought, where, with which deck and whether it was
    /// won.
    /// </summary>
    public static class CampaignEvents
    {
        private static readonly List<CampaignBattle> ReportedBattles = new List<CampaignBattle>();

        /// <summary>Stand-in call for tests only: the battles reported since the last reset.</summary>
        public static IList<CampaignBattle> Battles
        {
            get { return ReportedBattles.AsReadOnly(); }
        }

        internal static void Register(Dictionary<string, Action<ServerEvent>> handlers)
        {
            handlers["CampaignBattleWon"] = e => Report(e, true);
            handlers["CampaignBattleLost"] = e => Report(e, false);
        }

        internal static void Reset()
        {
            ReportedBattles.Clear();
        }

        private static void Report(ServerEvent e, bool won)
        {
            long territory = e.RequireNumber("Territory");
            long checkpoint = e.RequireNumber("Checkpoint");
            GSData deck = e.Attributes.GetGSData("Deck");
            if (deck == null)
                e.Fail("Deck", "REQUIRED");
            if (e.Error.BaseData.Count > 0)
                return;
            ReportedBattles.Add(new CampaignBattle
            {
                Territory = territory,
                Checkpoint = checkpoint,
                Won = won,
                Deck = new Dictionary<string, object>(deck.BaseData)
            });
        }
    }

    /// <summary>One reported campaign battle; the deck maps card names to levels.</summary>
    public class CampaignBattle
    {
        public long Territory;
        public long Checkpoint;
        public bool Won;
        public Dictionary<string, object> Deck;
    }
}
