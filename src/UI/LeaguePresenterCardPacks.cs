using System.Collections;
using MELROREN.CardPacks;
using UnityEngine;

namespace MELROREN.UI
{
	/// <summary>
	/// League card pack rewards: each pack flies to the card pack end position, then opens.
	/// </summary>
	public partial class LeaguePresenter
	{
		/// <summary>
		/// Awards the league's packs one after another. A pack that is no longer pending (already
		/// applied) is skipped without flying or opening.
		/// </summary>
		public IEnumerator AwardCardPacks()
		{
			foreach (CardPackRewardPromisePresenter presenter in _cardPackPresenters)
			{
				if (presenter.Reward == null)
				{
					continue;
				}

				CardPack cardPack = TournamentController.RewardsController.ApplyPendingCardPackLeagueReward(presenter.Reward.PackType);
				if (cardPack == null)
				{
					continue;
				}

				// The pack flies to its end position and greys out before its view opens.
				presenter.Tweener.Play(false);
				yield return new WaitForSeconds(presenter.MoveTrack.Duration);
				presenter.CardPackImage.material = _checkedMaterial;

				yield return OpenCardPack(cardPack);
			}
		}
	}
}
