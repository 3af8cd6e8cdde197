/*
 * Tracks the player's card pack slots and free packs. Each pending pack is a promise tied to a
 * slot index below Constants.CardPackSlots; only one may be unlocking at a time. A promise becomes
 * a CardPack when it is opened normally, bought off with diamonds, or sped up for free. Free timed
 * packs use a UTC timestamp and victory packs a win counter; changes in their availability are
 * announced through events when the counter moves or availability is polled. Opened packs are
 * applied and then announced. State is read from the storage dictionary in the constructor and
 * written back into that same dictionary by Serialize.
 */
using System;
using System.Collections.Generic;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using MELROREN.Controller;
using MELROREN.Model;
using MELROREN.Properties;
using MELROREN.Track;
using MELROREN.Utilities;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace MELROREN.CardPacks
{
    public class CardPackRootController : StorageHelpers.IDictionaryStored, Controller.IController
    {
		#region Delegates
		/// <summary>
		/// Slot arguments are indexes from 0 to Constants.CardPackSlots - 1, except that
		/// CardPackOpenedEventHandler receives -1 for packs opened through OpenPackImmediately,
		/// which occupy no slot.
		/// </summary>
		public delegate void CardPackAddedEventHandler(int slot, CardPackPromise promiseAdded);
		public delegate void CardPackStartedUnlockingEventHandler(int slot, CardPackPromise promiseUnlocking);
		public delegate void CardPackSpedUpEventHandler(int slot, CardPackPromise promiseSpedUp);
		public delegate void CardPackOpenedEventHandler(int slot, CardPack openedPack);
		public delegate void CardPackBoughtEventHandler(CardPack boughtPack);
		#endregion

		#region Events
		public event CardPackAddedEventHandler CardPackAddedEvent;
		public event CardPackStartedUnlockingEventHandler CardPackStartedUnlockingEvent;
		public event CardPackSpedUpEventHandler CardPackSpedUpEvent;
		public event CardPackOpenedEventHandler CardPackOpenedEvent;
		public event CardPackBoughtEventHandler CardPackBoughtEvent;
		/// <summary>
		/// VictoryPackAvailableChangedEvent fires only from SetBattleWinAwards when
		/// VictoriesPackAvailable flips. FreePackAvailableChangedEvent fires only when
		/// UpdateFreeTimedPackAvailability finds FreePackAvailable different from the cached
		/// _freeAvailable.
		/// </summary>
		public event Action VictoryPackAvailableChangedEvent;
		public event Action FreePackAvailableChangedEvent;

		/// <summary>
		/// Each Fire helper checks for subscribers first, because invoking an event with no
		/// handlers attached would throw NullReferenceException.
		/// </summary>
		private void FireCardPackAddedEvent(int slot, CardPackPromise promiseAdded)
		{
			if (CardPackAddedEvent != null)
				CardPackAddedEvent( slot, promiseAdded );
		}

		private void FireCardPackStartedUnlockingEvent(int slot, CardPackPromise promiseUnlocking)
		{
			if (CardPackStartedUnlockingEvent != null)
				CardPackStartedUnlockingEvent( slot, promiseUnlocking );
		}

		private void FireCardPackSpedUpEvent(int slot, CardPackPromise promiseSpedUp)
		{
			if (CardPackSpedUpEvent != null)
				CardPackSpedUpEvent( slot, promiseSpedUp );
		}

		private void FireCardPackOpenedEvent(int slot, CardPack openedPack)
		{
			if (CardPackOpenedEvent != null)
				CardPackOpenedEvent( slot, openedPack );
		}

		private void FireCardPackBoughtEvent(CardPack boughtPack)
		{
			if (CardPackBoughtEvent != null)
				CardPackBoughtEvent( boughtPack );
		}
		#endregion

		#region Keys
		/// <summary>
		/// Serialize writes each piece of state under these keys and Deserialize reads it back from
		/// them; renaming a key changes where saved state is looked up.
		/// </summary>
		private const string CardPackPromisesKey = "CardPackPromises";
		private const string FreePackAvailableTimeStampKey = "FreePackAvailableTimeStamp";
		private const string UpspeedPackAvailableTimeStampKey = "UpspeedPackAvailableTimeStamp";
		private const string BattleWinAwardsKey = "BattleWinAwards";
		private const string FreePacksClaimedKey = "FreePacksClaimed";
		#endregion

		#region Fields
		/// <summary>
		/// AddCardPackPromise refuses to grow this list past Constants.CardPackSlots entries and
		/// gives each new promise the lowest unused OccupiedSlotIndex. The list is kept in
		/// insertion order, not slot order.
		/// </summary>
		private List<CardPackPromise> _promises;
		private FreeCardPackProperties _freeProperties;
		private VictoriesCardPackProperties _victoryProperties;
		/// <summary>
		/// Last FreePackAvailable value seen, so that UpdateFreeTimedPackAvailability fires its
		/// event only on a change.
		/// </summary>
		private bool _freeAvailable;
		/// <summary>
		/// Counts both free timed packs and victory packs claimed.
		/// </summary>
		private int _freePacksClaimed;

		/// <summary>
		/// The dictionary handed to Deserialize; Serialize writes into and returns this same
		/// instance.
		/// </summary>
		private Dictionary<string, object> _storage;
		#endregion

		#region Creation
		/// <summary>
		/// The properties objects must exist before Deserialize runs, because it reads
		/// _freeProperties.FreePackUnlockTime to build the fallback free-pack timestamp.
		/// </summary>
		public CardPackRootController(Dictionary<string, object> storage)
		{
			_freeProperties = new FreeCardPackProperties();
			_victoryProperties = new VictoriesCardPackProperties();

			Deserialize( storage );
		}
		#endregion

		#region Properties
		public bool AllSlotsFull
		{
			// Uses >= rather than ==, so a list longer than the slot count still counts as full.
			get { return _promises.Count >= Constants.CardPackSlots; }
		}

		public bool AllSlotsEmpty
		{
			get { return _promises.Count == 0; }
		}

		public bool IsUnlockingSomeSlot
		{
			get { return CurrentlyUnlockingSlot != null; }
		}

		public CardPackPromise CurrentlyUnlockingSlot
		{
			// List.Find returns null when no promise is unlocking, which is what
			// IsUnlockingSomeSlot tests.
			get { return _promises.Find( p => p.IsUnlocking ); }
		}

		public long BattleWinAwards { get; private set; }
		public long BattleWinsForFreePack { get { return _victoryProperties.VictoriesCount; } }

		public DateTime FreePackAvailableTimeStamp { get; private set; }
		/// <summary>
		/// Compared against DateTime.UtcNow, so the timestamp must be in UTC. It turns true the
		/// moment the timestamp is reached.
		/// </summary>
		public bool FreePackAvailable { get { return DateTime.UtcNow >= FreePackAvailableTimeStamp; } }

		public DateTime UpspeedPackAvailableTimeStamp { get; private set; }
		public bool UpspeedPackAvailable { get { return DateTime.UtcNow >= UpspeedPackAvailableTimeStamp; } }

		/// <summary>
		/// AddFreeVictoryPackProgress caps the counter at the threshold, so this becomes true once
		/// the counter reaches BattleWinsForFreePack.
		/// </summary>
		public bool VictoriesPackAvailable { get { return BattleWinAwards >= BattleWinsForFreePack; } }

		public int FreePacksClaimed { get { return _freePacksClaimed; } }
		#endregion

		public void Delete()
		{
		}

		/// <summary>
		/// Adds one win, clamped at the threshold. With a threshold of 5, a counter of 4 becomes 5,
		/// and a counter of 5 stays 5.
		/// </summary>
		public void AddFreeVictoryPackProgress()
		{
			SetBattleWinAwards( Math.Min( BattleWinAwards + 1, BattleWinsForFreePack ) );
		}

		/// <summary>
		/// Needs the counter to equal the threshold exactly; otherwise it only shows an alert. On
		/// success, the stat, the tracking and the pack opening happen first. Resetting the counter
		/// to 0 then flips VictoriesPackAvailable and fires VictoryPackAvailableChangedEvent.
		/// </summary>
		public void ClaimFreeVictoryPack()
		{
			if (BattleWinAwards == BattleWinsForFreePack)
			{
				RootController.Instance.GameStats.VictoryCardPacksOpened++;
				Tracking.Instance.TrackEvent( EventIDs.CardpackOpenedVictories );
				OpenPackImmediately( CardPackType.Victories, CardFoundSource.FreeCardPack );
				SetBattleWinAwards( 0 );
				_freePacksClaimed++;
			}
			else
			{
				AlertController.Instance.Show<GenericAlert>(
					alert =>
					{
						alert.LookLikeOkAlert( Localization.Key( "defeat_to_win_card_packs" ), null );
					} );
			}
		}

		/// <summary>
		/// Polled by CardPackTimedHandler, so the change event fires on the first poll after the
		/// timestamp passes, not at the exact moment it passes.
		/// </summary>
		public void UpdateFreeTimedPackAvailability()
		{
			bool freePackAvailable = FreePackAvailable;
			if (_freeAvailable != freePackAvailable)
			{
				_freeAvailable = freePackAvailable;
				EventTools.Fire( FreePackAvailableChangedEvent );
			}
		}

		/// <summary>
		/// Returns false with an alert while the timestamp is still in the future. Otherwise it
		/// pushes the next availability to now plus FreePackUnlockTime, opens a Free pack and
		/// returns true. _freeAvailable is not touched here, so the next
		/// UpdateFreeTimedPackAvailability call sees the flip and fires the change event.
		/// </summary>
		public bool ClaimFreeTimedPack()
		{
			if (DateTime.UtcNow < FreePackAvailableTimeStamp)
			{
				AlertController.Instance.Show<GenericAlert>(
					alert =>
					{

						// The remaining time is measured in UTC and added to local DateTime.Now,
						// so the alert shows local time. For example, 2 hours left shows local now
						// plus 2 hours.
						TimeSpan timeUntilFreePack = FreePackAvailableTimeStamp - DateTime.UtcNow;
						DateTime nextFreePackAt = DateTime.Now + timeUntilFreePack;
						alert.LookLikeOkAlert( Localization.Format( Localization.Key( "next_free_pack_at" ), Localization.ShortDateTime(nextFreePackAt)), null );
					} );
				return false;
			}

			RootController.Instance.GameStats.FreeCardPacksOpened++;
			FreePackAvailableTimeStamp = DateTime.UtcNow + _freeProperties.FreePackUnlockTime;
			Tracking.Instance.TrackEvent( EventIDs.CardpackOpenedFree );
			OpenPackImmediately( CardPackType.Free, CardFoundSource.FreeCardPack );
			_freePacksClaimed++;
			return true;
		}

		/// <summary>
		/// Does nothing while the upspeed cooldown runs. Otherwise it restarts the cooldown at now
		/// plus IntervalHours and tracks the pack type. It opens no pack itself; SpeedUpPackFree
		/// does that after calling it.
		/// </summary>
		public void ClaimUpspeedPack(CardPackType packType)
		{
			if (!UpspeedPackAvailable)
				return;

			PackUpspeedProperties properties = new PackUpspeedProperties();
			UpspeedPackAvailableTimeStamp = DateTime.UtcNow + TimeSpan.FromHours( properties.IntervalHours );
			Tracking.Instance.TrackEvent( new EventBuilder( EventIDs.PackUpspeed ).FormatAction( packType ) );
        }

        /// <summary>
        /// Refuses with an error log when any slot is already unlocking. The slot must be occupied,
        /// since the promise returned by GetPromise is used without a null check.
        /// </summary>
        public void StartOpeningSlot(int slotNumber)
		{
			if (IsUnlockingSomeSlot)
			{
				Debug.LogErrorFormat( "Cannot start opening slot {0}, we're already unlocking a slot", slotNumber );
				return;
			}
			CardPackPromise promise = GetPromise( slotNumber );
			promise.StartUnlocking();
			FireCardPackStartedUnlockingEvent( slotNumber, promise );
		}

		/// <summary>
		/// Returns the promise made for that slot
		/// </summary>
		public CardPackPromise GetPromise(int slotNumber)
		{
			// Null when no promise holds that slot index.
			return _promises.Find( p => p.OccupiedSlotIndex == slotNumber );
		}

		/// <summary>
		/// Returns null, not an empty list, when no slot is occupied. Otherwise it returns a new
		/// list holding the same promise objects, so adding to or removing from the result leaves
		/// _promises unchanged.
		/// </summary>
		public List<CardPackPromise> GetOccupiedSlots()
		{
			int count = _promises.Count;
			if (count == 0)
				return null;

			return new List<CardPackPromise>( _promises );
		}

		/// <summary>
		/// An override of -1 means the highest unlocked campaign territory is used; that lookup
		/// runs before the full check. Returns false and changes nothing when all slots are full.
		/// Otherwise the new promise takes the lowest free slot index, is tracked, and is
		/// announced.
		/// </summary>
		public bool AddCardPackPromise(CardPackType type, int fromBattleground, int highestBattlegroundOverride = -1)
		{
			if (highestBattlegroundOverride == -1)
			{
				highestBattlegroundOverride = RootController.Instance.CampaignController.GetHighestUnlockedTerritory().Number;
			}
			if (AllSlotsFull)
				return false;

			var promise = new CardPackPromise( type, fromBattleground, highestBattlegroundOverride );

			int availableSlot = GetFirstAvailableSlot();
			promise.OccupiedSlotIndex = availableSlot;
			_promises.Add( promise );

			Tracking.Instance.TrackEvent( EventIDs.CardpackSlot, CardPackProperties.BaseKeyFor( type ) );
			FireCardPackAddedEvent( availableSlot, promise );
			return true;
		}

		public void OpenPack(int slotNumber)
		{
			OpenPack( GetPromise( slotNumber ) );
		}

		/// <summary>
		/// Pays the promise's UpSpeedCostDiamonds and opens the pack at once; with too few diamonds
		/// it returns false and changes nothing. For example, a cost of 30 fails with 29 diamonds
		/// and succeeds with 30. The sped-up event fires before OpenPack, while the promise is
		/// still in _promises.
		/// </summary>
		public bool SpeedUpPack(int slotNumber)
		{
			var promise = GetPromise( slotNumber );

			var player = RootController.Instance.Player;
			int upspeedCost = promise.UpSpeedCostDiamonds;
			if (player.Diamonds >= upspeedCost)
			{
				player.SpendDiamonds( upspeedCost );

				RootController.Instance.GameStats.IncreaseDiamondsSpentOnCardPacksUpsped( promise.Type, upspeedCost );
				RootController.Instance.GameStats.IncreaseCardPacksUpsped( promise.Type );

				FireCardPackSpedUpEvent( slotNumber, promise );

				var properties = promise.Properties;
				Tracking.Instance.TrackValueEvent( EventIDs.CardpackUpspeed, upspeedCost, properties.BaseKey );

				OpenPack( promise );
				return true;
			}
			return false;
		}
        
		/// <summary>
		/// The free alternative to SpeedUpPack. If promise.CanUpspeed is false it only logs.
		/// Otherwise it restarts the upspeed cooldown through ClaimUpspeedPack, counts the stat,
		/// fires the sped-up event and opens the pack.
		/// </summary>
		public void SpeedUpPackFree(int slotNumber)
		{
			var promise = GetPromise( slotNumber );
			if (!promise.CanUpspeed)
			{
				Debug.LogErrorFormat( "Should not be able to upspeed! IsUnlocking: {0}, UpspeedAvailable: {1}, UpspeedHours: {2}", promise.IsUnlocking, Controller.RootController.Instance.CardPackController.UpspeedPackAvailable, promise.Properties.UpspeedHours > 0 );
				return;
			}

            ClaimUpspeedPack( promise.Type );
			RootController.Instance.GameStats.IncreaseCardPacksUpsped( promise.Type );
			FireCardPackSpedUpEvent( slotNumber, promise );
			OpenPack( promise );
		}

		/// <summary> Opens a card pack from a promise, and removes the promise from the list </summary>
		public CardPack OpenPack(CardPackPromise packPromise)
		{
			// The stat is counted and the promise removed before the type is checked, so a type in
			// neither TutorialPacks nor WinnablePacks throws NotSupportedException with the
			// promise already gone from the list.
			RootController.Instance.GameStats.SlotCardPacksOpened++;
			_promises.Remove( packPromise );
			CardPack pack;
			if (CardPack.TutorialPacks.Contains( packPromise.Type ))
			{
				pack = CreateTutorialCardPack( packPromise.Type );
			}
			else if (CardPack.WinnablePacks.Contains( packPromise.Type ))
			{
				// Winnable packs are built from the battleground the promise came from and the
				// highest battleground recorded when it was created, not from the current campaign
				// state.
				pack = CreateCardPackFromSingleBattleground( packPromise.Type, packPromise.FromBattleground, packPromise.HighestBattlegroundNumber, CardFoundSource.Campaign );
			}
			else
			{
				throw new NotSupportedException( "Cannot convert a CardPackPromise for type " + packPromise.Type );
			}

			// The pack's effects are applied before listeners are told of the opening.
			pack.Apply();

			FireCardPackOpenedEvent( packPromise.OccupiedSlotIndex, pack );
			return pack;
		}

		/// <summary>
		/// Tutorial types go to CreateTutorialCardPack. Custom returns a pack with no effects and
		/// logs a warning. Every other type is built across all battlegrounds up to
		/// CardPack.DetermineFromBattleground(type), with -1 passed as the highest unlocked
		/// battleground.
		/// </summary>
		public static CardPack CreateCardPackFromType(CardPackType type, CardFoundSource foundIn)
		{
			if (CardPack.TutorialPacks.Contains( type ))
			{
				return CreateTutorialCardPack( type );
			}
			else if (type == CardPackType.Custom)
			{
				Debug.LogWarningFormat( "Trying to create a pack of type {0}, but this has its own constructor. Returning empty pack of that type.", type );
				return new CardPack( new List<ICardPackEffect>(), foundIn );
			}
			else
			{
				return CreateCardPackFromAllBattlegroundsUpTill( type, CardPack.DetermineFromBattleground( type ), -1, foundIn );
			}
		}

		/// <summary>
		/// This factory and CreateCardPackFromAllBattlegroundsUpTill differ only in the boolean
		/// passed to the CardPack constructor: false here, true there.
		/// </summary>
		public static CardPack CreateCardPackFromSingleBattleground(CardPackType type, int battleground, int highestUnlockedBattleground, CardFoundSource foundIn)
		{
			return new CardPack( type, battleground, false, highestUnlockedBattleground, foundIn );
		}

		public static CardPack CreateCardPackFromAllBattlegroundsUpTill(CardPackType type, int battleground, int highestUnlockedBattleground, CardFoundSource foundIn)
		{
			return new CardPack( type, battleground, true, highestUnlockedBattleground, foundIn );
		}

		/// <summary>
		/// A pack of exactly two effects: one copy of cardKey and the given coins.
		/// </summary>
		public static CardPack CreateSingleCardCardPack(string cardKey, int coins, CardFoundSource foundIn)
		{
			var effects = new List<ICardPackEffect>();
			effects.Add( new CardEffect( cardKey, 1 ) );
			effects.Add( new CoinEffect( coins ) );
			return new CardPack( effects, foundIn );
		}

		/// <summary>
		/// Throws for any non-tutorial type; OpenPack and CreateCardPackFromType check
		/// TutorialPacks before calling it.
		/// </summary>
		public static CardPack CreateTutorialCardPack(CardPackType type)
		{
			if (!CardPack.TutorialPacks.Contains( type ))
			{
				throw new NotSupportedException( "Illegal to call CreateTutorialCardPack with the non-tutorial card pack type '" + type + "'" );
			}

			return new CardPack( new TutorialCardPackProperties( type ) );
		}

		/// <summary>
		/// Found in the Shop, and announced through CardPackBoughtEvent rather than
		/// CardPackOpenedEvent.
		/// </summary>
		public void OpenBoughtCardPack(CardPackType type, int highestBattlegroundOverride = -1)
		{
			var pack = CreateCardPackFromAllBattlegroundsUpTill( type, CardPack.DetermineFromBattleground( type ), highestBattlegroundOverride, CardFoundSource.Shop );
			pack.Apply();
			FireCardPackBoughtEvent( pack );
		}

		public void OpenPackImmediately(CardPackType type, CardFoundSource foundIn)
		{
			OpenPackImmediately( CreateCardPackFromType( type, foundIn ) );
		}

		/// <summary>
		/// The pack occupies no slot, so the opened event receives -1 as its slot.
		/// </summary>
		public void OpenPackImmediately(CardPack pack)
		{
			pack.Apply();
			FireCardPackOpenedEvent( -1, pack );
		}

		/// <summary>
		/// Lists 0 to CardPackSlots - 1, strikes out each occupied index and returns the lowest one
		/// left. With 4 slots and slots 0 and 2 taken, it returns 1. When fewer than CardPackSlots
		/// promises exist, fewer indexes are struck than listed, so slots[0] always exists. When
		/// all slots are full it returns -1 with an error log.
		/// </summary>
		private int GetFirstAvailableSlot()
		{
			if (AllSlotsFull)
			{
				Debug.LogError( "No available slots; shouldn't be calling GetFirstAvailableSlot" );
				return -1;
			}

			List<int> slots = new List<int>();
			for (int i = 0; i < Constants.CardPackSlots; i++)
				slots.Add( i );

			foreach (var promise in _promises)
				slots.Remove( promise.OccupiedSlotIndex );

			return slots[0];
		}

		/// <summary>
		/// Fires the event only when availability differs before and after the set. With a
		/// threshold of 5, going from 4 to 5 fires, 5 to 5 does not, and 5 to 0 fires.
		/// </summary>
		private void SetBattleWinAwards(long winAwards)
		{
			bool victoriesPackWasAvailable = VictoriesPackAvailable;
			BattleWinAwards = winAwards;
			if (victoriesPackWasAvailable != VictoriesPackAvailable)
				EventTools.Fire( VictoryPackAvailableChangedEvent );
		}

		#region IDictionaryStored
		/// <summary>
		/// Fallbacks passed in: no wins; a free pack FreePackUnlockTime after now; the upspeed
		/// available at once; zero packs claimed. Timestamps are stored as DateTime.ToBinary longs,
		/// which keep the DateTimeKind, so UTC values read back as UTC.
		/// </summary>
		public void Deserialize(Dictionary<string, object> storage)
		{
			_storage = storage;
			_promises = StorageHelpers.SubListDictionary<CardPackPromise>.FromStorage( storage, CardPackPromisesKey );
			BattleWinAwards = StorageHelpers.DictionaryField.Get( storage, 0L, BattleWinAwardsKey );
			DateTime startTime = DateTime.UtcNow + _freeProperties.FreePackUnlockTime;
			FreePackAvailableTimeStamp = DateTime.FromBinary( StorageHelpers.DictionaryField.Get( storage, startTime.ToBinary(), FreePackAvailableTimeStampKey ) );
			// Seeded from the loaded timestamp, so the first UpdateFreeTimedPackAvailability call
			// does not report a change that never happened.
			_freeAvailable = FreePackAvailable;
			DateTime upspeedStartTime = DateTime.UtcNow;
			UpspeedPackAvailableTimeStamp = DateTime.FromBinary( StorageHelpers.DictionaryField.Get( storage, upspeedStartTime.ToBinary(), UpspeedPackAvailableTimeStampKey ) );
			_freePacksClaimed = StorageHelpers.DictionaryField.Get( storage, 0, FreePacksClaimedKey );
		}

		/// <summary>
		/// _freeAvailable is not written because Deserialize recomputes it from the timestamp.
		/// </summary>
		public Dictionary<string, object> Serialize()
		{
			StorageHelpers.DictionaryField.Set( _storage, CardPackPromisesKey, StorageHelpers.SubListDictionary<CardPackPromise>.ToStorage( _promises ) );
			StorageHelpers.DictionaryField.Set( _storage, BattleWinAwardsKey, BattleWinAwards );
			StorageHelpers.DictionaryField.Set( _storage, FreePackAvailableTimeStampKey, FreePackAvailableTimeStamp.ToBinary() );
			StorageHelpers.DictionaryField.Set( _storage, UpspeedPackAvailableTimeStampKey, UpspeedPackAvailableTimeStamp.ToBinary() );
			StorageHelpers.DictionaryField.Set( _storage, FreePacksClaimedKey, _freePacksClaimed );
			return _storage;
		}
		#endregion
	}
}
