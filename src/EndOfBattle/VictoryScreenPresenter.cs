using IXBERO.Localization;
using MELROREN.Audio;
using MELROREN.Battle;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.EndOfBattle {
    /// <summary>
    /// Story-battle victory screen: the coins won (the checkpoint's reward and any goody coins) and
    /// the pack promised. Init is what makes it visible.
    /// </summary>
    public class VictoryScreenPresenter : MonoBehaviour {
        [SerializeField]
        Animator animator;

        [SerializeField]
        Text coinsText;

        [SerializeField]
        Text rewardText;

        EndOfBattlePresenter _endOfBattlePresenter;

        static readonly int SkipAnimationHash = Animator.StringToHash("SkipAnimation");

        public void Init(EndOfBattlePresenter presenter, BattleResult result) {
            _endOfBattlePresenter = presenter;

            // A tutorial battle has no checkpoint and pays no coins.
            int coins = result.GoodyCoins + (result.Checkpoint != null ? result.Checkpoint.Properties.CoinRewardAmount : 0);
            coinsText.text = coins.ToString();
            TextLocalizer.SetOriginalText(rewardText, CalrofenLocalizations.GetCardPackName(result.RewardType));

            gameObject.SetActive(true);
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.Victory);
        }

        public void OnSkipClicked() {
            animator.SetBool(SkipAnimationHash, true);
        }

        public void OnContinueButtonClicked() {
            _endOfBattlePresenter.LeaveBattleScene();
        }
    }
}
