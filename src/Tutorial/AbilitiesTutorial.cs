using System;
using System.Collections.Generic;
using MELROREN.Model;
using MELROREN.Properties;

namespace MELROREN.Tutorial
{
    /// <summary>
    /// Explains each trait the first time a card with it comes into a battle (drawn by the player
    /// or played by the opponent): the battle pauses for the explanation and goes on after the tap.
    /// The traits explained are kept in its storage; it is finished once every trait has been.
    /// </summary>
    public class AbilitiesTutorial : TutorialBase
    {
        private const string ExplainedTraitsKey = "ExplainedTraits";

        private readonly List<int> _explainedTraits;
        private CardProperties.Trait _traitToExplain = CardProperties.Trait.None;
        private bool _explaining;

        public AbilitiesTutorial(TutorialController controller, Dictionary<string, object> storage) : base(controller)
        {
            _explainedTraits = StorageHelpers.SubList<int>.DeserializeOrCreateList(storage, ExplainedTraitsKey);
        }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();
            StorageHelpers.DictionaryField.Set(storage, ExplainedTraitsKey, StorageHelpers.SubList<int>.ToStorage(_explainedTraits));
            return storage;
        }

        /// <summary>
        /// True when the card has a trait not explained yet, which the tutorial then explains when
        /// started; while an explanation shows, further cards wait for a later one.
        /// </summary>
        public bool OnCardPlayed(PlayerCard card, int index)
        {
            if (_explaining)
            {
                return false;
            }

            _traitToExplain = CardProperties.Trait.None;
            foreach (CardProperties.Trait trait in card.Traits)
            {
                if (!_explainedTraits.Contains((int)trait))
                {
                    _traitToExplain = trait;
                    break;
                }
            }
            return _traitToExplain != CardProperties.Trait.None;
        }

        public override void OnTutorialStarted()
        {
            base.OnTutorialStarted();
            _explaining = true;
            PauseBattle();
            EnableScreenClick();
            ShowCenterText(CalrofenLocalizations.GetTraitExplanation(_traitToExplain), false);
            RunOnClick(OnExplanationRead);
        }

        public override void OnTutorialEnded()
        {
            _explaining = false;
            base.OnTutorialEnded();
        }

        private void OnExplanationRead()
        {
            _explainedTraits.Add((int)_traitToExplain);
            PlayBattle();
            EndTutorial(AllTraitsExplained(), true);
        }

        private bool AllTraitsExplained()
        {
            foreach (CardProperties.Trait trait in Enum.GetValues(typeof(CardProperties.Trait)))
            {
                if (trait != CardProperties.Trait.None && !_explainedTraits.Contains((int)trait))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
