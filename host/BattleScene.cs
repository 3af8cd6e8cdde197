// What the BattleView scene holds, in place of its scene asset: each battle controller on a root
// of its own, inactive until the entry point selects it, with its battle view (BattlePresenter,
// BattleSceneLinks, the table, hand and stack slots with their card prefabs, health and energy
// bars, timer, countdown, pause and speed buttons), its end-of-battle screens and its AI.
using System;
using System.Collections.Generic;
using MELROREN;
using MELROREN.Battle;
using MELROREN.Battle.Card;
using MELROREN.Controller;
using MELROREN.Effects;
using MELROREN.EndOfBattle;
using MELROREN.Properties;
using MELROREN.SceneLoading;
using MELROREN.UI;
using Assets.Scripts.MELROREN.Battle;
using Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.Scenes;

namespace Host
{
    /// <summary>
    /// Each builder here creates objects inactive, sets their serialized fields through SetField,
    /// and activates only the outermost object at the end, so each component's Awake runs with its
    /// references in place. Objects under an inactive Prefabs child serve as templates that never
    /// show.
    /// </summary>
    public static class BattleScene
    {
        /// <summary>The project's layer of the player's table slots, where a dragged hand card looks for a slot.</summary>
        public const int PlayerSlotsLayer = 8;

        /// <summary>
        /// The scene: the entry point with its four battle controllers (checkpoint, tutorial, PvP
        /// and tournament), and the wake lock following the selected one.
        /// </summary>
        public static void Compose()
        {
            GameObject root = new GameObject("BattleSceneEntryPoint");
            // The entry point stays inactive until all four controller fields are set.
            root.SetActive(false);
            BattleSceneEntryPoint entryPoint = root.AddComponent<BattleSceneEntryPoint>();
            // RegularEndScreens with its presenter type, passed as a method group, fits
            // Func<GameObject, EndOfBattlePresenter>; MakeBattle calls it on the new battle root.
            BattleControllerCheckpoint checkpoint = MakeBattle<BattleControllerCheckpoint>("CheckpointBattle", RegularEndScreens<RegularEndOfBattlePresenter>);
            BattleControllerTutorial tutorial = MakeBattle<BattleControllerTutorial>("TutorialBattle", RegularEndScreens<TutorialEndOfBattlePresenter>);
            foreach (BattleControllerBase controller in new BattleControllerBase[] { checkpoint, tutorial })
            {
                // Retry after a defeat restarts the checkpoint battle.
                DefeatScreenPresenter defeat = controller.GetComponentInChildren<DefeatScreenPresenter>(true);
                // Each defeat screen gets both controllers, on the checkpoint battle and on the
                // tutorial battle alike.
                SetField(defeat, "battleControllerCheckpoint", checkpoint);
                SetField(defeat, "battleControllerTutorial", tutorial);
            }
            SetField(entryPoint, "_regularBattleController", checkpoint);
            SetField(entryPoint, "_tutorialBattleController", tutorial);
            // PvP and tournament battles use the same controller type and differ only in their end
            // screens.
            SetField(entryPoint, "_pvpBattleController", MakeBattle<BattleControllerPvp>("PvpBattle", PvpEndScreens));
            SetField(entryPoint, "_tournamentBattleController", MakeBattle<BattleControllerPvp>("TournamentBattle", TournamentEndScreens));
            // Activating the root wakes the entry point with all four controllers set; the battle
            // roots stay inactive, as MakeBattle leaves them.
            root.SetActive(true);

            // The wake lock is built the same way and activated after the entry point, so the
            // object it refers to is already awake.
            GameObject wakeLock = new GameObject("BattleWakeLock");
            wakeLock.SetActive(false);
            SetField(wakeLock.AddComponent<BattleWakeLock>(), "sceneEntryPoint", entryPoint);
            wakeLock.SetActive(true);
        }

        /// <summary>The campaign's (and the tutorials') end screens: the coins and pack won, or the defeat with retry.</summary>
        public static EndOfBattlePresenter RegularEndScreens<TPresenter>(GameObject root) where TPresenter : RegularEndOfBattlePresenter
        {
            VictoryScreenPresenter victory;
            DefeatScreenPresenter defeat;
            TPresenter presenter = EndScreens<TPresenter, VictoryScreenPresenter, DefeatScreenPresenter>(root, out victory, out defeat);
            // Coins and Reward are Text children of the victory screen.
            SetField(victory, "coinsText", TextChild(victory.gameObject, "Coins"));
            SetField(victory, "rewardText", TextChild(victory.gameObject, "Reward"));
            Join(victory, victory.OnSkipClicked);
            Join(victory, victory.OnContinueButtonClicked);
            Join(defeat, defeat.OnRetryButtonClicked);
            // The defeat screen joins retry, skip and continue; the victory screen joins only skip
            // and continue.
            Join(defeat, defeat.OnSkipClicked);
            Join(defeat, defeat.OnContinueButtonClicked);
            return presenter;
        }

        /// <summary>
        /// A battle controller of type T on an inactive root named name, with its view and AI; the
        /// end-of-battle screens are added to the root by endScreens.
        /// </summary>
        public static T MakeBattle<T>(string name, Func<GameObject, EndOfBattlePresenter> endScreens) where T : BattleControllerBase
        {
            LayerMask.SetLayerName(PlayerSlotsLayer, "Player Battle Cards Slots");
            GameObject root = new GameObject(name);
            // The root is still inactive when it is returned; the entry point activates the one it
            // selects.
            root.SetActive(false);
            GameObject prefabs = Child(root, "Prefabs");
            // Prefabs is inactive, so every template below it (cards, effects and icons) stays
            // hidden and asleep while slots and presenters refer to it.
            prefabs.SetActive(false);
            // One trait icon list serves every table and hand card template of this battle.
            TraitIconList traitIcons = TraitIconsPrefab(prefabs);

            BattleSceneLinks links = root.AddComponent<BattleSceneLinks>();
            // The PhysicsRaycaster on the battle camera lets pointer events hit the 3D colliders
            // that TableSlot gives each table slot.
            links.battleCamera = Child(root, "BattleCamera").AddComponent<Camera>();
            links.physicsRaycaster = links.battleCamera.gameObject.AddComponent<PhysicsRaycaster>();
            links.battleRoot = Child(root, "Battle");
            links.uiRoot = Child(root, "UI");

            // The table (the hand cards find it as a sibling of their hand), the hand and the stack.
            GameObject table = Child(links.battleRoot, "TableCards");
            GameObject playerCard = BattleCardPrefab(prefabs, traitIcons, false);
            GameObject opponentCard = BattleCardPrefab(prefabs, traitIcons, true);
            links.playerTableCardSlots = new BattleCardSlot[3];
            links.opponentTableCardSlots = new BattleCardSlot[3];
            // Slots sit at x = 2i - 2, that is -2, 0 and 2, with the player's row at y 0 and the
            // opponent's at y 3. All player slots share one card template, and all opponent slots
            // share another.
            for (int i = 0; i < 3; i++)
            {
                links.playerTableCardSlots[i] = TableSlot(table, "PlayerSlot" + i, playerCard, new Vector3(2f * i - 2f, 0f, 0f));
                // Only the player's slots are put on PlayerSlotsLayer, so a dragged hand card
                // finds no opponent slot on that layer.
                links.playerTableCardSlots[i].gameObject.layer = PlayerSlotsLayer;
                links.opponentTableCardSlots[i] = TableSlot(table, "OpponentSlot" + i, opponentCard, new Vector3(2f * i - 2f, 3f, 0f));
            }
            GameObject hand = Child(links.battleRoot, "Hand");
            GameObject handCard = HandCardPrefab(prefabs, traitIcons);
            links.handCardSlots = new HandCardSlot[Constants.PlayerHandSize];
            // Hand slots line up at y -3 with x = 2i - 3, giving -3, -1, 1 and so on, one per
            // Constants.PlayerHandSize. Every slot gets the same hand card template.
            for (int i = 0; i < links.handCardSlots.Length; i++)
            {
                GameObject slot = Child(hand, "HandSlot" + i);
                slot.transform.position = new Vector3(2f * i - 3f, -3f, 0f);
                // The assignment inside the call stores the new slot in the array and passes it to
                // SetField in one step.
                SetField(links.handCardSlots[i] = slot.AddComponent<HandCardSlot>(), "cardPrefab", handCard);
            }
            links.stackPresenter = Child(links.battleRoot, "Stack").AddComponent<StackPresenter>();
            // One StackCard template under Prefabs is shared by all three stack slots; the
            // GetComponent on the second line below fetches the presenter just added so its
            // animator can be set.
            GameObject stackCard = Child(prefabs, "StackCard");
            SetField(stackCard.AddComponent<StackCardPresenter>(), "cardPresenter", CardFaces(stackCard));
            SetField(stackCard.GetComponent<StackCardPresenter>(), "animator", stackCard.AddComponent<Animator>());
            StackCardSlot[] stackSlots = new StackCardSlot[3];
            for (int i = 0; i < stackSlots.Length; i++)
                SetField(stackSlots[i] = Child(links.stackPresenter.gameObject, "StackSlot" + i).AddComponent<StackCardSlot>(), "cardPrefab", stackCard);
            // The stack presenter's cardPresenters are the three slots, in order.
            SetField(links.stackPresenter, "cardPresenters", stackSlots);

            // Both sides' health and energy, the timer, the countdown and the buttons.
            links.playerHealth = HealthBar(links.uiRoot, "PlayerHealth");
            links.opponentHealth = HealthBar(links.uiRoot, "OpponentHealth");
            // There are three damage positions per side, one per column at the table slots' x
            // values -2, 0 and 2. The player's are at y -2, below its row at 0, and the opponent's
            // at y 5, above its row at 3.
            links.playerDamagePositions = new[] { new Vector3(-2f, -2f, 0f), new Vector3(0f, -2f, 0f), new Vector3(2f, -2f, 0f) };
            links.opponentDamagePositions = new[] { new Vector3(-2f, 5f, 0f), new Vector3(0f, 5f, 0f), new Vector3(2f, 5f, 0f) };
            links.playerHealthVignet = Child(links.uiRoot, "HealthVignet").AddComponent<HealthVignet>();
            GameObject vignet = Child(links.playerHealthVignet.gameObject, "Vignet");
            // The vignet's fader and image both sit on its Vignet child rather than on the
            // HealthVignet object.
            SetField(links.playerHealthVignet, "fadeAnimation", vignet.AddComponent<CanvasGroupFader>());
            SetField(links.playerHealthVignet, "vignetImage", vignet.AddComponent<RawImage>());
            // Each energy bar also gets a disappear template of its own under Prefabs, named after
            // the bar, such as PlayerEnergyDisappear.
            links.playerEnergy = EnergyBar(links.uiRoot, "PlayerEnergy", prefabs);
            links.opponentEnergy = EnergyBar(links.uiRoot, "OpponentEnergy", prefabs);
            links.timing = TextChild(links.uiRoot, "Timing");
            links.startTimer = Child(links.uiRoot, "StartTimer");
            BattleStartTimerPresenter startTimer = links.startTimer.AddComponent<BattleStartTimerPresenter>();
            SetField(startTimer, "text", TextChild(links.startTimer, "Count"));
            // EaseInOut(0, 0, 0.5, 1) rises from 0 to 1 over half a second, and moveOut falls from
            // 1 to 0 over the same half second.
            SetField(startTimer, "moveIn", AnimationCurve.EaseInOut(0f, 0f, 0.5f, 1f));
            SetField(startTimer, "moveOut", AnimationCurve.EaseInOut(0f, 1f, 0.5f, 0f));
            links.pauseButton = Child(links.uiRoot, "PauseButton");
            // The PauseButton component is added and its OnClicked joined on the same object in
            // one line.
            Join(links.pauseButton, links.pauseButton.AddComponent<PauseButton>().OnClicked);
            links.speedButton = Child(links.uiRoot, "SpeedButton");
            SpeedButton speed = links.speedButton.AddComponent<SpeedButton>();
            Join(links.speedButton, speed.OnClicked);
            SetField(speed, "slowImage", Child(links.speedButton, "Slow"));
            SetField(speed, "fastImage", Child(links.speedButton, "Fast"));
            links.background = Child(root, "Background").AddComponent<Image>();
            links.victoryBackgroundColor = new Color(1f, 0.9f, 0.6f);
            links.defeatBackgroundColor = new Color(0.4f, 0.4f, 0.5f);
            links.attackEffectPrefab = Child(prefabs, "AttackEffect");
            links.rampageEffectPrefab = Child(prefabs, "RampageEffect");
            links.strikeBackEffectPrefab = Child(prefabs, "StrikeBackEffect");
            // endScreens runs on the battle root once the links are filled; its presenter goes
            // into links here and into the controller below.
            links.endOfBattlePresenter = endScreens(root);

            BattlePresenter presenter = root.AddComponent<BattlePresenter>();
            SpriteArray backgrounds = ScriptableObject.CreateInstance<SpriteArray>();
            // The backgrounds asset is made at runtime and holds two sprites.
            backgrounds.sprites = new[] { new Sprite(), new Sprite() };
            SetField(presenter, "links", links);
            SetField(presenter, "backgrounds", backgrounds);
            // The controller and the AI are added last and point at each other, and the controller
            // also points at the presenter and the end screens. None of them wakes until the root
            // is activated.
            T controller = root.AddComponent<T>();
            AiController ai = root.AddComponent<AiController>();
            SetField(ai, "battleController", controller);
            SetField(controller, "battlePresenter", presenter);
            SetField(controller, "endOfBattlePresenter", links.endOfBattlePresenter);
            SetField(controller, "aiController", ai);
            return controller;
        }

        /// <summary>The PvP end screens: victory and defeat with the two names and the trophy change.</summary>
        public static EndOfBattlePresenter PvpEndScreens(GameObject root)
        {
            PvpVictoryScreenPresenter victory;
            PvpDefeatScreenPresenter defeat;
            EndOfBattlePresenter presenter = EndScreens<PvpEndOfBattlePresenter, PvpVictoryScreenPresenter, PvpDefeatScreenPresenter>(root, out victory, out defeat);
            // Both screens get names and a trophy animator, and the defeat screen also gets its
            // dissolver.
            OnlineEndScreens(victory, defeat);
            // A second after the defeat screen shows, its clip starts the dissolve.
            defeat.gameObject.AddComponent<EndScreenClip>().clipEvent = defeat.StartDissolving;
            Join(victory, victory.OnSkipClicked);
            Join(victory, victory.OnContinueButtonClicked);
            Join(defeat, defeat.OnSkipClicked);
            Join(defeat, defeat.OnContinueButtonClicked);
            return presenter;
        }

        /// <summary>The end-of-battle presenter with its inactive victory and defeat screens.</summary>
        private static TPresenter EndScreens<TPresenter, TVictory, TDefeat>(GameObject root, out TVictory victory, out TDefeat defeat)
            where TPresenter : EndOfBattlePresenter where TVictory : MonoBehaviour where TDefeat : MonoBehaviour
        {
            // Both screens and the presenter live under one EndOfBattle child of the battle root.
            GameObject screens = Child(root, "EndOfBattle");
            TPresenter presenter = screens.AddComponent<TPresenter>();
            victory = EndScreen<TVictory>(screens, "Victory");
            defeat = EndScreen<TDefeat>(screens, "Defeat");
            SetField(presenter, "victoryScreen", victory);
            SetField(presenter, "defeatScreen", defeat);
            return presenter;
        }

        /// <summary>
        /// The tournament end screens: the victory screen offers the reward cards to pick one of,
        /// the defeat screen the league drop; both offer another battle.
        /// </summary>
        public static EndOfBattlePresenter TournamentEndScreens(GameObject root)
        {
            TournamentVictoryScreenPresenter victory;
            TournamentDefeatScreenPresenter defeat;
            EndOfBattlePresenter presenter = EndScreens<TournamentEndOfBattlePresenter, TournamentVictoryScreenPresenter, TournamentDefeatScreenPresenter>(root, out victory, out defeat);
            OnlineEndScreens(victory, defeat);
            // A second after the victory screen shows, its clip calls AnimEvent_ShowCards.
            victory.gameObject.AddComponent<EndScreenClip>().clipEvent = victory.AnimEvent_ShowCards;
            // The defeat's clip dissolves the screen and, in its branch for a league lost, tells of it.
            Animator defeatAnimator = defeat.GetComponent<Animator>();
            defeat.gameObject.AddComponent<EndScreenClip>().clipEvent = () =>
            {
                defeat.StartDissolving();
                if (defeatAnimator.GetBool("DidDecreaseLeague"))
                    defeat.OnLeagueDecreased();
            };
            // Each screen passes its skip, battle and leave handlers; continue and stop share the
            // leave handler.
            TournamentButtons(victory, victory.OnSkipClicked, victory.OnContinueButtonClicked, victory.OnStopButtonClicked);
            TournamentButtons(defeat, defeat.OnSkipClicked, defeat.OnContinueButtonClicked, defeat.OnStopButtonClicked);
            SetField(victory, "backgroundParticles", Child(victory.gameObject, "BackgroundParticles"));
            SetField(victory, "trophyParticles", Child(victory.gameObject, "TrophyParticles"));
            SetField(victory, "overlayFader", Child(victory.gameObject, "Overlay").AddComponent<CanvasGroupFader>());
            SetField(victory, "cardStatsFader", Child(victory.gameObject, "CardStats").AddComponent<CanvasGroupFader>());
            // Each card text sits on a child named like its field; for example, cardTitle is a
            // Text on a child named cardTitle.
            foreach (string field in new[] { "cardAmount", "cardTitle", "cardSubTitle", "cardLevel", "cardUpgradeToLevel" })
                SetField(victory, field, TextChild(victory.gameObject, field));
            GameObject progress = Child(victory.gameObject, "CardProgress");
            PackViewProgressBarAnimator progressAnimator = progress.AddComponent<PackViewProgressBarAnimator>();
            // Progress builds a ProgressBar child with a Fill under CardProgress, and the
            // animator's own fill and icon images are separate Fill and Icon children.
            SetField(progressAnimator, "progressBar", Progress(progress));
            SetField(progressAnimator, "barHighlight", Wire(progress.AddComponent<PeriodicHighlight>()));
            SetField(progressAnimator, "fillImage", Child(progress, "Fill").AddComponent<Image>());
            SetField(progressAnimator, "iconImage", Child(progress, "Icon").AddComponent<Image>());
            SetField(progressAnimator, "animator", progress.AddComponent<Animator>());
            SetField(victory, "cardProgress", progressAnimator);
            // There is one reward card per card reward and per coin reward, named RewardCard0
            // upward; for example, 3 and 2 would give RewardCard0 to RewardCard4.
            VictoryScreenCardPresenter[] cards = new VictoryScreenCardPresenter[Constants.TournamentCardRewardCount + Constants.TournamentCoinRewardCount];
            for (int i = 0; i < cards.Length; i++)
                cards[i] = RewardCard(victory.gameObject, "RewardCard" + i);
            SetField(victory, "cardPresenters", cards);
            Colours(root);
            return presenter;
        }

        /// <summary>
        /// A tournament end screen's buttons: skip; battle starts another match; continue, shown when no
        /// other battle can be had, and stop leave.
        /// </summary>
        private static void TournamentButtons(MonoBehaviour screen, UnityAction skip, UnityAction battle, UnityAction leave)
        {
            Join(screen, skip);
            // The object each Join returns is stored as that button's root field; the continue and
            // stop buttons both call leave.
            SetField(screen, "battleButtonRoot", Join(Child(screen.gameObject, "BattleButton"), battle).gameObject);
            SetField(screen, "continueButtonRoot", Join(Child(screen.gameObject, "ContinueButton"), leave).gameObject);
            SetField(screen, "stopButtonRoot", Join(Child(screen.gameObject, "StopButton"), leave).gameObject);
        }

        /// <summary>An inactive end screen with its animator.</summary>
        private static T EndScreen<T>(GameObject parent, string name) where T : MonoBehaviour
        {
            GameObject screen = Child(parent, name);
            // The screen is made inactive before the presenter is added, so the presenter wakes
            // only when the screen first shows.
            screen.SetActive(false);
            T presenter = screen.AddComponent<T>();
            SetField(presenter, "animator", screen.AddComponent<Animator>());
            return presenter;
        }

        /// <summary>What the online battles' end screens show: the two names and the trophy change; the defeat dissolves.</summary>
        private static void OnlineEndScreens(MonoBehaviour victory, MonoBehaviour defeat)
        {
            // Both screens get the same three fields, from children of the same names.
            foreach (MonoBehaviour screen in new[] { victory, defeat })
            {
                SetField(screen, "playerName", TextChild(screen.gameObject, "PlayerName"));
                SetField(screen, "opponentName", TextChild(screen.gameObject, "OpponentName"));
                SetField(screen, "trophyTextAnimator", Child(screen.gameObject, "Trophies").AddComponent<NumberChangeAnimator>());
            }
            SetField(defeat, "dissolver", Dissolver(defeat.gameObject));
        }

        /// <summary>
        /// A Dissolve child carrying an Image and a new material for the DissolveAnimator.
        /// </summary>
        private static DissolveAnimator Dissolver(GameObject screen)
        {
            GameObject dissolve = Child(screen, "Dissolve");
            DissolveAnimator dissolver = dissolve.AddComponent<DissolveAnimator>();
            SetField(dissolver, "image", dissolve.AddComponent<Image>());
            SetField(dissolver, "dissolveMaterial", new Material((Shader)null));
            return dissolver;
        }

        /// <summary>
        /// A ProgressBar child whose fill is the RectTransform of its Fill child, with a default
        /// Padding.
        /// </summary>
        private static ProgressBar Progress(GameObject parent)
        {
            GameObject bar = Child(parent, "ProgressBar");
            GameObject fill = Child(bar, "Fill");
            ProgressBar progressBar = bar.AddComponent<ProgressBar>();
            SetField(progressBar, "fill", (RectTransform)fill.AddComponent<RectTransform>());
            SetField(progressBar, "padding", new ProgressBar.Padding());
            return progressBar;
        }

        /// <summary>A reward card of the tournament victory screen: its faces, tweens, coin look and card progress.</summary>
        private static VictoryScreenCardPresenter RewardCard(GameObject parent, string name)
        {
            GameObject card = Child(parent, name);
            VictoryScreenCardPresenter presenter = card.AddComponent<VictoryScreenCardPresenter>();
            SetField(presenter, "presenter", CardFaces(card));
            // Each of the three tweens is a Tweener on a child named like its field, given an
            // empty track list.
            foreach (string tween in new[] { "enterTweener", "exitTweener", "openTweener" })
            {
                Tweener tweener = Child(card, tween).AddComponent<Tweener>();
                SetField(tweener, "tracks", new TweenerTrackBase[0]);
                SetField(presenter, tween, tweener);
            }
            // The coin look is off until a coin reward is set.
            SetField(presenter, "coinSparkleEffect", Child(card, "CoinSparkle"));
            SetField(presenter, "coinRoot", Child(card, "Coin"));
            // Find locates the children that Child has just made, by name, and turns both off.
            card.transform.Find("CoinSparkle").gameObject.SetActive(false);
            card.transform.Find("Coin").gameObject.SetActive(false);
            SetField(presenter, "progressRoot", Child(card, "Progress"));
            SetField(presenter, "currenciesFrontTexture", new Texture2D());
            SetField(presenter, "ffwdSpeed", 4f);
            GameObject progress = Child(card, "ProgressBar");
            // The card's progress bar is a CardProgressBar whose root, fill, label and icon are
            // separate children, with a wired PeriodicHighlight on the bar's own object.
            CardProgressBar progressBar = progress.AddComponent<CardProgressBar>();
            SetField(progressBar, "progressBarRoot", Child(progress, "Root"));
            SetField(progressBar, "progressBarHighlight", Wire(progress.AddComponent<PeriodicHighlight>()));
            SetField(progressBar, "progressBarFill", Child(progress, "Fill").AddComponent<Image>());
            SetField(progressBar, "progressBarLabel", Child(progress, "Label").AddComponent<TMPro.TextMeshProUGUI>());
            SetField(progressBar, "progressBarIcon", Child(progress, "Icon").AddComponent<Image>());
            SetField(presenter, "progressBar", progressBar);
            return presenter;
        }

        /// <summary>
        /// A table slot at a world position, with a collider, a one-material renderer and its glow
        /// settings.
        /// </summary>
        private static BattleCardSlot TableSlot(GameObject table, string name, GameObject cardPrefab, Vector3 position)
        {
            GameObject go = Child(table, name);
            go.transform.position = position;
            // The box gives the slot something for pointer raycasts to hit: 1.5 wide, 2 high and 1
            // deep, centred on the slot.
            go.AddComponent<BoxCollider>().size = new Vector3(1.5f, 2f, 1f);
            BattleCardSlot slot = go.AddComponent<BattleCardSlot>();
            SetField(slot, "cardPrefab", cardPrefab);
            SetField(slot, "slotRenderer", Renderer(go, 1));
            // The glow runs from transparent white (alpha 0) to opaque white, along a curve that
            // rises from 0 to 1 over half a second.
            SetField(slot, "beginGlow", new Color(1f, 1f, 1f, 0f));
            SetField(slot, "endGlow", Color.white);
            SetField(slot, "glowCurve", AnimationCurve.EaseInOut(0f, 0f, 0.5f, 1f));
            return slot;
        }

        /// <summary>A card on the table: faces, timer shading, animator, effects, trait icons, health bar and damage/heal numbers.</summary>
        private static GameObject BattleCardPrefab(GameObject prefabs, TraitIconList traitIcons, bool opponent)
        {
            // Player and opponent cards are separate templates, named by side.
            GameObject card = Child(prefabs, opponent ? "OpponentBattleCard" : "PlayerBattleCard");
            BattleCardPresenter presenter = card.AddComponent<BattleCardPresenter>();
            SetField(presenter, "cardPresenter", CardFaces(card));
            // A second set of faces sits on the Dissolving child.
            SetField(presenter, "dissolvingCardPresenter", CardFaces(Child(card, "Dissolving")));
            SetField(presenter, "grayScaleImage", Renderer(Child(card, "Timer"), 2));
            SetField(presenter, "animator", Child(card, "Animated").AddComponent<Animator>());
            BattleCardFx fx = card.AddComponent<BattleCardFx>();
            // Each card template gets its own BattleVFXPrefabs asset, made at runtime, with a
            // death effect, empty trait effect lists and one heal effect for each side direction.
            BattleVFXPrefabs vfx = ScriptableObject.CreateInstance<BattleVFXPrefabs>();
            vfx.deathEffectPrefab = Child(prefabs, "DeathEffect");
            foreach (string effects in new[] { "impactEffects", "continuousEffects", "recurringEffects" })
                SetField(vfx, effects, new BattleVFXPrefabs.TraitEffect[0]);
            SetField(vfx, "healEffects", new[]
            {
                new BattleVFXPrefabs.HealEffect { direction = CardProperties.Direction.Left, effectPrefab = Child(prefabs, "HealLeftEffect") },
                new BattleVFXPrefabs.HealEffect { direction = CardProperties.Direction.Right, effectPrefab = Child(prefabs, "HealRightEffect") }
            });
            SetField(fx, "vfxPrefabs", vfx);
            SetField(presenter, "vfx", fx);
            // The damage curve rises from 0 to 1 over a second, and the colour curve falls from 1
            // to 0 over the same second.
            SetField(presenter, "takeDamageCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
            SetField(presenter, "takeDamageColorCurve", AnimationCurve.EaseInOut(0f, 1f, 1f, 0f));
            // The opponent's cards fly in, and the end of that flight is what the tutorials wait for.
            SetField(presenter, "performPlayAnimation", opponent);
            // The wiggle is added disabled, so it stays still until something turns it on.
            WiggleElement wiggle = card.AddComponent<WiggleElement>();
            wiggle.enabled = false;
            SetField(presenter, "wiggleElement", wiggle);
            SetField(presenter, "traitIcons", TraitIcons(card, traitIcons));
            GameObject damage = Child(card, "DamageTaken");
            SetField(presenter, "damageTakenParent", damage);
            SetField(presenter, "damageTaken", TextChild(damage, "Amount"));
            GameObject heal = Child(card, "HealReceived");
            SetField(presenter, "healReceivedParent", heal);
            SetField(presenter, "healReceived", TextChild(heal, "Amount"));
            SetField(presenter, "healthBarGreen", Child(card, "HealthGreen").AddComponent<Image>());
            SetField(presenter, "healthBarRed", Child(card, "HealthRed").AddComponent<Image>());
            SetField(presenter, "healthText", TextChild(card, "Health"));
            return card;
        }

        /// <summary>A card in the hand: faces, energy shading and cost, trait icons and its movement curves.</summary>
        private static GameObject HandCardPrefab(GameObject prefabs, TraitIconList traitIcons)
        {
            GameObject card = Child(prefabs, "HandCard");
            HandCardPresenter presenter = card.AddComponent<HandCardPresenter>();
            SetField(presenter, "cardPresenter", CardFaces(card));
            SetField(presenter, "traitIcons", TraitIcons(card, traitIcons));
            // The energy shading is a two-material renderer on the Energy child, and the cost is a
            // Text on Cost.
            SetField(presenter, "grayScaleImage", Renderer(Child(card, "Energy"), 2));
            SetField(presenter, "energy", TextChild(card, "Cost"));
            // All five movement and scaling curves are the same 0-to-1 ease over one second.
            foreach (string curve in new[] { "stackToHandMovementCurve", "stackToHandScalingCurve", "snapToHandMovementCurve", "snapToHandScalingCurve", "moveCurve" })
                SetField(presenter, curve, AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
            return card;
        }

        /// <summary>The front (frame and art) and back of a 3D card.</summary>
        private static Generic3DCardPresenter CardFaces(GameObject card)
        {
            Generic3DCardPresenter faces = card.AddComponent<Generic3DCardPresenter>();
            // The front gets two material slots and the back gets one.
            SetField(faces, "frontImage", Renderer(Child(card, "Front"), 2));
            SetField(faces, "backImage", Renderer(Child(card, "Back"), 1));
            SetField(faces, "cardFrames", ScriptableObject.CreateInstance<CardFrameImages>());
            return faces;
        }

        /// <summary>
        /// A MeshRenderer with the given number of material slots, each filled with a new Material.
        /// </summary>
        private static MeshRenderer Renderer(GameObject go, int materials)
        {
            MeshRenderer renderer = go.AddComponent<MeshRenderer>();
            Material[] shared = new Material[materials];
            for (int i = 0; i < materials; i++)
                shared[i] = new Material((Shader)null);
            // The array is built whole and assigned in one go, because sharedMaterials returns a
            // copy; filling in the returned array would change nothing on the renderer.
            renderer.sharedMaterials = shared;
            return renderer;
        }

        /// <summary>
        /// Trait icons for a card: a TraitIconController on a TraitIcons child, reading from the
        /// given list at icon size 40.
        /// </summary>
        public static TraitIconController TraitIcons(GameObject card, TraitIconList prefab)
        {
            TraitIconController icons = Child(card, "TraitIcons").AddComponent<TraitIconController>();
            SetField(icons, "traitIconsPrefab", prefab);
            SetField(icons, "specialIconHandles", NewSpecialIconHandles());
            SetField(icons, "iconSize", 40);
            return icons;
        }

        /// <summary>The empty list of special icon handles (its element type is private to TraitIconController).</summary>
        private static object NewSpecialIconHandles()
        {
            // SpecialIconHandle is private, so its type is fetched by reflection and
            // List<SpecialIconHandle> is built with MakeGenericType. If the nested type were
            // renamed, GetNestedType would return null and MakeGenericType would throw.
            Type handle = typeof(TraitIconController).GetNestedType("SpecialIconHandle", System.Reflection.BindingFlags.NonPublic);
            return Activator.CreateInstance(typeof(List<>).MakeGenericType(handle));
        }

        /// <summary>A list holding an icon of every trait (see FillTraitIcons).</summary>
        public static TraitIconList TraitIconsPrefab(GameObject prefabs)
        {
            TraitIconList traitIcons = Child(prefabs, "TraitIcons").AddComponent<TraitIconList>();
            FillTraitIcons(traitIcons);
            return traitIcons;
        }

        /// <summary>One icon of every trait, and of every heal and attack direction combination, in the list.</summary>
        public static void FillTraitIcons(TraitIconList traitIcons)
        {
            GameObject list = traitIcons.gameObject;
            // Icons are gathered in the order Enum.GetValues returns the traits, sorted by their
            // underlying values.
            List<TraitIconPresenter> icons = new List<TraitIconPresenter>();
            foreach (CardProperties.Trait trait in Enum.GetValues(typeof(CardProperties.Trait)))
            {
                if (trait == CardProperties.Trait.Heal)
                {
                    // Heal flags run from 1 to 3, with bit 1 for left and bit 2 for right: 1 gives
                    // Heal1 (left), 2 gives Heal2 (right) and 3 gives Heal3 (both). Flag 0, with
                    // no side, is skipped.
                    for (int flags = 1; flags < 4; flags++)
                    {
                        HealIconPresenter heal = TraitIcon<HealIconPresenter>(list, trait, "Heal" + flags);
                        SetField(heal, "left", (flags & 1) != 0);
                        SetField(heal, "right", (flags & 2) != 0);
                        icons.Add(heal);
                    }
                }
                else if (trait == CardProperties.Trait.MultipleAttackDirections)
                {
                    // Attack flags run from 1 to 7 over three bits, with left 1, middle 2 and
                    // right 4; for example, 5 gives Attack5 with left and right but not middle.
                    // Flag 0 is skipped.
                    for (int flags = 1; flags < 8; flags++)
                    {
                        AttackIconPresenter attack = TraitIcon<AttackIconPresenter>(list, trait, "Attack" + flags);
                        SetField(attack, "left", (flags & 1) != 0);
                        SetField(attack, "middle", (flags & 2) != 0);
                        SetField(attack, "right", (flags & 4) != 0);
                        icons.Add(attack);
                    }
                }
                else if (trait != CardProperties.Trait.None)
                {
                    icons.Add(TraitIcon<TraitIconPresenter>(list, trait, trait.ToString()));
                }
            }
            SetField(traitIcons, "traitPresenters", icons);
        }

        /// <summary>
        /// One icon under the list, with its trait, button, glow, trait and additive images, layout
        /// element and animator.
        /// </summary>
        private static T TraitIcon<T>(GameObject list, CardProperties.Trait trait, string name) where T : TraitIconPresenter
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(list.transform);
            T icon = go.AddComponent<T>();
            SetField(icon, "trait", trait);
            // Join on the icon's object, with the icon's OnClick as handler, returns the component
            // stored as buttonComponent.
            SetField(icon, "buttonComponent", Join(go, icon.OnClick));
            ImageGlowAnimation glow = go.AddComponent<ImageGlowAnimation>();
            SetField(glow, "glowImage", Child(go, "Glow").AddComponent<Image>());
            SetField(icon, "glowAnimation", glow);
            SetField(icon, "traitImage", go.AddComponent<Image>());
            SetField(icon, "additiveImage", Child(go, "Additive").AddComponent<Image>());
            SetField(icon, "layoutElement", go.AddComponent<LayoutElement>());
            Animator animator = go.AddComponent<Animator>();
            // The controller comes from typeof(TraitIconPresenter) rather than T, so heal, attack
            // and plain icons all share one animator controller.
            animator.runtimeAnimatorController = Animations.For(typeof(TraitIconPresenter));
            SetField(icon, "animator", animator);
            return icon;
        }

        /// <summary>A health bar: the number, the fill and the drain behind it, and a damage pop-up per attack column.</summary>
        private static HealthBarPresenter HealthBar(GameObject parent, string name)
        {
            GameObject go = Child(parent, name);
            HealthBarPresenter bar = go.AddComponent<HealthBarPresenter>();
            SetField(bar, "text", TextChild(go, "Health"));
            SetField(bar, "barFill", Child(go, "Fill").transform);
            SetField(bar, "barDrain", Child(go, "Drain").transform);
            SetField(bar, "takeDamageCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
            SetField(bar, "heartBeatAnimation", Child(go, "Heart").AddComponent<Animator>());
            // Three damage pop-ups, one per attack column, each with an Amount text.
            DamageTakenPresenter[] columns = new DamageTakenPresenter[3];
            for (int i = 0; i < columns.Length; i++)
            {
                GameObject column = Child(go, "Damage" + i);
                SetField(columns[i] = column.AddComponent<DamageTakenPresenter>(), "damageText", TextChild(column, "Amount"));
            }
            SetField(bar, "damageTakenPresenters", columns);
            return bar;
        }

        /// <summary>An energy bar with a segment per unit of the maximum energy.</summary>
        private static SegmentedEnergyBarPresenter EnergyBar(GameObject parent, string name, GameObject prefabs)
        {
            GameObject go = Child(parent, name);
            SegmentedEnergyBarPresenter bar = go.AddComponent<SegmentedEnergyBarPresenter>();
            SetField(bar, "text", TextChild(go, "Energy"));
            // One segment per unit of Constants.BattleMaxEnergy, with every segment sharing the
            // bar's single disappear template.
            EnergyBarSegment[] segments = new EnergyBarSegment[Constants.BattleMaxEnergy];
            GameObject disappear = Child(prefabs, name + "Disappear");
            for (int i = 0; i < segments.Length; i++)
            {
                GameObject segment = Child(go, "Segment" + i);
                segments[i] = segment.AddComponent<EnergyBarSegment>();
                SetField(segments[i], "preFill", Child(segment, "PreFill").AddComponent<Image>());
                SetField(segments[i], "fill", Child(segment, "Fill").AddComponent<Image>());
                SetField(segments[i], "disappearAnimationPrefab", disappear);
            }
            SetField(bar, "segments", segments);
            return bar;
        }

        /// <summary>
        /// Adds a Text to a named child; most texts in the battle view are made this way.
        /// </summary>
        private static Text TextChild(GameObject parent, string name)
        {
            return Child(parent, name).AddComponent<Text>();
        }

        /// <summary>An end screen's clip: it raises its event a second after the screen shows.</summary>
        private class EndScreenClip : MonoBehaviour
        {
            /// <summary>
            /// One second of scaled game time, since the clip reads Time.time.
            /// </summary>
            private const float EventSeconds = 1.0f;

            public Action clipEvent;

            /// <summary>
            /// Set on each enable, which is the moment the screen shows.
            /// </summary>
            private float _shownTime;

            private void OnEnable()
            {
                _shownTime = Time.time;
            }

            private void Update()
            {
                // For example, if the screen shows at Time.time 10.0, the event fires on the first
                // frame at or after 11.0. With Time.timeScale at 0, Time.time stops and the clip
                // keeps waiting.
                if (Time.time - _shownTime >= EventSeconds)
                {
                    clipEvent();
                    // Disabling stops Update after a single call. Unity does not run OnEnable for
                    // a disabled component, so showing the screen again does not fire the event a
                    // second time.
                    enabled = false;
                }
            }
        }
    }
}
