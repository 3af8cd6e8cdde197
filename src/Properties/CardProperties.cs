/*
 * Holds one card's balance data, read from a shared key-value store through the base-class getters
 * (GetProperty, GetOptionalProperty, HasProperty). Per-level stats are integer lists where index 0
 * is level 1, and a level past the list's end is clamped to the last entry. Traits unlock at a
 * level named by a "<trait>UnlockLevel" property, except FastAttacker, which comes from attack
 * speed. Attack directions, heal directions and deploy time depend on whether a trait is unlocked
 * at the given level. Each per-card getter rereads the store on every call, while the static name
 * list is scanned once and cached.
 */
using System.Collections.Generic;
using System;
using MELROREN.Controller;
using UnityEngine;

namespace MELROREN.Properties
{
    public class CardProperties : BaseProperties
    {
        /// <summary>
        /// Enum.GetValues in GetTraitsAtLevel walks these in value order, so None is visited too,
        /// but HasTraitAtLevel never reports it as unlocked.
        /// </summary>
        public enum Trait
        {
            None = 0,
            StrikeBack = 2,
            Shield = 3,
            Ambush = 4,
            FastAttacker = 5,
            MultipleAttackDirections = 6,
            Heal = 7,
            Rampage = 8,
            Revive = 9,
            Energize = 10,
            Drain = 11,
            Stun = 12,
            Poison = 13,
        }

        /// <summary>
        /// The integer values double as list indices in CardRequestProperties, so Common through
        /// Legendary must stay 0 to 3 in this order.
        /// </summary>
        public enum CardRarity
        {
            Common = 0,
            Rare = 1,
            Epic = 2,
            Legendary = 3
        }

        /// <summary>
        /// Parsed from the letters L, M and R in direction property strings.
        /// </summary>
        public enum Direction
        {
            Left = -1,
            Middle = 0,
            Right = 1,
        }
        
        /// <summary>
        /// A shared read-only wrapper, so a caller that tries to add to or remove from the returned
        /// list gets an exception rather than changing it for every card.
        /// </summary>
        private static readonly IList<Direction> MiddleOnly = (new List<Direction> { Direction.Middle } ).AsReadOnly();
        /// <summary>
        /// Returned for cards whose Heal trait is not unlocked at the asked level.
        /// </summary>
        private static readonly IList<Direction> NoDirections = (new List<Direction> {} ).AsReadOnly();
        /// <summary>
        /// Null until the first successful scan in AllCardNames, then reused for the life of the
        /// process.
        /// </summary>
        private static List<string> _allCardNames = null;
        
        public CardProperties (string cardKey) : base (cardKey)
        {
        }

        /// <summary>
        /// Builds a new list of new instances on every read, in the order of AllCardNames.
        /// </summary>
        public static IList<CardProperties> AllCardProperties
        {
            get
            {
                return AllCardNames.ConvertAll(name => new CardProperties(name));
            }
        }

        /// <summary>
        /// True only when a "type" property is present and equals "card" or "tutorial_card";
        /// AllCardNames lists only "card", so tutorial cards pass this check but are not listed
        /// there.
        /// </summary>
        public bool Exists
        {
            get
            {
                if (!this.HasProperty("type"))
                {
                    return false;
                }
                string typeString = this.GetProperty<string>("type", "none");
                return typeString == "card" || typeString == "tutorial_card";
            }
        }
        
        /// <summary>
        /// Passing int.MaxValue counts every trait with any unlock level at all.
        /// </summary>
        public List<Trait> Traits
        {
            get
            {
                return GetTraitsAtLevel(int.MaxValue);
            }
        }
        /// <summary>
        /// Falls back to -1 when the property is missing.
        /// </summary>
        public int MaxLevel
        {
            get
            {
                return this.GetProperty<int>("maxlevel", -1);
            }
        }
        public int UnlockTerritory
        {
            get
            {
                return this.GetProperty<int>("unlockTerritory", -1);
            }
        }
        /// <summary>
        /// Falls back to -1 when the property is missing.
        /// </summary>
        public int EnergyCost
        {
            get
            {
                return this.GetProperty<int>("energyCost", -1);
            }
        }
        public int DrainAmount
        {
            get
            {
                return this.GetOptionalProperty<int>("drainAmount", 0);
            }
        }

        /// <summary>
        /// A missing value gives 0, which makes FastAttacker true, because HasTraitAtLevel only
        /// checks for a value below 3.0.
        /// </summary>
        public float AttackSpeedInSeconds
        {
            get
            {
                return this.GetProperty<float>("attackSpeedSeconds", 0f);
            }
        }

        /// <summary>
        /// Replaces the normal deploy time once Ambush is unlocked at the given level; the fallback
        /// is 0.2 seconds.
        /// </summary>
        public float AmbushTimeSeconds
        {
            get
            {
                return this.GetProperty<float>("ambushTimeSeconds", 0.2f);
            }
        }

        /// <summary>
        /// Ambush is checked first, so "deployTimeSeconds" is read only for levels where Ambush is
        /// still locked.
        /// </summary>
        public float GetDeployTimeAtLevel(int level)
        {
            if(this.HasTraitAtLevel(CardProperties.Trait.Ambush, level))
            {
                return AmbushTimeSeconds;
            }
            else
            {
                return this.GetProperty<float>("deployTimeSeconds", 0f);
            }
        }

        public float AttackDurationInSeconds
        {
            get
            {
                return this.GetProperty<float>("attackAnimationSeconds", 0f);
            }
        }

        public float EnergizeDurationInSeconds
        {
            get
            {
                return this.GetOptionalProperty<float>("energizeDurationSeconds", 0f);
            }
        }

        public float StunDurationInSeconds
        {
            get
            {
                return this.GetOptionalProperty<float>("stunDurationSeconds", 0f);
            }
        }

        public int PoisonTicks
        {
            get
            {
                return this.GetOptionalProperty<int>("poisonTicks", 0);
            }
        }

        public float PoisonTickDurationInSeconds
        {
            get
            {
                return this.GetOptionalProperty<float>("poisonTickDurationSeconds", 1.0f);
            }
        }
        
        /// <summary>
        /// A missing rarity arrives as an empty string, which RarityFromPropertyString logs and
        /// treats as Common.
        /// </summary>
        public CardRarity Rarity
        {
            get
            {
                return RarityFromPropertyString(this.GetProperty<string>("rarity", string.Empty));
            }
        }

        /// <summary>
        /// Falls back to the card's own key when no separate sprite name is configured.
        /// </summary>
        public string SpriteIdentifier
        {
            get
            {
                return this.GetOptionalProperty<string>("spriteIdentifier", BaseKey);
            }
        }

        public string LocalizationBaseKey
        {
            get
            {
                return this.GetOptionalProperty<string>("localizationBaseKey", BaseKey);
            }
        }

        /// <summary>
        /// On the first call it scans every key in the store. A key ending in ".type" whose value
        /// is "card" adds the key with ".type" removed, so "knight.type" = "card" adds "knight".
        /// Replace removes every ".type" in the key, not only the final one. The cached list itself
        /// is handed out, so a caller that changes it changes it for every later caller.
        /// </summary>
        public static List<string> AllCardNames
        {
            get
            {
                if (_allCardNames == null)
                {
                    IPropertiesManager pm = RootController.Instance.PropertiesManager;
                    // Without a manager, an empty list is returned and nothing is cached, so a
                    // later call scans again.
                    if (pm == null)
                    {
                        Debug.LogError("No IPropertiesManager was registered with the service locator.");
                        return new List<string>();
                    }
                    _allCardNames = new List<string>();
                    foreach (string key in pm.Keys)
                    {
                        if (key.EndsWith(".type"))
                        {
                            string type = pm.GetProperty<string>(key, string.Empty);
                            // Only the exact type "card" is listed; "tutorial_card" entries are
                            // skipped.
                            if (type == "card")
                            {
                                _allCardNames.Add(key.Replace(".type", string.Empty));
                            }
                        }
                    }
                }
                
                return _allCardNames;
            }
        }

        /// <summary>
        /// Reading this triggers the scan in AllCardNames if it has not run yet.
        /// </summary>
        public static int AllCardsCount
        {
            get
            {
                return AllCardNames.Count;
            }
        }

        /// <summary>
        /// MiddleOnly is the result unless MultipleAttackDirections is unlocked, so at low levels
        /// only Middle returns true.
        /// </summary>
        public bool CanAttackDirectionAtLevel(Direction direction, int level)
        {
            return GetAttackDirectionsAtLevel(level).Contains(direction);
        }

        public bool CanHealDirectionAtLevel(Direction direction, int level)
        {
            return GetHealDirectionsAtLevel(level).Contains(direction);
        }
        
        /// <summary>
        /// Levels are 1-based and clamp at the top. With attack [10, 12, 15], level 2 gives 12 and
        /// level 5 gives 15. The level must be at least 1, because nothing clamps the low end.
        /// </summary>
        public int GetAttackAtLevel(int level)
        {
            if (_attack.Count == 0)
            {
                // The format puts the card key in {1} and the level in {0}.
                Debug.LogErrorFormat("Can't get attack of {1} at level {0}: there are no attack levels defined.", level, BaseKey);
                return -1;
            }
            if (level > _attack.Count)
            {
                level = _attack.Count;
            }
            return _attack[level - 1];
        }

        /// <summary>
        /// Attack divided by seconds per attack. With attack [10, 12] and AttackSpeedInSeconds 1.5,
        /// level 2 gives 12 / 1.5 = 8.
        /// </summary>
        public float GetDamagePerSecondAtLevel(int level)
        {
            if (_attack.Count == 0)
            {
                Debug.LogErrorFormat("Can't get attack of {1} at level {0}: there are no attack levels defined.", level, BaseKey);
                return 0f;
            }
            if (level > _attack.Count)
            {
                level = _attack.Count;
            }
            int attack = _attack[level - 1];
            // The int is promoted to float, so the division keeps its fraction.
            return attack / AttackSpeedInSeconds;
        }
        
        /// <summary>
        /// Same 1-based lookup with clamping as GetAttackAtLevel, with -1 when no health levels are
        /// defined.
        /// </summary>
        public int GetHealthAtLevel(int level)
        {
            if (_health.Count == 0)
            {
                Debug.LogErrorFormat("Can't get health of {1} at level {0}: there are no health levels defined.", level, BaseKey);
                return -1;
            }
            if (level > _health.Count)
            {
                level = _health.Count;
            }
            return _health[level - 1];
        }

        /// <summary>
        /// Optional list; cards without heal data log an error and get -1.
        /// </summary>
        public int GetHealAmountAtLevel(int level)
        {
            if (_healAmount.Count == 0)
            {
                Debug.LogErrorFormat("Can't get healAmount of {1} at level {0}: there are no healAmount levels defined.", level, BaseKey);
                return -1;
            }
            if (level > _healAmount.Count)
            {
                level = _healAmount.Count;
            }
            return _healAmount[level - 1];
        }

        /// <summary>
        /// With MultipleAttackDirections unlocked, the directions come from
        /// "multipleAttackDirections". For example, "LR" yields Left and Right without Middle, and
        /// a missing property falls back to "M".
        /// </summary>
        public IList<Direction> GetAttackDirectionsAtLevel(int level)
        {
            if (HasTraitAtLevel(Trait.MultipleAttackDirections, level))
            {
                return GetDirectionListFromPropertyString(_attackDirectionString);
            }
            else
            {
                return MiddleOnly;
            }
        }

        /// <summary>
        /// Even when Heal is unlocked, a missing "healDirection" parses to an empty list, so
        /// CanHealDirectionAtLevel is then false for every direction.
        /// </summary>
        public IList<Direction> GetHealDirectionsAtLevel(int level)
        {
            if (HasTraitAtLevel(Trait.Heal, level))
            {
                return GetDirectionListFromPropertyString(_healDirectionString);
            }
            else
            {
                return NoDirections;
            }
        }

        /// <summary>
        /// Unlike the other per-level getters, an empty list returns 0 here, not -1.
        /// </summary>
        public int GetPoisonDamageAtLevel(int level)
        {
            if (_poisonDamage.Count == 0)
            {
                Debug.LogErrorFormat("Can't get poisonDamage of {1} at level {0}: there are no poisonDamage levels defined.", level, BaseKey);
                return 0;
            }
            if (level > _poisonDamage.Count)
            {
                level = _poisonDamage.Count;
            }
            return _poisonDamage[level - 1];
        }

        /// <summary>
        /// Returns the count that applies to the given 1-based level, clamped to the last entry;
        /// the list is read from "cardsNeeded".
        /// </summary>
        public int GetCardsNeededForLevel(int level)
        {
            List<int> cardsNeeded = this._cardsNeeded;
            if (cardsNeeded.Count == 0)
            {
                Debug.LogErrorFormat("Can't get cardsNeeded of {1} at level {0}: there are no cardsNeeded levels defined.", level, BaseKey);
                return -1;
            }
            if (level > cardsNeeded.Count)
            {
                level = cardsNeeded.Count;
            }
            return cardsNeeded[level - 1];
        }

        /// <summary>
        /// Same clamped lookup as GetCardsNeededForLevel, but the list is read from the "coins"
        /// property.
        /// </summary>
        public int GetCoinsNeededForLevel(int level)
        {
            List<int> coinsNeeded = this._coinsNeeded;
            if (coinsNeeded.Count == 0)
            {
                Debug.LogErrorFormat("Can't get coinsNeeded of {1} at level {0}: there are no coinsNeeded levels defined.", level, BaseKey);
                return -1;
            }
            if (level > coinsNeeded.Count)
            {
                level = coinsNeeded.Count;
            }
            return coinsNeeded[level - 1];
        }

        public int GetXPGainAtLevel(int level)
        {
            if (_xpGain.Count == 0)
            {
                Debug.LogErrorFormat("Can't get xpGain of {1} at level {0}: there are no xpGain levels defined.", level, BaseKey);
                return -1;
            }
            if (level > _xpGain.Count)
            {
                level = _xpGain.Count;
            }
            return _xpGain[level - 1];
        }

        /// <summary>
        /// Optional list; cards without revive data log an error and get -1.
        /// </summary>
        public int GetReviveAmountAtLevel(int level)
        {
            if (_reviveAmount.Count == 0)
            {
                Debug.LogErrorFormat("Can't get reviveAmount of {1} at level {0}: there are no reviveAmount levels defined.", level, BaseKey);
                return -1;
            }
            if (level > _reviveAmount.Count)
            {
                level = _reviveAmount.Count;
            }
            return _reviveAmount[level - 1];
        }

        /// <summary>
        /// A fresh list ordered by enum value, holding every trait HasTraitAtLevel accepts at this
        /// level.
        /// </summary>
        public List<Trait> GetTraitsAtLevel(int level)
        {
            List<Trait> unlocked = new List<Trait>();
            foreach (Trait trait in Enum.GetValues(typeof(Trait)))
            {
                if (HasTraitAtLevel(trait, level))
                {
                    unlocked.Add(trait);
                }
            }
            return unlocked;
        }

        public bool HasTrait(Trait trait)
        {
            // All traits that exist are unlocked.
            return HasTraitAtLevel(trait, int.MaxValue);
        }

        /// <summary>
        /// FastAttacker ignores the level. Every other listed trait is unlocked once its unlock
        /// level is set and is no higher than the given level. With "shieldUnlockLevel" 3, Shield
        /// is false at level 2 and true at 3. None falls through to false.
        /// </summary>
        public bool HasTraitAtLevel(Trait trait, int level)
        {
            // These traits need special handling.
            switch (trait)
            {
                case Trait.FastAttacker:
                    // Strict comparison: an attack speed of exactly 3.0 seconds does not count as
                    // fast.
                    return AttackSpeedInSeconds < 3.0f;
                case Trait.StrikeBack:
                case Trait.Shield:
                case Trait.Ambush:
                case Trait.MultipleAttackDirections:
                case Trait.Heal:
                case Trait.Rampage:
                case Trait.Revive:
                case Trait.Energize:
                case Trait.Drain:
                case Trait.Stun:
                case Trait.Poison: 
                {
                    int unlockLevel = GetUnlockLevel(trait);
                    // -1 means no unlock level is configured, and an unlock level of 0 counts as
                    // unlocked at every level from 0 up.
                    return unlockLevel > -1 && unlockLevel <= level;
                }
            }
            return false;
        }
        


        // Makes sure that the Level exists in the properties string, or returns -1, which we know to use as 'not unlocked'.
        // For this trait.

        public int GetUnlockLevel(Trait trait)
        {
            // Mapping: Get the base specific string for this trait.
            string traitName = null;
            // FastAttacker and None reach the default branch and report -1, since they have no
            // unlock property.
            switch (trait)
            {
                case Trait.MultipleAttackDirections:
                    traitName = "multipleAttack";
                    break;
                case Trait.Heal:
                    traitName = "heal";
                    break;
                case Trait.Revive:
                    traitName = "revive";
                    break;
                case Trait.StrikeBack:
                    traitName = "strikeBack";
                    break;
                case Trait.Shield:
                    traitName = "shield";
                    break;
                case Trait.Rampage:
                    traitName = "rampage";
                    break;
                case Trait.Energize:
                    traitName = "energize";
                    break;
                case Trait.Drain:
                    traitName = "drain";
                    break;
                case Trait.Ambush:
                    traitName = "ambush";
                    break;
                case Trait.Stun:
                    traitName = "stun";
                    break;
                case Trait.Poison:
                    traitName = "poison";
                    break;
                default:
                    return -1;
            }
            // For example, Stun reads "stunUnlockLevel"; a missing property gives -1.
            string uniqueTraitProperty = string.Format("{0}UnlockLevel", traitName);
            return this.GetOptionalProperty<int>(uniqueTraitProperty, -1);
        }


        // Actual Properties

        private string _attackDirectionString
        {
            get
            {
                // A multi-direction card with no explicit setting still attacks only Middle.
                return this.GetOptionalProperty<string>("multipleAttackDirections", "M");
            }
        }

        private string _healDirectionString
        {
            get
            {
                return this.GetOptionalProperty<string>("healDirection", string.Empty);
            }
        }

        /// <summary>
        /// Index 0 holds level 1; read through GetAttackAtLevel and GetDamagePerSecondAtLevel,
        /// which clamp high levels.
        /// </summary>
        private List<int> _attack
        {
            get
            {
                return this.GetProperty<List<int>>("attack", new List<int>());
            }
        }

        private List<int> _health
        {
            get
            {
                return this.GetProperty<List<int>>("health", new List<int>());
            }
        }

        public List<int> _healAmount
        {
            get
            {
                return this.GetOptionalProperty <List<int>>("healAmount", new List<int>());
            }
        }

        private List<int> _cardsNeeded
        {
            get
            {
                return this.GetProperty<List<int>>("cardsNeeded", new List<int>());
            }
        }

        private List<int> _coinsNeeded
        {
            get
            {
                // The key is "coins", not "coinsNeeded".
                return this.GetProperty<List<int>>("coins", new List<int>());
            }
        }

        private List<int> _xpGain
        {
            get
            {
                return this.GetProperty<List<int>>("xpGain", new List<int>());
            }
        }

        private List<int> _reviveAmount
        {
            get
            {
                return this.GetOptionalProperty<List<int>>("reviveAmount", new List<int>());
            }
        }

        private List<int> _poisonDamage
        {
            get
            {
                return this.GetOptionalProperty<List<int>>("poisonDamage", new List<int>());
            }
        }

        /// <summary>
        /// Matches exact lowercase strings only, so "Rare" or "rare " falls to the error branch and
        /// becomes Common.
        /// </summary>
        private CardRarity RarityFromPropertyString(string rarityProperty)
        {
            if (rarityProperty == "common")
            {
                return CardRarity.Common;
            }
            else if (rarityProperty == "rare")
            {
                return CardRarity.Rare;
            }
            else if (rarityProperty == "epic")
            {
                return CardRarity.Epic;
            }
            else if (rarityProperty == "legendary")
            {
                return CardRarity.Legendary;
            }
            else
            {
                Debug.LogErrorFormat("Can't parse '{0}' to a CardRarity for card {1}. Returning CardRarity.Common by default.", rarityProperty, BaseKey);
                return CardRarity.Common;
            }
        }

        /// <summary>
        /// The result is always ordered Left, Right, Middle, whatever the string's order, and each
        /// letter is tested once. "MRL" gives [Left, Right, Middle], and "LL" gives only [Left].
        /// Lowercase letters are not recognised.
        /// </summary>
        private List<Direction> GetDirectionListFromPropertyString(string directionString)
        {
            List<Direction> directions = new List<Direction>();
            if (directionString.Contains("L"))
            {
                directions.Add(Direction.Left);
            }
            if (directionString.Contains("R"))
            {
                directions.Add(Direction.Right);
            }
            if (directionString.Contains("M"))
            {
                directions.Add(Direction.Middle);
            }
            return directions;
        }
    }
}
