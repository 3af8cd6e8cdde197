// What the tournament tab of the Main scene holds beyond the references Wire gives it: the league
// list in its scroll view, the league prefab with an icon for each league of the tournament, and
// the profile bar that the rewards count into, with the texts of its counters and the elements its
// variants show.
using System.Collections.Generic;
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
            ProfileBarPresenter profileBar = Wire(new GameObject("ProfileBar", typeof(RectTransform)).AddComponent<ProfileBarPresenter>());
            Join(profileBar, profileBar.OnHelpButtonClicked);
            Join(profileBar, profileBar.OnCoinsPlusButtonClicked);
            Join(profileBar, profileBar.OnDiamondsPlusButtonClicked);
            CounterTexts(profileBar.gameObject);
            ProfileBarElements(profileBar);
        }

        /// <summary>Gives each counter under the root a text for its count-down and one for its count-up value.</summary>
        public static void CounterTexts(GameObject root)
        {
            foreach (NumberChangeAnimator counter in root.GetComponentsInChildren<NumberChangeAnimator>(true))
            {
                counter.CountDownField.AddComponent<Text>();
                counter.CountUpField.AddComponent<Text>();
            }
        }

        /// <summary>The profile bar's elements, which its variants show and hide: each the object of its field.</summary>
        private static void ProfileBarElements(ProfileBarPresenter profileBar)
        {
            object elements = GetField<object>(profileBar, "elements");
            SetField(elements, "keys", new List<ProfileBarPresenter.Element>
            {
                ProfileBarPresenter.Element.Level, ProfileBarPresenter.Element.Coins, ProfileBarPresenter.Element.Diamonds,
                ProfileBarPresenter.Element.OnlineName, ProfileBarPresenter.Element.Trophies
            });
            SetField(elements, "values", new List<GameObject>
            {
                GetField<Component>(profileBar, "levelField").gameObject, GetField<Component>(profileBar, "coinsAnimator").gameObject,
                GetField<Component>(profileBar, "diamondsAnimator").gameObject, GetField<Component>(profileBar, "onlineName").gameObject,
                GetField<Component>(profileBar, "trophiesAnimator").gameObject
            });
        }
    }
}
