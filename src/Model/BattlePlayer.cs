using System;
using System.Collections.Generic;
using MELROREN.Properties;

namespace MELROREN.Model
{
    /// <summary>
    /// One side of a battle: health, energy, the shuffled stack of its deck, the hand drawn from
    /// it and the cards played onto the table.
    /// </summary>
    public class BattlePlayer
    {
        private readonly List<PlayerCard> _stack;
        private float _currentHealth;
        private float _currentEnergy;

        /// <summary>
        /// The deck is shuffled into the stack; the hand and table start empty. The player's side
        /// holds a larger hand than the AI's.
        /// </summary>
        private BattlePlayer(List<PlayerCard> deck, float health, bool isPlayer)
        {
            IsPlayer = isPlayer;
            MaxHealth = health;
            _currentHealth = health;
            CanDrawCards = true;

            _stack = new List<PlayerCard>(deck);
            for (var i = _stack.Count - 1; i > 0; i--)
            {
                var j = UnityEngine.Random.Range(0, i + 1);
                var card = _stack[i];
                _stack[i] = _stack[j];
                _stack[j] = card;
            }

            Hand = new PlayerCard[isPlayer ? Constants.PlayerHandSize : Constants.AiHandSize];
            Table = new BattleCard[Constants.TableDeckSize];
        }

        #region Creation

        /// <summary>
        /// An opponent playing the given deck.
        /// </summary>
        public static BattlePlayer CreateFromDeck(List<PlayerCard> deck, float health)
        {
            return new BattlePlayer(deck, health, false);
        }

        /// <summary>
        /// The player's side: the active battle deck, and the health of the player's level.
        /// </summary>
        public static BattlePlayer CreatePlayerBattlePlayer(Player player)
        {
            return new BattlePlayer(player.ActiveBattleDeck, player.MaxHealth, true);
        }

        /// <summary>
        /// A level 1 opponent with a random deck of first-territory cards.
        /// </summary>
        public static BattlePlayer CreateRandomOpponent()
        {
            var health = new PlayerProperties().GetPlayerHealthAtLevel(1);
            return CreateFromDeck(PlayerCard.GetRandomAIDeck(0, 0), health);
        }

        /// <summary>
        /// The checkpoint's opponent cards at their listed levels, or, when the checkpoint lists
        /// none, a random deck of its territory levelled up by its cards level-up amount. Health
        /// is that of the opponent's XP level.
        /// </summary>
        public static BattlePlayer CreateOpponentForCheckpoint(CheckpointData checkpoint)
        {
            CheckpointProperties properties = checkpoint.Properties;
            List<string> cardNames = properties.OpponentCards;

            List<PlayerCard> deck;
            if (cardNames != null && cardNames.Count > 0)
            {
                deck = PlayerCard.GetCardListFrom(cardNames, properties.OpponentCardsLevels);
            }
            else
            {
                deck = PlayerCard.GetRandomAIDeck(checkpoint.TerritoryIndex, Math.Max(0, properties.OpponentCardsLevelupAmount));
            }

            return CreateFromDeck(deck, properties.OpponentHealth);
        }

        /// <summary>
        /// The player's side of a tutorial battle: the tutorial's cards at their levels. It draws
        /// nothing by itself; the tutorial deals its cards.
        /// </summary>
        public static BattlePlayer CreateTutorialPlayer(BattleTutorialProperties properties)
        {
            return CreateTutorialSide(properties.PlayerProperties, true);
        }

        /// <summary>
        /// The opponent of a tutorial battle, dealt by the tutorial like the player's side.
        /// </summary>
        public static BattlePlayer CreateTutorialOpponent(BattleTutorialProperties properties)
        {
            return CreateTutorialSide(properties.OpponentProperties, false);
        }

        private static BattlePlayer CreateTutorialSide(TutorialPlayerProperties properties, bool isPlayer)
        {
            var side = new BattlePlayer(PlayerCard.GetCardListFrom(properties.Cards, properties.CardsLevels), properties.Health, isPlayer);
            side.CanDrawCards = false;
            return side;
        }

        #endregion Creation

        /// <summary>
        /// True for the local player's side, false for the opponent.
        /// </summary>
        public bool IsPlayer { get; private set; }

        public float MaxHealth { get; private set; }

        /// <summary>
        /// Heals stop at MaxHealth; damage may take it below 0.
        /// </summary>
        public float CurrentHealth
        {
            get { return _currentHealth; }
            set { _currentHealth = Math.Min(value, MaxHealth); }
        }

        public bool IsDead { get { return CurrentHealth <= 0; } }

        public float MaxEnergy { get { return Constants.BattleMaxEnergy; } }

        /// <summary>
        /// Capped at MaxEnergy; a drain may leave it below 0.
        /// </summary>
        public float CurrentEnergy
        {
            get { return _currentEnergy; }
            set { _currentEnergy = Math.Min(value, MaxEnergy); }
        }

        public float EnergyGainPerSecond { get; set; }

        public float PrePlayTimeInSeconds { get; set; }

        /// <summary>
        /// While false, the Draw methods draw nothing (tutorials deal by hand).
        /// </summary>
        public bool CanDrawCards { get; set; }

        /// <summary>
        /// Hand slots; null is an empty slot.
        /// </summary>
        public PlayerCard[] Hand { get; private set; }

        /// <summary>
        /// Table slots 0 to 2; null is an empty slot.
        /// </summary>
        public BattleCard[] Table { get; private set; }

        /// <summary>
        /// The cards left to draw, the next one first.
        /// </summary>
        public IEnumerable<PlayerCard> Stack { get { return _stack.AsReadOnly(); } }

        #region Playing

        /// <summary>
        /// The card must be in the hand, and with checkEnergy, affordable now.
        /// </summary>
        public bool CanPlayCard(PlayerCard card, bool checkEnergy)
        {
            if (card == null || Array.IndexOf(Hand, card) < 0)
            {
                return false;
            }

            return !checkEnergy || CurrentEnergy >= card.EnergyCost;
        }

        /// <summary>
        /// Puts the hand card on the table slot and pays its energy. False, changing nothing, when
        /// the hand slot is empty, the table slot holds a living card or the energy is short.
        /// currentTime is the battle time of the play; the card's own clocks then run from
        /// UpdateTime.
        /// </summary>
        public bool PlayCard(int handIndex, int tableIndex, float currentTime)
        {
            if (handIndex < 0 || handIndex >= Hand.Length || tableIndex < 0 || tableIndex >= Table.Length)
            {
                return false;
            }

            var card = Hand[handIndex];
            if (!CanPlayCard(card, true))
            {
                return false;
            }

            if (Table[tableIndex] != null && !Table[tableIndex].IsDead)
            {
                return false;
            }

            CurrentEnergy -= card.EnergyCost;
            Hand[handIndex] = null;
            Table[tableIndex] = new BattleCard(card, IsPlayer);
            return true;
        }

        public void KillCard(int tableIndex)
        {
            Table[tableIndex] = null;
        }

        #endregion Playing

        #region Drawing

        /// <summary>
        /// Fills every empty hand slot from the stack and keeps the hand sorted by energy cost,
        /// cheapest first. Cards already in the hand that move are reported to onCardMoved (from,
        /// to, card) before the drawn ones go to onCardDrawn (slot, card); with an empty hand
        /// nothing moves, so onCardMoved may then be null.
        /// </summary>
        public void DrawCards(Action<int, PlayerCard> onCardDrawn, Action<int, int, PlayerCard> onCardMoved)
        {
            DrawSorted(CountEmptySlots(), onCardDrawn, onCardMoved);
        }

        /// <summary>
        /// Draws one card when handIndex is empty, keeping the hand sorted as DrawCards does; the
        /// new card may land in another slot.
        /// </summary>
        public void DrawCardIfPossible(int handIndex, Action<int, PlayerCard> onCardDrawn, Action<int, int, PlayerCard> onCardMoved)
        {
            if (Hand[handIndex] != null)
            {
                return;
            }

            DrawSorted(1, onCardDrawn, onCardMoved);
        }

        /// <summary>
        /// Fills the empty hand slots in slot order from the stack; no card moves.
        /// </summary>
        public void DrawCardsUnsorted(Action<int, PlayerCard> onCardDrawn)
        {
            for (var i = 0; i < Hand.Length; i++)
            {
                DrawCardIfPossibleUnsorted(i, onCardDrawn);
            }
        }

        public void DrawCardIfPossibleUnsorted(int handIndex, Action<int, PlayerCard> onCardDrawn)
        {
            if (Hand[handIndex] != null || !CanDrawCards || _stack.Count == 0)
            {
                return;
            }

            var card = TakeFromStack();
            Hand[handIndex] = card;
            if (onCardDrawn != null)
            {
                onCardDrawn(handIndex, card);
            }
        }

        private void DrawSorted(int count, Action<int, PlayerCard> onCardDrawn, Action<int, int, PlayerCard> onCardMoved)
        {
            if (!CanDrawCards || _stack.Count == 0 || count == 0)
            {
                return;
            }

            var held = new List<PlayerCard>();
            var oldIndices = new Dictionary<PlayerCard, int>();
            for (var i = 0; i < Hand.Length; i++)
            {
                if (Hand[i] != null)
                {
                    held.Add(Hand[i]);
                    oldIndices[Hand[i]] = i;
                }
            }

            var drawn = new List<PlayerCard>();
            while (drawn.Count < count && _stack.Count > 0)
            {
                drawn.Add(TakeFromStack());
            }

            // Stable by cost: held cards keep their order, drawn cards go after held ones of the
            // same cost.
            var sorted = new List<PlayerCard>(held);
            sorted.AddRange(drawn);
            var order = new List<int>();
            for (var i = 0; i < sorted.Count; i++)
            {
                order.Add(i);
            }
            order.Sort((a, b) =>
            {
                var compare = sorted[a].EnergyCost.CompareTo(sorted[b].EnergyCost);
                return compare != 0 ? compare : a.CompareTo(b);
            });

            Array.Clear(Hand, 0, Hand.Length);
            for (var i = 0; i < order.Count; i++)
            {
                Hand[i] = sorted[order[i]];
            }

            // Held cards keep their order, so reporting the moves to the left from the lowest slot
            // up, then the moves to the right from the highest slot down, always moves a card
            // into a slot that is free by then.
            if (onCardMoved != null)
            {
                for (var i = 0; i < order.Count; i++)
                {
                    int oldIndex;
                    if (oldIndices.TryGetValue(Hand[i], out oldIndex) && oldIndex > i)
                    {
                        onCardMoved(oldIndex, i, Hand[i]);
                    }
                }

                for (var i = order.Count - 1; i >= 0; i--)
                {
                    int oldIndex;
                    if (oldIndices.TryGetValue(Hand[i], out oldIndex) && oldIndex < i)
                    {
                        onCardMoved(oldIndex, i, Hand[i]);
                    }
                }
            }

            for (var i = 0; i < order.Count; i++)
            {
                if (!oldIndices.ContainsKey(Hand[i]) && onCardDrawn != null)
                {
                    onCardDrawn(i, Hand[i]);
                }
            }
        }

        private int CountEmptySlots()
        {
            var count = 0;
            foreach (var card in Hand)
            {
                if (card == null)
                {
                    count++;
                }
            }

            return count;
        }

        private PlayerCard TakeFromStack()
        {
            var card = _stack[0];
            _stack.RemoveAt(0);
            return card;
        }

        #endregion Drawing
    }
}
