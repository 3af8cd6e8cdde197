// What the tournament tab of the Main scene holds beyond the references Wire gives it: the league
// list in its scroll view, the league prefab with an icon for each league of the tournament, and
// the profile bar that the rewards count into, with the texts of its counters.
using MELROREN;
using MELROREN.UI;
using UnityEngine;
using UnityEngine.UI;
using static Host.Scenes;

namespace Host
{
    public static class TournamentTab
    {
        public static void Compose(PvpViewController view)
        {
            LeaguesPresenter leagues = view.GetComponentInChildren<LeaguesPresenter>(true);
            ScrollToPosition scroller = leagues.GetComponentInChildren<ScrollToPosition>(true);
            ScrollRect scrollRect = scroller.gameObject.AddComponent<ScrollRect>();
            scrollRect.content = Child(scroller.gameObject, "Leagues").GetComponent<RectTransform>();
            SetField(leagues, "leagueList", scrollRect.content);
            LeaguePresenter league = Prefab<LeaguePresenter>(leagues, "League").GetComponent<LeaguePresenter>();
            SpriteArray icons = ScriptableObject.CreateInstance<SpriteArray>();
            icons.sprites = new[] { Resources.Load<Sprite>("League1"), Resources.Load<Sprite>("League2"), Resources.Load<Sprite>("League3"), Resources.Load<Sprite>("League4") };
            SetField(league, "leagueIcons", icons);
            SetField(leagues, "leaguePrefab", league);
            ProfileBarPresenter bar = Wire(new GameObject("ProfileBar", typeof(RectTransform)).AddComponent<ProfileBarPresenter>());
            Join(bar, bar.OnHelpButtonClicked);
            Join(bar, bar.OnCoinsPlusButtonClicked);
            Join(bar, bar.OnDiamondsPlusButtonClicked);
            GameObject profileBar = bar.gameObject;
            foreach (NumberChangeAnimator counter in profileBar.GetComponentsInChildren<NumberChangeAnimator>(true))
            {
                counter.CountDownField.AddComponent<Text>();
                counter.CountUpField.AddComponent<Text>();
            }
        }
    }
}
