/*
 * Runs two guided tutorials: a fight sequence (walk, jump, attack, then a fight with a combo
 * prompt) when a GameController exists, and a chain of menu steps on the world map, unit selection
 * and upgrade screens when it does not. Start reads the save data, migrates a few flags, and then
 * picks a flow or destroys itself. Update polls per-step checks that watch game and UI state;
 * these advance through the SetTutorialGameState and SetTutorialMenuState coroutines, and public
 * click handlers close each overlay. All steps share the flags waitingForInput, waitTimer,
 * textScaleAnimPlayed, waitingForPopupShow and isActive, so every step setter resets them.
 * Highlighted UI is lifted from render queue 3000 to 4000 while its step shows.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class TutorialManager : MonoBehaviour {
	/// <summary>
	/// Steps of the in-fight tutorial in the order they run; none is the starting value, so no game
	/// step check passes until Start launches walkStep.
	/// </summary>
	private enum GameTutorialState {
		walkStep,
		jumpStep,
		attackStep,
		fightStep,
		none
	}

	/// <summary>
	/// Steps of the menu tutorial; Start maps the saved TutorialState onto one of these, and later
	/// steps are chained from the Update checks and the click handlers.
	/// </summary>
	private enum MenuTutorialState {
		nicknameStep,
		chestStep,
		tourney1Step,
		tourney2Step,
		tourneyWinStep,
		consumablesStep,
		nextAreaStep,
		rewardAreaChest,
		none
	}

	[ Header( "GAME TUTORIAL" ) ]
	public GameObject tutorialGUI; //main tutorial GameObject
	public GameObject playerInfoPanelGUI;
	public GameObject pauseGUI;
	public GameObject walkStepTextGO;
	public GameObject jumpStepTextGO;
	public GameObject attackStepTextGO;
	public GameObject successStepTextGO;
	public GameObject fightStepTextGO;
	public GameObject comboStepTextGO;
	public GameObject walkStepGO;
	public GameObject jumpStepGO;
	public GameObject attackStepGO;
	public GameObject comboStepGO;
	public GameObject cageStepGO;
	public GameObject teslaStepGO;
	public GameObject freezeStepGO;
	/// <summary>
	/// Hand or pointer animations that are played when the matching step appears.
	/// </summary>
	public Animation walkAnimation;
	public Animation jumpAnimation;
	public Animation attackAnimation;
	public Animation comboAnimation;
	/// <summary>
	/// Scale tweens for step panels; step endings play them in reverse to shrink the text away, and
	/// the mini-game tutorials play theirs forward to show a panel.
	/// </summary>
	public TweenScale walkScale;
	public TweenScale jumpScale;
	public TweenScale attackScale;
	public TweenScale successScale;
	public TweenScale fightScale;
	public TweenScale comboScale;
	public TweenScale teslaScale;
	public TweenScale freezeScale;
	public TweenScale cageScale;
	/// <summary>
	/// Written only at the start of SetTutorialGameState, before its first yield, so the
	/// UpdateGameState* checks switch to the new step in the same frame the coroutine is started.
	/// </summary>
	private GameTutorialState currentGameState = GameTutorialState.none;
	/// <summary>
	/// Shared by game and menu steps: true means the current step's required action has not been
	/// seen yet; step setters set it back to true and the checks clear it.
	/// </summary>
	private bool waitingForInput = true;
	/// <summary>
	/// Grows by Time.deltaTime every frame in Update; steps reset it to 0 when they begin, and
	/// checks such as "waitTimer &gt; 3" measure seconds since that reset.
	/// </summary>
	private float waitTimer = 0;
	/// <summary>
	/// Update skips every step check until waitTimer exceeds this. A step that resets waitTimer to
	/// 0 therefore gets one second with no checks; tourney2Step and tourneyWinStep set it to 2 so
	/// checks resume next frame, and rewardAreaChest sets 0.1 for a 0.9-second pause.
	/// </summary>
	private float waitTarget = 1;
	/// <summary>
	/// Accumulated absolute joystick travel during the walk step; it is never reset, so only the
	/// first walk step uses it.
	/// </summary>
	private float moveDistance;
	[ Header( "MENU TUTORIAL" ) ]
	public RectTransform myRect;
	public Transform canvasScreens;
	public Transform canvasMenu;
	public ScrollRect mapScroll;
	/// <summary>
	/// Full-screen dimming overlay; faderImage.raycastTarget decides whether it swallows taps, and
	/// faderAlpha fades it in (PlayForward) and out (PlayReverse).
	/// </summary>
	public GameObject fader;
	public Image faderImage;
	public TweenAlpha faderAlpha;
	public Button freeChestClaimButton;
	public GameObject freeChestClaimGO;
	public GameObject freeChestStepGO;
	public GameObject tourney1StepGO;
	public GameObject tourney2StepGO;
	public GameObject tourney3StepGO;
	public GameObject consumablesStepGO;
	public GameObject upgradeStepGO;
	public GameObject upgradeScreenStepGO;
	public GameObject comboUpgradeStepGO;
	public GameObject rewardAreaStepGO;
	public GameObject rewardAreaStepTextGO;
	public GameObject bossStepGO;
	public GameObject leaderboardStepGO;
	public GameObject challengeStepGO;
	public GameObject challengeStepTextGO;
	public GameObject multiplayerStepGO;
	public GameObject multiplayerStepTextGO;
	public GameObject saveStepGO;
	public GameObject freeChestStepTextGO;
	public GameObject tourney1StepTextGO;
	public GameObject tourney2StepTextGO;
	public GameObject areaWinStepTextGO;
	public GameObject consumablesStepTextGO;
	public GameObject nextAreaStepTextGO;
	public GameObject upgradeStepTextGO;
	public GameObject upgradeScreenStepTextGO;
	public GameObject comboUpgradeStepTextGO;
	public GameObject areaDefeatedStepGO;
	public Animation chestClickAnimation;
	public Animation tourney1ClickAnimation;
	public Animation tourney2ClickAnimation;
	public Animation tourney3ClickAnimation;
	public Animation consumablesClickAnimation;
	public Animation upgradeClickAnimation;
	public Animation upgradeScreenClickAnimation;
	public Animation comboUpgradeClickAnimation;
	public Animation rewardAreaClickAnimation;
	public Animation saveClickAnimation;
	public Animation bossClickAnimation;
	public Animation leaderboardClickAnimation;
	public Animation challengeClickAnimation;
	public Animation multiplayerClickAnimation;
	public TweenScale freeChestScale;
	public TweenScale tourney1Scale;
	public TweenScale tourney2Scale;
	public TweenScale tourneyWinScale;
	public TweenScale consumablesScale;
	public TweenScale nextAreaScale;
	public TweenScale rewardAreaScale;
	public TweenScale upgradeScale;
	public TweenScale upgradeScreenScale;
	public TweenScale comboUpgradeScale;
	public TweenScale areaDefeatedScale;
	public TweenScale challengeScale;
	public TweenScale multiplayerScale;
	/// <summary>
	/// Enabled during the chest step and disabled when the first tournament step is set up.
	/// </summary>
	public Image chestBlockTouches;
	//cells
	public Button a1Cell1;
	/// <summary>
	/// a1Cell1 anchors the first tournament hand and receives Area1CellClicked; a1Cell2 anchors the
	/// second tournament hand.
	/// </summary>
	public Button a1Cell2;
	//queue
	public Image[] tourney1Images;
	public Text[] tourney1Texts;
	public UIParticleSystem tourney1Particles;
	public Image[] tourney2Images;
	public Text[] tourney2Texts;
	public UIParticleSystem tourney2Particles;
	public Image[] tourneyWinImages;
	public Text[] tourneyWinTexts;
	public Image[] consumablesImages;
	public Text[] consumablesTexts;
	public UIParticleSystem consumablesParticles;
	public Image[] rewardAreaImages;
	public Text[] rewardAreaTexts;
	public UIParticleSystem rewardAreaParticles;
	/// <summary>
	/// bossMaterial is lifted when area 1's boss cell is highlighted, bossMaterial2 when area 2's
	/// is.
	/// </summary>
	public Material bossMaterial;
	public Material bossMaterial2;
	public Material leaderboardMaterial;
	public Material challengeMaterial;
	public Material multiplayerMaterial;
	public Material freeChestMaterial;
	public Material upgradeMaterial;
	public Material upgradeScreenMaterial;
	public Image[] combo1UpgradeImages;
	public Text[] combo1UpgradeTexts;
	public Image[] combo2UpgradeImages;
	public Text[] combo2UpgradeTexts;
	public UIParticleSystem comboUpgradeParticles;
	/// <summary>
	/// Set to keep the boss hand on the chosen area's boss button.
	/// </summary>
	public UIFollow bossStepFollow;
	/// <summary>
	/// True while a menu overlay step is on screen. The optional world-map tutorials (area
	/// defeated, boss, leaderboard, challenge, multiplayer) start only while it is false, so at
	/// most one of them can begin at a time.
	/// </summary>
	public bool isActive;
	private MenuTutorialState currentMenuState = MenuTutorialState.none;
	/// <summary>
	/// Set in Start when there is no GameController; Update runs the menu checks only while it is
	/// true.
	/// </summary>
	public bool isInMenu;
	/// <summary>
	/// Set by OpenChest, the listener added to the free chest claim button in the chest step.
	/// </summary>
	private bool isChestOpened;
	/// <summary>
	/// Set by some menu steps and cleared by their Update checks once the popup state they wait for
	/// is observed.
	/// </summary>
	private bool waitingForPopupShow;
	/// <summary>
	/// Once-only guard for a step's exit (reverse text tween and state change); each step setter
	/// clears it again.
	/// </summary>
	private bool textScaleAnimPlayed;
	/// <summary>
	/// Save data cached in Start; the tutorial writes its "showed" flags here and then sets
	/// shouldUpdateSavedStates and calls SaveAll to persist them.
	/// </summary>
	SaveData sd;
	/// <summary>
	/// Stored by ActivateComboTutorial so ComboTutorialClicked can undo the same highlight group
	/// and select the same ultimate.
	/// </summary>
	int comboUpgradeIndex;
	/// <summary>
	/// Whether the combo button was visible when a mini-game tutorial began; the mini-game endings
	/// restore it instead of forcing it on.
	/// </summary>
	bool comboButtonState;

	/// <summary>
	/// Chooses the flow. With a GameController and tutorialState at or before Game it runs the
	/// fight tutorial. Without one, while any menu tutorial remains, it starts the saved menu step
	/// and registers with CurrencyBar and MiniGamesManager. Otherwise it destroys the tutorial GUI
	/// and itself. In local-only games both tutorial branches return early and leave the object
	/// alive.
	/// </summary>
	void Start() {
		sd = Singleton<GameSettings>.Instance.saveData;
		//need to update for old players
		bool needUpdate = false;
		// Migration for existing saves: a saved tournament marks the save tutorial as seen, and a
		// finished upgrade tutorial marks the post-upgrade notifications as seen.
		if ( sd.savedTournament ) {
			sd.saveTutorialShowed = true;
			Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
			needUpdate = true;
		}
		if ( sd.upgradeTutorialShowed ) {
			sd.notificationsShowedAfterUpgrade = true;
			Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
			needUpdate = true;
		}
		// SaveAll runs only when one of the migrations above changed a flag.
		if ( needUpdate ) {
			Singleton<GameSettings>.Instance.SaveAll();
		}

		// No GameController means this is the menu scene; Update uses isInMenu to decide whether
		// to run the menu checks.
		if ( Singleton<GameController>.Instance == null ) {
			isInMenu = true;
		}


		if ( sd.tutorialState <= TutorialState.Game && Singleton<GameController>.Instance != null ) {
			//game tutorial
			if ( Singleton<GameSettings>.Instance.isLocalGameOnly ) {
				return;
			}
			// Prepares the scene for the walk step: spawns the player, hides the info and pause
			// panels, switches to the tutorial camera, and registers this instance on the
			// GameController.
			Singleton<GameController>.Instance.TutorialSpawnPlayer();
			Singleton<CameraControl>.Instance.Player.SetBlockTouches( false );
			playerInfoPanelGUI.SetActive( false );
			pauseGUI.SetActive( false );
			Singleton<GameController>.Instance.TutorialCamera();
			StartCoroutine( SetTutorialGameState( GameTutorialState.walkStep ) );
			Singleton<GameController>.Instance.tutorial = this;
		} else if ( Singleton<GameController>.Instance == null &&
			( sd.tutorialState > TutorialState.Game && sd.tutorialState < TutorialState.Completed )
			|| !sd.cageTutorialShowed || !sd.teslaTutorialShowed || !sd.freezeTutorialShowed || !sd.upgradeTutorialShowed
			|| !sd.comboTutorialShowed || !sd.saveTutorialShowed || !sd.areaDefeatedTutorialShowed
			|| !sd.bossTutorialHandShowed || !sd.leaderboardTutorialHandShowed || !sd.challengeTutorialShowed || !sd.multiplayerTutorialShowed ) {
			//menu tutorial
			if ( Singleton<GameSettings>.Instance.isLocalGameOnly ) {
				return;
			}

			// The branch condition above groups as (no GameController and tutorialState strictly
			// between Game and Completed) OR any optional flag false, because && binds tighter
			// than ||. It can therefore be entered in a game scene, and this re-test keeps the
			// menu steps out of it.
			if ( Singleton<GameController>.Instance == null ) {
				if ( sd.tutorialState == TutorialState.MenuNickname ) {
					StartCoroutine( SetTutorialMenuState( MenuTutorialState.nicknameStep ) );
				} else if ( sd.tutorialState == TutorialState.MenuChest ) {
					StartCoroutine( SetTutorialMenuState( MenuTutorialState.chestStep ) );
				} else if ( sd.tutorialState == TutorialState.MenuTourney1 ) {
					StartCoroutine( SetTutorialMenuState( MenuTutorialState.tourney1Step ) );
				} else if ( sd.tutorialState == TutorialState.MenuTourney2 ) {
					StartCoroutine( SetTutorialMenuState( MenuTutorialState.tourney2Step ) );
				} else if ( sd.tutorialState == TutorialState.MenuTourneyWon ) {
					StartCoroutine( SetTutorialMenuState( MenuTutorialState.tourneyWinStep ) );
				} else if ( sd.tutorialState == TutorialState.MenuConsumables ) {
					StartCoroutine( SetTutorialMenuState( MenuTutorialState.consumablesStep ) );
				} else if ( sd.tutorialState == TutorialState.MenuNextArea ) {
					StartCoroutine( SetTutorialMenuState( MenuTutorialState.nextAreaStep ) );
				} else if ( sd.tutorialState == TutorialState.MenuRewardArea ) {
					StartCoroutine( SetTutorialMenuState( MenuTutorialState.rewardAreaChest ) );
				}
				// If area 1's boss has been played, or the boss tutorial was shown, the boss hand
				// is marked as seen so UpdateBossTutorial never fires for this player.
				if ( Singleton<GameSettings>.Instance.areas[ 1 ].bossPlays > 0 || sd.showedBossTutorial ) { //player already fought boss
					sd.bossTutorialHandShowed = true;
					Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
				}
			}
			// Registration lets these singletons reach this instance; in a game scene
			// MiniGamesManager is the one that can start ActivateMiniGameTutorial.
			if ( Singleton<CurrencyBar>.Instance != null ) {
				Singleton<CurrencyBar>.Instance.tutorial = this;
			}
			if ( Singleton<MiniGamesManager>.Instance != null ) {
				Singleton<MiniGamesManager>.Instance.tutorialManager = this;
			}
		} else {
			// Nothing is left to teach. OnDestroy then runs ResetRenderQueues, so no highlight
			// group stays at queue 4000.
			Destroy( tutorialGUI );
			Destroy( gameObject );
		}
	}

	#region GameTutorial

	#region UpdateState

	/// <summary>
	/// The walk step hides the hand after one unit of joystick travel. It moves on when travel
	/// passes 2.2, or when travel passes 1 and more than 3 seconds have elapsed since the step
	/// began. Example: moveX 4 held for 0.3 s adds 1.2, which hides the hand; the step then ends at
	/// 2.2 units or at the 3-second mark.
	/// </summary>
	void UpdateGameStateWalkStep() {
		if ( currentGameState == GameTutorialState.walkStep ) {
			if ( Singleton<GameController>.Instance == null || Singleton<GameController>.Instance.redTapController == null ) {
				return;
			}
			// Travel is joystick input scaled by frame time, not player position, so being blocked
			// by a wall still counts.
			moveDistance += Mathf.Abs( Singleton<GameController>.Instance.redTapController.moveX * Time.deltaTime );
			if ( waitingForInput && ( moveDistance > 1 ) ) {
				waitingForInput = false;
				walkStepGO.SetActive( false );
			}
			// textScaleAnimPlayed keeps the jump coroutine from being started again on later
			// frames while the walk text shrinks.
			if ( !textScaleAnimPlayed && ( moveDistance > 2.2f || ( moveDistance > 1 && waitTimer > 3 ) ) ) {
				textScaleAnimPlayed = true;
				walkScale.PlayReverse();
				StartCoroutine( SetTutorialGameState( GameTutorialState.jumpStep ) );
			}
		}
	}

	/// <summary>
	/// JumpStepClicked clears waitingForInput on the first jump press. The step advances once more
	/// than 3 seconds have passed since the jump step began, which may be right after the press.
	/// </summary>
	void UpdateGameStateJumpStep() {
		if ( currentGameState == GameTutorialState.jumpStep ) {
			if ( !textScaleAnimPlayed && !waitingForInput && waitTimer > 3 ) {
				textScaleAnimPlayed = true;
				jumpScale.PlayReverse();
				StartCoroutine( SetTutorialGameState( GameTutorialState.attackStep ) );
			}
		}
	}

	/// <summary>
	/// The attack step is done when the spawned enemy first reports IsDamaged; like the jump step,
	/// it advances only after 3 seconds from the step start.
	/// </summary>
	void UpdateGameStateAttackStep() {
		if ( currentGameState == GameTutorialState.attackStep ) {

			if ( Singleton<CameraControl>.Instance == null ) {
				return;
			}

			if ( waitingForInput && Singleton<CameraControl>.Instance.Enemy.IsDamaged ) {
				waitingForInput = false;
				attackStepGO.SetActive( false );
			}
			if ( !textScaleAnimPlayed && !waitingForInput && waitTimer > 3 ) {
				textScaleAnimPlayed = true;
				attackScale.PlayReverse();
				StartCoroutine( SetTutorialGameState( GameTutorialState.fightStep ) );
			}
		}
	}

	/// <summary>
	/// During the fight, once the enemy is alive but below 25 health and the player has not used a
	/// combo, jump and attack are disabled so the combo button is the only action, and a hand is
	/// placed on it. Guards keep this from firing during the fight intro, because waitingForInput
	/// stays false and textScaleAnimPlayed stays true until SetTutorialGameState re-arms them.
	/// </summary>
	void UpdateGameStateFightStep() {
		if ( currentGameState == GameTutorialState.fightStep ) {

			if ( Singleton<CameraControl>.Instance == null || Singleton<GameController>.Instance == null ) {
				return;
			}

			if ( waitingForInput && !Singleton<CameraControl>.Instance.Enemy.IsDead && Singleton<CameraControl>.Instance.Enemy.Health < ( 100 * 0.25f ) && !Singleton<CameraControl>.Instance.Player.UsedCombo ) {
				waitingForInput = false;
				Singleton<GameController>.Instance.redTapController.SetJumpButtonState( false );
				Singleton<GameController>.Instance.redTapController.SetAttackButtonState( false );
				comboStepTextGO.SetActive( true );
				comboStepGO.SetActive( true );
				comboStepGO.transform.position = ( Singleton<GameController>.Instance.redTapController.comboButton.buttonTransform.position );
				comboAnimation.Play();
			}
			// If the enemy dies while the combo hand is still showing, ComboClicked is called
			// directly so that jump and attack are turned back on.
			if ( !waitingForInput && !textScaleAnimPlayed && Singleton<CameraControl>.Instance.Enemy.IsDead && comboStepGO.activeInHierarchy ) {
				textScaleAnimPlayed = true;
				ComboClicked();
			}
		}
	}

	#endregion

	#region SetState

	/// <summary>
	/// Each branch waits a short delay, shows the step's hand and text, and sets which control
	/// buttons are usable. It then logs the step to Analytics with its 1-based position. Flags are
	/// reset after the delay, so until then the previous step's values keep the new step's check
	/// idle.
	/// </summary>
	private IEnumerator SetTutorialGameState( GameTutorialState state ) {
		currentGameState = state;
		if ( state == GameTutorialState.walkStep ) {
			yield return new WaitForSeconds( 2f );
			waitingForInput = true;
			waitTimer = 0;
			walkStepGO.SetActive( true );
			walkStepTextGO.SetActive( true );
			walkAnimation.Play();
			// Only the joystick is usable in the walk step: every button is activated, then
			// attack, jump and combo are turned off.
			Singleton<GameController>.Instance.redTapController.SetButtonsActiveState( true );
			Singleton<GameController>.Instance.redTapController.SetAttackButtonState( false );
			Singleton<GameController>.Instance.redTapController.SetJumpButtonState( false );
			Singleton<GameController>.Instance.redTapController.SetComboButtonState( false );
			// The hand is placed in world space over the joystick base.
			walkStepGO.transform.position = Singleton<GameController>.Instance.redTapController.GetJoystickBase().position;
			Analytics.Instance.logTutorialStart();
			Analytics.Instance.logTutorialEvent( state.ToString(), 1 );

		} else if ( state == GameTutorialState.jumpStep ) {
			yield return new WaitForSeconds( 1.5f );
			textScaleAnimPlayed = false;
			waitingForInput = true;
			waitTimer = 0;
			jumpStepGO.SetActive( true );
			jumpStepTextGO.SetActive( true );
			jumpAnimation.Play();
			Singleton<GameController>.Instance.redTapController.SetJumpButtonState( true );
			jumpStepGO.transform.position = ( Singleton<GameController>.Instance.redTapController.jumpButton.position );
			// The listener removes itself in JumpStepClicked, so only the first press after this
			// point counts.
			Singleton<GameController>.Instance.redTapController.jump.onClick.AddListener( JumpStepClicked );
			Analytics.Instance.logTutorialEvent( state.ToString(), 2 );

		} else if ( state == GameTutorialState.attackStep ) {
			yield return new WaitForSeconds( 1.5f );
			textScaleAnimPlayed = false;
			waitingForInput = true;
			waitTimer = 0;
			attackStepGO.SetActive( true );
			attackStepTextGO.SetActive( true );
			attackAnimation.Play();
			Singleton<GameController>.Instance.redTapController.SetAttackButtonState( true );
			attackStepGO.transform.position = ( Singleton<GameController>.Instance.redTapController.attackButton.buttonTransform.position );

			// The attack step restarts the scene around a fresh enemy: the player is reset, an
			// enemy is spawned, the camera is reset, and drop generation is stopped.
			Singleton<GameController>.Instance.TutorialResetPlayerPosition();
			Singleton<GameController>.Instance.TutorialSpawnEnemy();
			Singleton<CameraControl>.Instance.ResetCamera();
			Singleton<DropManager>.Instance.canGenerate = false;
			GameSettings.showGuide = true;
			Singleton<GameController>.Instance.Player.myWeapon.TutorialGuide = true;
			Analytics.Instance.logTutorialEvent( state.ToString(), 3 );

		} else if ( state == GameTutorialState.fightStep ) {
			// The fight intro runs for about 3.6 seconds: success text, then fight text, then
			// fight setup, then the combo listener is armed.
			yield return new WaitForSeconds( 0.1f );
			successStepTextGO.SetActive( true );
			yield return new WaitForSeconds( 1.5f );
			successScale.PlayReverse();
			yield return new WaitForSeconds( 0.5f );
			fightStepTextGO.SetActive( true );
			// Every unit GameController currently holds, including the practice enemy, is
			// destroyed before TutorialPrepareFight builds the real fight.
			for ( int i = 0; i < Singleton<GameController>.Instance.units.Length; i++ ) {
				Destroy( Singleton<GameController>.Instance.units[ i ].gameObject );
			}
			Singleton<GameController>.Instance.TutorialPrepareFight();
			playerInfoPanelGUI.SetActive( true );
			Singleton<GameController>.Instance.redTapController.SetComboButtonState( true );
			yield return new WaitForSeconds( 1.5f );
			fightScale.PlayReverse();
			// ComboClicked also runs on a real combo press and restores jump and attack after the
			// tutorial prompt.
			Singleton<GameController>.Instance.redTapController.comboButton.button.onClick.AddListener( ComboClicked );
			waitingForInput = true;
			textScaleAnimPlayed = false;
			Analytics.Instance.logTutorialEvent( state.ToString(), 4 );

		}
	}

	#endregion

	#endregion

	#region MenuTutorial

	#region UpdateState

	/// <summary>
	/// Moves to the chest step as soon as no popup is showing; waitingForInput starts out true from
	/// its field initializer.
	/// </summary>
	void UpdateMenuStateNicknameStep() {
		if ( currentMenuState == MenuTutorialState.nicknameStep ) {

			if ( Singleton<PopupManager>.Instance == null ) {
				return;
			}

			if ( waitingForInput && !Singleton<PopupManager>.Instance.IsShowingPopUp ) {
				waitingForInput = false;
				// Starting the coroutine changes currentMenuState synchronously, so this check
				// fails from the next frame on and fires only once.
				StartCoroutine( SetTutorialMenuState( MenuTutorialState.chestStep ) );
			}
		}
	}

	/// <summary>
	/// The chest step ends after OpenChest has fired, then waits until no popup is showing and
	/// DatabaseHandler is no longer waiting for a chest reward before starting the first tournament
	/// step.
	/// </summary>
	void UpdateMenuStateChestStep() {
		if ( currentMenuState == MenuTutorialState.chestStep ) {

			if ( Singleton<PopupManager>.Instance == null || Singleton<DatabaseHandler>.Instance == null ) {
				return;
			}

			if ( waitingForInput && isChestOpened ) {
				waitingForInput = false;
				waitTimer = 0;
				freeChestStepGO.SetActive( false );
				freeChestScale.PlayReverse();
				ResetRenderQueues();
				isActive = false;
			}
			// This part can run in the same call that cleared waitingForInput; the tourney1
			// coroutine then changes currentMenuState, so it runs once.
			if ( !waitingForInput && !Singleton<PopupManager>.Instance.IsShowingPopUp && !Singleton<DatabaseHandler>.Instance.waitingForChestReward ) {
				StartCoroutine( SetTutorialMenuState( MenuTutorialState.tourney1Step ) );
			}
		}
	}

	/// <summary>
	/// The first tournament step ends when any popup shows while the world map is the current
	/// screen, which is the popup opened by tapping a1Cell1. Scrolling, the currency bar and the
	/// menu bar are then restored, and the tutorial is moved back under the menu canvas.
	/// </summary>
	void UpdateMenuStateTourney1Step() {
		if ( currentMenuState == MenuTutorialState.tourney1Step ) {

			if ( Singleton<PopupManager>.Instance == null || Singleton<CurrencyBar>.Instance == null ) {
				return;
			}

			if ( waitingForInput && Singleton<PopupManager>.Instance.IsShowingPopUp ) {
				if ( Singleton<UIScreenController>.Instance != null && UIScreenController.IsCurrentScreen( UIScreenType.WorldMap ) ) {
					waitingForInput = false;
					waitTimer = 0;
					mapScroll.enabled = true;
					tourney1StepGO.SetActive( false );
					tourney1Scale.PlayReverse();
					Singleton<CurrencyBar>.Instance.SetVisibility( true );
					Singleton<UIMenuBar>.Instance.SetButtonsInteractable( true );
					Singleton<UIMenuBar>.Instance.Show();
					RestoreParent( canvasMenu );
					ResetRenderQueues();
					faderAlpha.PlayReverse();
					isActive = false;
				}
			}
		}
	}

	/// <summary>
	/// The second tournament step needs area 1 to have at least 2 unlocked tournaments. Its set-up
	/// happens here on the first world-map frame without a popup, with textScaleAnimPlayed as the
	/// once-only guard. It ends when a popup opens: the overlay is undone, MenuTourney2 is reported
	/// complete, and the win step starts.
	/// </summary>
	void UpdateMenuStateTourney2Step() {
		if ( currentMenuState == MenuTutorialState.tourney2Step ) {
			if ( Singleton<GameSettings>.Instance.areas[ 1 ].unlockedTournaments < 2 ) {
				return;
			}

			if ( Singleton<PopupManager>.Instance == null || Singleton<CurrencyBar>.Instance == null || Singleton<UIScreenController>.Instance == null || Singleton<DatabaseHandler>.Instance == null ) {
				return;
			}

			if ( UIScreenController.IsCurrentScreen( UIScreenType.WorldMap ) && !textScaleAnimPlayed && !Singleton<PopupManager>.Instance.IsShowingPopUp ) {
				textScaleAnimPlayed = true;
				fader.SetActive( true );
				faderImage.raycastTarget = true;
				faderAlpha.PlayForward();

				// The hand is placed over the cell by parenting it to the cell, zeroing its
				// anchored position, and reparenting it back. SetParent keeps world position by
				// default, so the hand stays at the spot computed under the cell. The same move is
				// used for every hand below.
				RectTransform pos = a1Cell2.GetComponent<RectTransform>();
				RectTransform rect = tourney2StepGO.GetComponent<RectTransform>();
				Transform parent = rect.parent;
				rect.SetParent( pos );
				rect.anchoredPosition = Vector2.zero;
				rect.SetParent( parent );

				isActive = true;
				tourney2StepGO.SetActive( true );
				tourney2StepTextGO.SetActive( true );
				tourney2ClickAnimation.Play();
				Singleton<CurrencyBar>.Instance.SetVisibility( false );
				Singleton<UIMenuBar>.Instance.SetButtonsInteractable( false );
				Singleton<UIMenuBar>.Instance.Hide();
				RestoreParent( canvasScreens );
				// Lifting these groups to queue 4000 makes them render after default-queue UI, so
				// they stand out over the fader.
				SetRenderQueueState( tourney2Images, true );
				SetRenderQueueState( tourney2Texts, true );
				SetRenderQueueState( tourney2Particles, true );
				mapScroll.enabled = false;

				List<int> list = new List<int>();
				list.Add( 1 );
				if ( UIScreenController.IsCurrentScreen( UIScreenType.WorldMap ) ) {
					( Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap ).PlayTourneysShakeEffect( 1, list );
				}

				// The rank bar is kept from updating while this step's overlay is up and is
				// allowed again when the step ends.
				RankBar rankBar = Singleton<CurrencyBar>.Instance.rankContainer.GetComponentInChildren<RankBar>();
				if ( rankBar != null ) {
					rankBar.canUpdate = false;
				}
			}
			if ( textScaleAnimPlayed && waitingForInput && Singleton<PopupManager>.Instance.IsShowingPopUp ) {
				waitingForInput = false;
				waitTimer = 0;
				mapScroll.enabled = true;
				tourney2StepGO.SetActive( false );
				tourney2Scale.PlayReverse();
				ResetRenderQueues();
				faderAlpha.PlayReverse();
				faderImage.raycastTarget = false;
				Singleton<CurrencyBar>.Instance.SetVisibility( true );
				Singleton<UIMenuBar>.Instance.SetButtonsInteractable( true );
				Singleton<UIMenuBar>.Instance.Show();
				RestoreParent( canvasMenu );

				// Completion is reported to the database and the next local step is started in the
				// same frame; the two coroutines are not chained.
				StartCoroutine( Singleton<DatabaseHandler>.Instance.IE_RequestCompleteTutorialState( TutorialState.MenuTourney2 ) );
				StartCoroutine( SetTutorialMenuState( MenuTutorialState.tourneyWinStep ) );

				RankBar rankBar = Singleton<CurrencyBar>.Instance.rankContainer.GetComponentInChildren<RankBar>();
				if ( rankBar != null ) {
					rankBar.canUpdate = true;
				}
			}
		}
	}

	/// <summary>
	/// After the second tournament, a hand points at the third tournament until area 2 is unlocked,
	/// and it hides while the tournament list popup is open. Once area 2 is unlocked and no popup
	/// shows, the area-won overlay is raised; AreaWonClicked then ends the step. Leaving the world
	/// map clears tourney3HandShowed, so the hand can show again on return.
	/// </summary>
	void UpdateMenuStateTourneyWinStep() {
		if ( currentMenuState == MenuTutorialState.tourneyWinStep ) {

			if ( Singleton<PopupManager>.Instance == null || Singleton<GameSettings>.Instance == null || Singleton<CurrencyBar>.Instance == null ) {
				return;
			}

			if ( Singleton<UIScreenController>.Instance != null ) {
				if ( UIScreenController.IsCurrentScreen( UIScreenType.WorldMap ) ) {

					if ( waitingForPopupShow && !Singleton<PopupManager>.Instance.IsShowingPopUp ) {
						waitingForPopupShow = false;
					}
					// The hand appears only while area 1 has more than 2 unlocked tournaments,
					// area 2 is not yet unlocked, and it has not been shown.
					if ( !Singleton<PopupManager>.Instance.IsShowingPopUp && !tourney3StepGO.activeInHierarchy && Singleton<GameSettings>.Instance.areas[ 1 ].unlockedTournaments > 2 && Singleton<GameSettings>.Instance.areas[ 2 ].state != AreaState.unlocked && !Singleton<GameSettings>.Instance.saveData.tourney3HandShowed ) {
						tourney3StepGO.SetActive( true );
						tourney3ClickAnimation.Play();
						Singleton<GameSettings>.Instance.saveData.tourney3HandShowed = true;
					}
					if ( Singleton<PopupManager>.Instance.IsShowingPopUp && Singleton<PopupManager>.Instance.GetActualPopup is TourneyListPopup && tourney3StepGO.activeInHierarchy ) {
						tourney3StepGO.SetActive( false );
					}

					if ( !waitingForPopupShow && waitingForInput && !Singleton<PopupManager>.Instance.IsShowingPopUp && Singleton<GameSettings>.Instance.areas[ 2 ].state == AreaState.unlocked ) {
						waitingForInput = false;
						waitTimer = 0;
						tourney3StepGO.SetActive( false );
						Singleton<GameSettings>.Instance.saveData.tourney3HandShowed = true;
						// mapScroll.enabled is true only before this block's first run (the block
						// disables it), so the overlay is set up once even though the outer check
						// may pass again.
						if ( mapScroll.enabled ) {
							mapScroll.enabled = false;
							SetRenderQueueState( rewardAreaImages, true );
							SetRenderQueueState( rewardAreaTexts, true );
							SetRenderQueueState( tourneyWinImages, true );
							SetRenderQueueState( tourneyWinTexts, true );
							isActive = true;
							Singleton<CurrencyBar>.Instance.SetVisibility( false );
							Singleton<UIMenuBar>.Instance.SetButtonsInteractable( false );
							Singleton<UIMenuBar>.Instance.Hide();
							RestoreParent( canvasScreens );
							areaWinStepTextGO.SetActive( true );
							fader.SetActive( true );
							faderImage.raycastTarget = true;
						}
					}
				} else {
					tourney3StepGO.SetActive( false );
					Singleton<GameSettings>.Instance.saveData.tourney3HandShowed = false;
				}
			}
		}
	}

	/// <summary>
	/// Once the consumables popup is seen showing, the consumables highlights are set again. In the
	/// same call the step is finished: isActive is cleared and MenuConsumables is reported
	/// complete. The next step comes from ConsumablesClosed, the popup's close callback.
	/// </summary>
	void UpdateMenuStateConsumablesStep() {
		if ( currentMenuState == MenuTutorialState.consumablesStep ) {

			if ( Singleton<PopupManager>.Instance == null || Singleton<DatabaseHandler>.Instance == null ) {
				return;
			}

			if ( Singleton<UIScreenController>.Instance != null ) {
				if ( UIScreenController.IsCurrentScreen( UIScreenType.WorldMap ) ) {
					if ( waitingForPopupShow && Singleton<PopupManager>.Instance.IsShowingPopUp ) {
						ResetRenderQueues();
						waitingForPopupShow = false;
						SetRenderQueueState( consumablesImages, true );
						SetRenderQueueState( consumablesParticles, true );
						SetRenderQueueState( consumablesTexts, true );
					}
					if ( !waitingForPopupShow && waitingForInput ) { //consumables screen was closed
						waitingForInput = false;
						waitTimer = 0;
						isActive = false;
						StartCoroutine( Singleton<DatabaseHandler>.Instance.IE_RequestCompleteTutorialState( TutorialState.MenuConsumables ) );
					}
				}
			}
		}
	}

	void UpdateMenuStateRewardAreaChestStep() {
		if ( currentMenuState == MenuTutorialState.rewardAreaChest ) {

			if ( Singleton<PopupManager>.Instance == null ) {
				return;
			}

			if ( Singleton<UIScreenController>.Instance != null ) {
				if ( UIScreenController.IsCurrentScreen( UIScreenType.WorldMap ) ) {
					if ( waitingForPopupShow && !Singleton<PopupManager>.Instance.IsShowingPopUp ) {
					}
				}
			}
		}
	}

	/// <summary>
	/// The upgrade tutorial starts on the unit selection screen (not in local multiplayer) when the
	/// screen offers an upgradeable unit at level 1 and its list can still scroll. The flag is
	/// saved at once, the list is scrolled to that unit, and the hand follows its upgrade button;
	/// UpgradeClicked continues the step.
	/// </summary>
	void UpdateUpgradeTutorial() {
		if ( !sd.upgradeTutorialShowed ) {
			if ( Singleton<GameSettings>.Instance == null || Singleton<CurrencyBar>.Instance == null ) {
				return;
			}

			if ( Singleton<UIScreenController>.Instance != null && UIScreenController.IsCurrentScreen( UIScreenType.UnitSelection ) && !Singleton<GameSettings>.Instance.isLocalMultiplayerGame ) {
				UnitSelectionScreen screen = Singleton<UIScreenController>.Instance.currentScreen as UnitSelectionScreen;
				// screen.scrollRect.enabled is disabled as part of the trigger, which also keeps
				// this from firing again within the same visit.
				if ( screen.upgradeableUnit != null && screen.upgradeableUnit.unitData.Level == 1 && screen.scrollRect.enabled ) {
					screen.scrollRect.enabled = false;
					sd.upgradeTutorialShowed = true;
					Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
					Singleton<GameSettings>.Instance.SaveAll();
					upgradeStepGO.SetActive( true );
					// Layout is forced first so ScrollTo and the button position read up-to-date
					// rectangles.
					Canvas.ForceUpdateCanvases();
					Functions.ScrollTo( screen.scrollRect, screen.upgradeableUnit.GetComponent<RectTransform>() );
					// The hand takes the button's x and y but keeps its own z, so its depth
					// relative to the canvas does not change.
					float posZ = upgradeStepGO.transform.position.z;
					upgradeStepGO.transform.position = screen.upgradeableUnit.upgradeButton.transform.position;
					upgradeStepGO.transform.position = new Vector3( upgradeStepGO.transform.position.x, upgradeStepGO.transform.position.y, posZ );
					upgradeStepGO.GetComponent<UIFollow>().objectToFollow = screen.upgradeableUnit.upgradeButton.transform;
					upgradeClickAnimation.Play();
					RestoreParent( canvasScreens );

					// The fader is pushed to z -290 for this step; UpgradeScreenBuyClicked puts it
					// back to 0.
					Vector3 localPos = fader.transform.localPosition;
					localPos.z = -290;
					fader.transform.localPosition = localPos;

					fader.SetActive( true );
					faderAlpha.PlayForward();
					faderImage.raycastTarget = true;
					SetRenderQueueState( upgradeMaterial, true );
					screen.upgradeableUnit.SetQueueMaterial();
					isActive = true;
					upgradeStepTextGO.SetActive( true );
					Singleton<CurrencyBar>.Instance.SetVisibility( false );
					Singleton<CurrencyBar>.Instance.SetBackButtonVisibility( false );
				}
			}
		}
	}

	/// <summary>
	/// Adds save-game text to the tournament list popup once a valid selected tournament has
	/// reached its third or later opponent, still has that opponent, and is not won. Example: 4
	/// opponents with currentOpponentIndex 2 shows it, index 4 does not.
	/// </summary>
	void UpdateSaveTutorial() {
		if ( !sd.saveTutorialShowed ) {
			if ( Singleton<GameSettings>.Instance == null || Singleton<PopupManager>.Instance == null ) {
				return;
			}

			if ( Singleton<UIScreenController>.Instance != null && UIScreenController.IsCurrentScreen( UIScreenType.WorldMap ) && Singleton<PopupManager>.Instance.IsShowingPopUp && Singleton<PopupManager>.Instance.GetActualPopup is TourneyListPopup ) {
				if ( Functions.IsIndexValid( Singleton<GameSettings>.Instance.areas, Singleton<GameSettings>.Instance.selectedArea ) ) {
					if ( Functions.IsIndexValid( Singleton<GameSettings>.Instance.Area.tournaments, Singleton<GameSettings>.Instance.selectedTournament ) ) {
						TournamentSettings tourney = Singleton<GameSettings>.Instance.Tournament;
						if ( tourney.currentOpponentIndex >= 2 && tourney.opponents.Count > tourney.currentOpponentIndex && tourney.tournamentStatus != TournamentStatus.Won ) {
							sd.saveTutorialShowed = true;
							Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
							TourneyListPopup popup = Singleton<PopupManager>.Instance.GetActualPopup as TourneyListPopup;
							popup.ShowSaveTutorialText();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// When any of areas 1 to 4 is taken, the defeated-area overlay is shown once and the map is
	/// centred on the lowest-numbered taken area; AreaDefeatedClicked closes it.
	/// </summary>
	void UpdateAreaDefeatedTutorial() {
		if ( !sd.areaDefeatedTutorialShowed && !isActive ) {
			if ( Singleton<GameSettings>.Instance == null || Singleton<PopupManager>.Instance == null || Singleton<CurrencyBar>.Instance == null ) {
				return;
			}

			if ( Singleton<UIScreenController>.Instance != null && UIScreenController.IsCurrentScreen( UIScreenType.WorldMap ) && !Singleton<PopupManager>.Instance.IsShowingPopUp ) {
				if ( Singleton<GameSettings>.Instance.areas[ 1 ].state == AreaState.taken || Singleton<GameSettings>.Instance.areas[ 2 ].state == AreaState.taken ||
					Singleton<GameSettings>.Instance.areas[ 3 ].state == AreaState.taken || Singleton<GameSettings>.Instance.areas[ 4 ].state == AreaState.taken
				) {
					sd.areaDefeatedTutorialShowed = true;
					Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
					Singleton<GameSettings>.Instance.SaveAll();
					fader.SetActive( true );
					faderImage.raycastTarget = true;
					isActive = true;

					// The outer check guarantees that one of areas 1 to 4 is taken, so this chain
					// always yields 1 to 4 and its final 0 is never chosen.
					int area = (
						Singleton<GameSettings>.Instance.areas[ 1 ].state == AreaState.taken ? 1 : (
						Singleton<GameSettings>.Instance.areas[ 2 ].state == AreaState.taken ? 2 : (
						Singleton<GameSettings>.Instance.areas[ 3 ].state == AreaState.taken ? 3 : (
						Singleton<GameSettings>.Instance.areas[ 4 ].state == AreaState.taken ? 4 : 0 ) ) )
					);
					( Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap ).CenterOnArea( area );

					Singleton<CurrencyBar>.Instance.SetVisibility( false );
					Singleton<CurrencyBar>.Instance.SetBackButtonVisibility( false );
					Singleton<UIMenuBar>.Instance.SetButtonsInteractable( false );
					Singleton<UIMenuBar>.Instance.Hide();
					RestoreParent( canvasScreens );
					areaDefeatedStepGO.SetActive( true );
				}
			}
		}
	}

	/// <summary>
	/// The boss hand appears when area 1 or 2 has a playable boss, area 2 has at least 4 unlocked
	/// tournaments, and area 2 is occupied. Area 1 is preferred when both bosses are playable;
	/// BossClicked applies the same preference when it forwards the tap.
	/// </summary>
	void UpdateBossTutorial() {
		if ( !sd.bossTutorialHandShowed && !isActive ) {
			if ( Singleton<GameSettings>.Instance == null || Singleton<PopupManager>.Instance == null || Singleton<CurrencyBar>.Instance == null ) {
				return;
			}

			if ( Singleton<UIScreenController>.Instance != null && UIScreenController.IsCurrentScreen( UIScreenType.WorldMap ) && !Singleton<PopupManager>.Instance.IsShowingPopUp ) {
				UIWorldMap screen = Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap;
				if ( screen.areas[ 1 ].IsBossPlayable || screen.areas[ 2 ].IsBossPlayable ) {
					if ( Singleton<GameSettings>.Instance.areas[ 2 ].unlockedTournaments >= 4 && Singleton<GameSettings>.Instance.areas[ 2 ].state == AreaState.occupied ) {
						sd.bossTutorialHandShowed = true;
						Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
						Singleton<GameSettings>.Instance.SaveAll();
						ResetRenderQueues();
						fader.SetActive( true );
						faderImage.raycastTarget = true;
						waitingForPopupShow = false;
						isActive = true;
						// The map is scrolled to its origin before CenterOnArea so that centring
						// starts from a known position.
						screen.mapScroll.normalizedPosition = Vector2.zero;

						int index = ( screen.areas[ 1 ].IsBossPlayable ? 1 : 2 );
						
						screen.CenterOnArea( index );
						bossStepGO.SetActive( true );
						bossStepFollow.ObjectToFollow = screen.areas[ index ].bossCell.GetComponentInChildren<Button>().transform;

						RectTransform pos = screen.areas[ index ].bossCell.GetComponentInChildren<Button>().GetComponent<RectTransform>();
						RectTransform rect = bossStepGO.GetComponent<RectTransform>();
						Transform parent = rect.parent;
						rect.SetParent( pos );
						rect.anchoredPosition = Vector2.zero;
						rect.SetParent( parent );

						bossClickAnimation.Play();
						Singleton<CurrencyBar>.Instance.SetVisibility( false );
						Singleton<UIMenuBar>.Instance.SetButtonsInteractable( false );
						Singleton<UIMenuBar>.Instance.Hide();
						RestoreParent( canvasScreens );
						// Each area's boss cell has its own material, so only the chosen cell is
						// lifted.
						if ( index == 1 ) {
							SetRenderQueueState( bossMaterial, true );
						} else {
							SetRenderQueueState( bossMaterial2, true );
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// The leaderboard hand appears once area 3 has more than 2 unlocked tournaments; every menu
	/// button except leaderboard is made non-interactable until LeaderboardClicked.
	/// </summary>
	void UpdateLeaderboardTutorial() {
		if ( !sd.leaderboardTutorialHandShowed && !isActive ) {
			if ( Singleton<GameSettings>.Instance == null || Singleton<PopupManager>.Instance == null || Singleton<CurrencyBar>.Instance == null ) {
				return;
			}

			if ( Singleton<UIScreenController>.Instance != null && UIScreenController.IsCurrentScreen( UIScreenType.WorldMap ) && !Singleton<PopupManager>.Instance.IsShowingPopUp ) {
				if ( Singleton<GameSettings>.Instance.areas[ 3 ].unlockedTournaments > 2 ) {
					sd.leaderboardTutorialHandShowed = true;
					Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
					Singleton<GameSettings>.Instance.SaveAll();

					ResetRenderQueues();
					fader.SetActive( true );
					faderAlpha.PlayForward();
					faderImage.raycastTarget = true;
					waitingForPopupShow = false;
					isActive = true;

					leaderboardStepGO.SetActive( true );
					RectTransform pos = Singleton<UIMenuBar>.Instance.leaderboardButton.GetComponent<RectTransform>();
					RectTransform rect = leaderboardStepGO.GetComponent<RectTransform>();
					Transform parent = rect.parent;
					rect.SetParent( pos );
					rect.anchoredPosition = Vector2.zero;
					rect.SetParent( parent );

					leaderboardClickAnimation.Play();
					Singleton<CurrencyBar>.Instance.SetVisibility( false );
					Singleton<UIMenuBar>.Instance.SetButtonsInteractable( false );
					Singleton<UIMenuBar>.Instance.SetButtonInteractable( Singleton<UIMenuBar>.Instance.leaderboardButton, true );
					RestoreParent( canvasMenu );
					SetRenderQueueState( leaderboardMaterial, true );
				}
			}
		}
	}

	/// <summary>
	/// The challenge hand appears once area 2 has more than 1 unlocked tournament; the button is
	/// unlocked before it is made the only interactable menu button.
	/// </summary>
	void UpdateChallengeTutorial() {
		if ( !sd.challengeTutorialShowed && !isActive ) {
			if ( Singleton<GameSettings>.Instance == null || Singleton<PopupManager>.Instance == null || Singleton<CurrencyBar>.Instance == null ) {
				return;
			}

			if ( Singleton<UIScreenController>.Instance != null && UIScreenController.IsCurrentScreen( UIScreenType.WorldMap ) && !Singleton<PopupManager>.Instance.IsShowingPopUp ) {
				if ( Singleton<GameSettings>.Instance.areas[ 2 ].unlockedTournaments > 1 ) {
					sd.challengeTutorialShowed = true;
					Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
					Singleton<GameSettings>.Instance.SaveAll();
					ResetRenderQueues();

					fader.SetActive( true );
					faderAlpha.PlayForward();
					faderImage.raycastTarget = true;
					waitingForPopupShow = false;
					isActive = true;

					challengeStepGO.SetActive( true );
					challengeStepTextGO.SetActive( true );
					RectTransform pos = Singleton<UIMenuBar>.Instance.challengesButton.GetComponent<RectTransform>();
					RectTransform rect = challengeStepGO.GetComponent<RectTransform>();
					Transform parent = rect.parent;
					rect.SetParent( pos );
					rect.anchoredPosition = Vector2.zero;
					rect.SetParent( parent );

					challengeClickAnimation.Play();
					Singleton<CurrencyBar>.Instance.SetVisibility( false );
					Singleton<UIMenuBar>.Instance.UnlockChallenges();
					Singleton<UIMenuBar>.Instance.SetButtonsInteractable( false );
					Singleton<UIMenuBar>.Instance.SetButtonInteractable( Singleton<UIMenuBar>.Instance.challengesButton, true );
					RestoreParent( canvasMenu );
					SetRenderQueueState( challengeMaterial, true );
				}
			}
		}
	}

	/// <summary>
	/// The multiplayer hand appears once area 2 has more than 3 unlocked tournaments and follows
	/// the same pattern as the challenge step.
	/// </summary>
	void UpdateMultiplayerTutorial() {
		if ( !sd.multiplayerTutorialShowed && !isActive ) {
			if ( Singleton<GameSettings>.Instance == null || Singleton<PopupManager>.Instance == null || Singleton<CurrencyBar>.Instance == null ) {
				return;
			}

			if ( Singleton<UIScreenController>.Instance != null && UIScreenController.IsCurrentScreen( UIScreenType.WorldMap ) && !Singleton<PopupManager>.Instance.IsShowingPopUp ) {
				if ( Singleton<GameSettings>.Instance.areas[ 2 ].unlockedTournaments > 3 ) {
					sd.multiplayerTutorialShowed = true;
					Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
					Singleton<GameSettings>.Instance.SaveAll();

					ResetRenderQueues();
					fader.SetActive( true );
					faderAlpha.PlayForward();
					faderImage.raycastTarget = true;
					waitingForPopupShow = false;
					isActive = true;

					multiplayerStepGO.SetActive( true );
					multiplayerStepTextGO.SetActive( true );
					RectTransform pos = Singleton<UIMenuBar>.Instance.multiplayerButton.GetComponent<RectTransform>();
					RectTransform rect = multiplayerStepGO.GetComponent<RectTransform>();
					Transform parent = rect.parent;
					rect.SetParent( pos );
					rect.anchoredPosition = Vector2.zero;
					rect.SetParent( parent );

					multiplayerClickAnimation.Play();
					Singleton<CurrencyBar>.Instance.SetVisibility( false );
					Singleton<UIMenuBar>.Instance.UnlockMultiplayer();
					Singleton<UIMenuBar>.Instance.SetButtonsInteractable( false );
					Singleton<UIMenuBar>.Instance.SetButtonInteractable( Singleton<UIMenuBar>.Instance.multiplayerButton, true );
					RestoreParent( canvasMenu );
					SetRenderQueueState( multiplayerMaterial, true );
				}
			}
		}
	}

	/// <summary>
	/// Game checks run in every scene, and menu checks run only when isInMenu is set. Menu checks
	/// run in a fixed order, and each optional tutorial sets isActive when it starts. If several
	/// qualify on the same frame, the first in this order wins and the others wait until a click
	/// handler clears isActive.
	/// </summary>
	void Update() {
		waitTimer += Time.deltaTime;
		if ( waitTimer > waitTarget ) {
			UpdateGameStateWalkStep();
			UpdateGameStateJumpStep();
			UpdateGameStateAttackStep();
			UpdateGameStateFightStep();
			if ( !isInMenu ) {
				return;
			}
			UpdateMenuStateNicknameStep();
			UpdateMenuStateChestStep();
			UpdateMenuStateTourney1Step();
			UpdateMenuStateTourney2Step();
			UpdateMenuStateTourneyWinStep();
			UpdateMenuStateConsumablesStep();
			UpdateMenuStateRewardAreaChestStep();
			UpdateUpgradeTutorial();
			UpdateSaveTutorial();
			UpdateAreaDefeatedTutorial();
			UpdateBossTutorial();
			UpdateLeaderboardTutorial();
			UpdateChallengeTutorial();
			UpdateMultiplayerTutorial();
		}
	}

	#endregion

	#region SetState

	/// <summary>
	/// currentMenuState and isActive change before the first yield, so Update sees the new step at
	/// once. Some branches only arm flags and leave the visible set-up to their Update check, which
	/// happens for tourney2 and tourneyWin; others build the overlay here, some across frames.
	/// </summary>
	private IEnumerator SetTutorialMenuState( MenuTutorialState state ) {
		currentMenuState = state;
		isActive = false;
		if ( state == MenuTutorialState.nicknameStep ) {
			// The social name is sent as the nickname and the nickname step is reported complete;
			// both requests are started here and not awaited.
			StartCoroutine( Singleton<DatabaseHandler>.Instance.IE_RequestUpdateName( Singleton<SocialManager>.Instance.socialName ) );
			StartCoroutine( Singleton<DatabaseHandler>.Instance.IE_RequestCompleteTutorialState( TutorialState.MenuNickname ) );

			SetTutorialMenuState( MenuTutorialState.chestStep );
			GameSettings.showGuide = false;
		} else if ( state == MenuTutorialState.chestStep ) {
			waitingForInput = true;
			waitTimer = 0;
			// OpenChest marks the chest as opened; the listener is removed when the first
			// tournament step starts.
			freeChestClaimButton.onClick.AddListener( OpenChest );
			freeChestStepTextGO.SetActive( true );
			chestBlockTouches.enabled = true;
			mapScroll.enabled = false;
			fader.SetActive( true );
			// The fader is shown but does not catch taps here; chestBlockTouches is enabled
			// instead.
			faderImage.raycastTarget = false;

			RectTransform pos = Singleton<UIMenuBar>.Instance.freeChestButton.GetComponent<RectTransform>();
			RectTransform rect = freeChestStepGO.GetComponent<RectTransform>();
			Transform parent = rect.parent;
			rect.SetParent( pos );
			rect.anchoredPosition = Vector2.zero;
			rect.SetParent( parent );
			// Scale is reset after the reparenting because the hand's local scale would otherwise
			// keep whatever the move gave it.
			rect.localScale = Vector3.one;

			freeChestStepGO.SetActive( true );
			chestClickAnimation.Play();
			isActive = true;
			Singleton<UIMenuBar>.Instance.SetButtonsInteractable( false );
			// Only the free chest button stays interactable on the menu bar.
			Singleton<UIMenuBar>.Instance.SetButtonInteractable( Singleton<UIMenuBar>.Instance.freeChestButton, true );
			Singleton<UIMenuBar>.Instance.ShowFreeChestTutorial();
			Singleton<CurrencyBar>.Instance.SetVisibility( false );
			SetRenderQueueState( freeChestMaterial, true );
		} else if ( state == MenuTutorialState.tourney1Step ) {
			waitingForInput = true;
			waitTimer = 0;
			isActive = true;
			Singleton<UIMenuBar>.Instance.SetButtonsInteractable( false );
			Singleton<CurrencyBar>.Instance.SetVisibility( false );
			// Removes the chest step: its listener, highlight and hand are cleared, and the fader
			// fades out before the one-second wait.
			freeChestClaimButton.onClick.RemoveListener( OpenChest );
			SetRenderQueueState( freeChestMaterial, false );
			freeChestStepGO.SetActive( false );
			freeChestClaimGO.SetActive( true );
			faderAlpha.PlayReverse();

			yield return new WaitForSeconds( 1f );

			// After the wait, the tutorial is moved under the screens canvas and the menu bar is
			// hidden, and the hand is placed on a1Cell1.
			RestoreParent( canvasScreens );
			Singleton<UIMenuBar>.Instance.Hide();
			Singleton<PopupManager>.Instance.CanHide = false;

			a1Cell1.onClick.AddListener( Area1CellClicked );
			RectTransform pos = a1Cell1.GetComponent<RectTransform>();
			RectTransform rect = tourney1StepGO.GetComponent<RectTransform>();
			Transform oldParent = rect.parent;
			rect.SetParent( pos );
			rect.anchoredPosition = Vector2.zero;
			rect.SetParent( oldParent );

			Singleton<UIMenuBar>.Instance.SetButtonsInteractable( false );
			Singleton<CurrencyBar>.Instance.SetVisibility( false );

			fader.SetActive( true );
			faderAlpha.PlayForward();
			ResetRenderQueues();
			tourney1StepGO.SetActive( true );
			tourney1StepTextGO.SetActive( true );
			tourney1ClickAnimation.Play();
			SetRenderQueueState( tourney1Images, true );
			SetRenderQueueState( tourney1Texts, true );
			SetRenderQueueState( tourney1Particles, true );

			mapScroll.enabled = false;
			chestBlockTouches.enabled = false;
			// The shake call runs a second after the hand appears and only if the world map is
			// still the current screen; this step passes 0 in the list where the second tournament
			// step passes 1.
			yield return new WaitForSeconds( 1f );
			List<int> list = new List<int>();
			list.Add( 0 );
			if ( UIScreenController.IsCurrentScreen( UIScreenType.WorldMap ) ) {
				( Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap ).PlayTourneysShakeEffect( 1, list );
			}
		} else if ( state == MenuTutorialState.tourney2Step ) {
			waitingForInput = true;
			// Set above waitTarget so the tourney2 check runs on the next frame instead of after a
			// one-second pause.
			waitTimer = 2;
			//rank bar
		} else if ( state == MenuTutorialState.tourneyWinStep ) {
			waitingForPopupShow = true;
			waitingForInput = true;
			waitTimer = 2;
			//tourney list popup
		} else if ( state == MenuTutorialState.consumablesStep ) {
			// hack wait to wait for screen to update
			float delay = 0;
			// Waits up to 5 seconds of frame time for area 1's generate object to become active on
			// the world map, checking once per frame.
			while ( delay < 5 ) {
				delay += Time.deltaTime;

				if ( Singleton<UIScreenController>.Instance.currentScreen is UIWorldMap && ( Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap ).areas[ 1 ] != null
					&& ( Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap ).areas[ 1 ].generate != null
					&& ( Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap ).areas[ 1 ].generate.activeInHierarchy
				) {
					break;
				}
				yield return null; // wait next frame
			}
			// If the object is still not active, the coroutine ends without showing the step, and
			// currentMenuState stays consumablesStep.
			if ( !( Singleton<UIScreenController>.Instance.currentScreen is UIWorldMap ) || !( Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap ).areas[ 1 ].generate.activeInHierarchy ) {
				yield break;
			}

			isActive = true;
			waitingForPopupShow = true;
			waitingForInput = true;
			fader.SetActive( true );
			faderImage.raycastTarget = true;
			Singleton<UIMenuBar>.Instance.SetButtonsInteractable( false );
			Singleton<CurrencyBar>.Instance.SetVisibility( false );
			Singleton<UIMenuBar>.Instance.SetButtonsInteractable( false );
			Singleton<UIMenuBar>.Instance.Hide();
			RestoreParent( canvasScreens );
			SetRenderQueueState( tourneyWinImages, true );
			SetRenderQueueState( tourneyWinTexts, true );
			SetRenderQueueState( consumablesImages, true );
			SetRenderQueueState( consumablesParticles, true );
			SetRenderQueueState( consumablesTexts, true );

			// The hand is attached one frame later, once the area has finished updating, so
			// UIFollow tracks the final consumables object.
			yield return null; // wait next frame because area is updating !
			consumablesStepGO.SetActive( true );
			consumablesStepGO.GetComponent<UIFollow>().ObjectToFollow = ( Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap ).areas[ 1 ].consumablesGO.transform;
			consumablesClickAnimation.Play();
		} else if ( state == MenuTutorialState.nextAreaStep ) {
			// The next-area step only shows its text over a blocking fader; NextAreaClicked ends
			// it.
			fader.SetActive( true );
			faderImage.raycastTarget = true;
			waitingForInput = true;
			waitTimer = 0;
			isActive = true;
			ResetRenderQueues();
			nextAreaStepTextGO.SetActive( true );
			Singleton<CurrencyBar>.Instance.SetVisibility( false );
			Singleton<UIMenuBar>.Instance.SetButtonsInteractable( false );
			Singleton<UIMenuBar>.Instance.Hide();
			RestoreParent( canvasScreens );
		} else if ( state == MenuTutorialState.rewardAreaChest ) {
			waitingForPopupShow = true;
			waitingForInput = true;
			waitTimer = 0.1f;
			ResetRenderQueues();
			fader.SetActive( true );
			faderAlpha.PlayForward();
			faderImage.raycastTarget = true;
			waitingForPopupShow = false;
			mapScroll.enabled = false;
			isActive = true;
			// Map scrolling and the reward chest position are read one frame later, then the hand
			// is placed on area 1's reward chest; RewardAreaClicked ends the step.
			yield return null; //wait next frame because of other stuff
			( Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap ).mapScroll.normalizedPosition = Vector2.zero;
			rewardAreaStepGO.SetActive( true );
			rewardAreaStepTextGO.SetActive( true );

			RectTransform pos = ( Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap ).areas[ 1 ].rewardChestGO.GetComponent<RectTransform>();
			RectTransform rect = rewardAreaStepGO.GetComponent<RectTransform>();
			Transform oldParent = rect.parent;
			rect.SetParent( pos );
			rect.anchoredPosition = Vector2.zero;
			rect.SetParent( oldParent );
			rect.localScale = Vector3.one;

			rewardAreaClickAnimation.Play();
			Singleton<CurrencyBar>.Instance.SetVisibility( false );
			Singleton<UIMenuBar>.Instance.SetButtonsInteractable( false );
			Singleton<UIMenuBar>.Instance.Hide();
			RestoreParent( canvasScreens );
			SetRenderQueueState( rewardAreaImages, true );
			SetRenderQueueState( rewardAreaTexts, true );
			SetRenderQueueState( rewardAreaParticles, true );
		}
	}

	#endregion

	#region other

	/// <summary>
	/// Runs only once and only on the upgrade screen. comboIndex 0 lifts the first combo group and
	/// aims the hand at the first ultimate's damage text; any other value uses the second group and
	/// text.
	/// </summary>
	public void ActivateComboTutorial( int comboIndex ) {
		if ( !sd.comboTutorialShowed && Singleton<UIScreenController>.Instance != null && UIScreenController.IsCurrentScreen( UIScreenType.UpgradeScreen ) ) {
			fader.SetActive( true );
			faderImage.raycastTarget = true;
			isActive = true;
			sd.comboTutorialShowed = true;
			Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
			Singleton<GameSettings>.Instance.SaveAll();
			Singleton<CurrencyBar>.Instance.SetVisibility( false );
			Singleton<CurrencyBar>.Instance.SetBackButtonVisibility( false );
			if ( comboIndex == 0 ) {
				SetRenderQueueState( combo1UpgradeImages, true );
				SetRenderQueueState( combo1UpgradeTexts, true );
			} else {
				SetRenderQueueState( combo2UpgradeImages, true );
				SetRenderQueueState( combo2UpgradeTexts, true );
			}
			SetRenderQueueState( comboUpgradeParticles, true );
			comboUpgradeIndex = comboIndex;
			comboUpgradeStepGO.SetActive( true );
			comboUpgradeStepGO.GetComponent<UIFollow>().ObjectToFollow = ( comboIndex == 0 ? ( Singleton<UIScreenController>.Instance.currentScreen as UpgradeScreen ).ult1DmgText.transform : ( Singleton<UIScreenController>.Instance.currentScreen as UpgradeScreen ).ult2DmgText.transform );
			comboUpgradeStepTextGO.SetActive( true );
			comboUpgradeClickAnimation.Play();
		}
	}

	/// <summary>
	/// Undoes ActivateComboTutorial for the stored index, then selects that ultimate if the upgrade
	/// screen is still current.
	/// </summary>
	public void ComboTutorialClicked() {
		faderAlpha.PlayReverse();
		faderImage.raycastTarget = false;
		Singleton<CurrencyBar>.Instance.SetVisibility( true );
		Singleton<CurrencyBar>.Instance.SetBackButtonVisibility( true );
		isActive = false;
		if ( comboUpgradeIndex == 0 ) {
			SetRenderQueueState( combo1UpgradeImages, false );
			SetRenderQueueState( combo1UpgradeTexts, false );
		} else {
			SetRenderQueueState( combo2UpgradeImages, false );
			SetRenderQueueState( combo2UpgradeTexts, false );
		}
		SetRenderQueueState( comboUpgradeParticles, false );
		comboUpgradeStepGO.SetActive( false );
		comboUpgradeScale.PlayReverse();
		if ( Singleton<UIScreenController>.Instance != null && UIScreenController.IsCurrentScreen( UIScreenType.UpgradeScreen ) ) {
			( Singleton<UIScreenController>.Instance.currentScreen as UpgradeScreen ).ButtonSelectUltimate( comboUpgradeIndex );
		}
	}

	/// <summary>
	/// Removing the listener makes only the first jump press clear the jump step's waitingForInput.
	/// </summary>
	private void JumpStepClicked() {
		Singleton<GameController>.Instance.redTapController.jump.onClick.RemoveListener( JumpStepClicked );
		waitingForInput = false;
		jumpStepGO.SetActive( false );
	}

	/// <summary>
	/// Shows the panel for a mini-game, pauses input on the pause menu, and remembers the combo
	/// button's visibility. Cage pauses the game and ends on the next jump press. Tesla and freeze
	/// hand the ending to coroutines that poll MiniGamesManager.
	/// </summary>
	public void ActivateMiniGameTutorial( MiniGame type ) {
		Singleton<GameController>.Instance.pauseManager.SetInteractable( false );
		comboButtonState = Singleton<GameController>.Instance.redTapController.comboButton.buttonTransform.gameObject.activeInHierarchy;
		if ( type == MiniGame.cage ) {
			cageStepGO.SetActive( true );
			cageScale.PlayForward();
			Singleton<GameController>.Instance.PauseGame( true );
			Singleton<GameController>.Instance.redTapController.SetAttackButtonState( false );
			Singleton<GameController>.Instance.redTapController.SetComboButtonState( false );
			Singleton<GameController>.Instance.redTapController.jump.onClick.AddListener( CageMiniGameClicked );
			Singleton<MiniGamesManager>.Instance.SetWaitingForInput( true, 0.5f );
		} else if ( type == MiniGame.tesla ) {
			teslaStepGO.SetActive( true );
			teslaScale.PlayForward();
			Singleton<GameController>.Instance.redTapController.SetJumpButtonState( false );
			Singleton<GameController>.Instance.redTapController.SetComboButtonState( false );
			StartCoroutine( IE_TeslaMiniGame() );
			Singleton<MiniGamesManager>.Instance.SetWaitingForInput( true, 0.5f );
			Singleton<MiniGamesManager>.Instance.SetForceUpdate( true );
		} else if ( type == MiniGame.freeze ) {
			freezeStepGO.SetActive( true );
			freezeScale.PlayForward();
			Singleton<GameController>.Instance.PauseGame( true );
			Singleton<GameController>.Instance.redTapController.SetJumpButtonState( false );
			Singleton<GameController>.Instance.redTapController.SetComboButtonState( false );
			Singleton<GameController>.Instance.redTapController.SetAttackButtonState( false );
			Singleton<MiniGamesManager>.Instance.SetWaitingForInput( true, 0.5f );
			Singleton<MiniGamesManager>.Instance.SetForceUpdate( true );
			StartCoroutine( IE_FreezeMiniGame() );
		}
	}

	/// <summary>
	/// Polls at each frame end until MiniGamesManager no longer waits for input. It then restores
	/// the buttons, unpauses, saves the flag, and shrinks the panel 1.5 seconds later.
	/// </summary>
	private IEnumerator IE_FreezeMiniGame() {
		WaitForEndOfFrame wait = new WaitForEndOfFrame();
		while ( Singleton<MiniGamesManager>.Instance.WaitingForInput ) {
			yield return wait;
		}
		Singleton<MiniGamesManager>.Instance.HideFader();
		Singleton<GameController>.Instance.redTapController.SetJumpButtonState( true );
		Singleton<GameController>.Instance.redTapController.SetComboButtonState( comboButtonState );
		Singleton<GameController>.Instance.redTapController.SetAttackButtonState( true );
		Singleton<GameController>.Instance.pauseManager.SetInteractable( true );
		Singleton<GameController>.Instance.PauseGame( false );
		sd.freezeTutorialShowed = true;
		Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
		Singleton<GameSettings>.Instance.SaveAll();
		yield return new WaitForSeconds( 1.5f );
		freezeScale.PlayReverse();
	}

	/// <summary>
	/// Removes itself so only one jump press ends the cage tutorial; the panel shrinks after a
	/// 1.5-second tween delay.
	/// </summary>
	private void CageMiniGameClicked() {
		Singleton<GameController>.Instance.redTapController.jump.onClick.RemoveListener( CageMiniGameClicked );
		Singleton<GameController>.Instance.redTapController.SetAttackButtonState( true );
		Singleton<GameController>.Instance.redTapController.SetComboButtonState( comboButtonState );
		Singleton<MiniGamesManager>.Instance.HideFader();
		Singleton<GameController>.Instance.pauseManager.SetInteractable( true );
		cageScale.delay = 1.5f;
		cageScale.PlayReverse();
		Singleton<GameController>.Instance.PauseGame( false );
		sd.cageTutorialShowed = true;
		Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
		Singleton<GameSettings>.Instance.SaveAll();
	}

	/// <summary>
	/// Pauses one frame after starting, then polls each frame end until the mini-game is no longer
	/// active before unpausing and saving the flag.
	/// </summary>
	private IEnumerator IE_TeslaMiniGame() {
		WaitForEndOfFrame wait = new WaitForEndOfFrame();
		yield return wait;

		Singleton<GameController>.Instance.PauseGame( true );
		while ( Singleton<MiniGamesManager>.Instance.IsActive ) {
			yield return wait;
		}
		Singleton<GameController>.Instance.PauseGame( false );
		Singleton<MiniGamesManager>.Instance.SetForceUpdate( false );

		Singleton<MiniGamesManager>.Instance.HideFader();
		Singleton<GameController>.Instance.redTapController.SetJumpButtonState( true );
		Singleton<GameController>.Instance.redTapController.SetComboButtonState( comboButtonState );
		Singleton<GameController>.Instance.pauseManager.SetInteractable( true );

		teslaScale.delay = 1.5f;
		teslaScale.PlayReverse();
		sd.teslaTutorialShowed = true;
		Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
		Singleton<GameSettings>.Instance.SaveAll();
	}

	#endregion
	#endregion

	#region Methods

	/// <summary>
	/// Reports the chest step complete and lets UpdateMenuStateChestStep close the step on its next
	/// check.
	/// </summary>
	private void OpenChest() {
		StartCoroutine( Singleton<DatabaseHandler>.Instance.IE_RequestCompleteTutorialState( TutorialState.MenuChest ) );
		isChestOpened = true;
	}

	/// <summary>
	/// Removes itself after the first tap so the first tournament step is reported only once.
	/// </summary>
	private void Area1CellClicked() {
		a1Cell1.onClick.RemoveListener( Area1CellClicked );
		StartCoroutine( Singleton<DatabaseHandler>.Instance.IE_RequestCompleteTutorialState( TutorialState.MenuTourney1 ) );
	}

	/// <summary>
	/// Closes the area-won overlay, reports MenuTourneyWon, and starts the consumables step.
	/// </summary>
	public void AreaWonClicked() {
		tourneyWinScale.PlayReverse();
		Singleton<UIMenuBar>.Instance.SetButtonsInteractable( true );
		Singleton<CurrencyBar>.Instance.SetVisibility( true );
		Singleton<UIMenuBar>.Instance.SetButtonsInteractable( true );
		Singleton<UIMenuBar>.Instance.Show();
		RestoreParent( canvasMenu );
		StartCoroutine( Singleton<DatabaseHandler>.Instance.IE_RequestCompleteTutorialState( TutorialState.MenuTourneyWon ) );
		StartCoroutine( SetTutorialMenuState( MenuTutorialState.consumablesStep ) );
	}

	/// <summary>
	/// Closes the next-area overlay, reports MenuNextArea, and starts the reward chest step.
	/// </summary>
	public void NextAreaClicked() {
		mapScroll.enabled = true;
		faderAlpha.PlayReverse();
		faderImage.raycastTarget = false;
		nextAreaScale.PlayReverse();
		Singleton<UIMenuBar>.Instance.SetButtonsInteractable( true );
		Singleton<CurrencyBar>.Instance.SetVisibility( true );
		Singleton<UIMenuBar>.Instance.SetButtonsInteractable( true );
		Singleton<UIMenuBar>.Instance.Show();
		RestoreParent( canvasMenu );
		isActive = false;
		StartCoroutine( Singleton<DatabaseHandler>.Instance.IE_RequestCompleteTutorialState( TutorialState.MenuNextArea ) );
		StartCoroutine( SetTutorialMenuState( MenuTutorialState.rewardAreaChest ) );
	}
	
	/// <summary>
	/// Moves the upgrade highlight from the unit list to the upgrade screen, and invokes the unit's
	/// own upgrade button so that the real screen opens behind the tutorial.
	/// </summary>
	public void UpgradeClicked() {
		upgradeStepGO.SetActive( false );
		upgradeScale.PlayReverse();
		SetRenderQueueState( upgradeMaterial, false );
		SetRenderQueueState( upgradeScreenMaterial, true );
		Singleton<UIScreenController>.Instance.GetScreen<UnitSelectionScreen>( UIScreenType.UnitSelection ).scrollRect.enabled = true;
		Singleton<UIScreenController>.Instance.GetScreen<UnitSelectionScreen>( UIScreenType.UnitSelection ).upgradeableUnit.upgradeButton.onClick.Invoke();
		Singleton<CurrencyBar>.Instance.SetBackButtonVisibility( false );
		upgradeScreenStepGO.SetActive( true );
		upgradeScreenStepTextGO.SetActive( true );
		upgradeScreenClickAnimation.Play();
	}

	/// <summary>
	/// Ends the upgrade tutorial: the fader goes back to z 0 and the overlay is undone, then the
	/// upgrade screen buys with coins.
	/// </summary>
	public void UpgradeScreenBuyClicked() {
		Vector3 localPos = fader.transform.localPosition;
		localPos.z = 0;
		fader.transform.localPosition = localPos;

		faderAlpha.PlayReverse();
		faderImage.raycastTarget = false;
		Singleton<CurrencyBar>.Instance.SetVisibility( true );
		Singleton<CurrencyBar>.Instance.SetBackButtonVisibility( true );
		upgradeScreenStepGO.SetActive( false );
		upgradeScreenScale.PlayReverse();
		RestoreParent( canvasMenu );
		SetRenderQueueState( upgradeScreenMaterial, false );
		Singleton<UIScreenController>.Instance.GetScreen<UpgradeScreen>( UIScreenType.UpgradeScreen ).UpgradeWithCoins();
		isActive = false;
	}

	/// <summary>
	/// Called from the combo button listener and from the fight check; turns jump and attack back
	/// on after the combo prompt.
	/// </summary>
	public void ComboClicked() {
		comboStepGO.SetActive( false );
		comboScale.PlayReverse();
		Singleton<GameController>.Instance.redTapController.SetJumpButtonState( true );
		Singleton<GameController>.Instance.redTapController.SetAttackButtonState( true );
	}

	/// <summary>
	/// Closes the challenge overlay, then opens challenges through the menu bar as a normal tap
	/// would.
	/// </summary>
	public void ChallengeClicked() {
		faderAlpha.PlayReverse();
		faderImage.raycastTarget = false;
		Singleton<UIMenuBar>.Instance.SetButtonsInteractable( true );
		Singleton<CurrencyBar>.Instance.SetVisibility( true );
		isActive = false;
		ResetRenderQueues();
		challengeStepGO.SetActive( false );
		challengeScale.PlayReverse();
		Singleton<UIMenuBar>.Instance.OnChallengesClicked();
	}

	/// <summary>
	/// Closes the multiplayer overlay, then opens multiplayer through the menu bar.
	/// </summary>
	public void MultiplayerClicked() {
		faderAlpha.PlayReverse();
		faderImage.raycastTarget = false;
		Singleton<UIMenuBar>.Instance.SetButtonsInteractable( true );
		Singleton<CurrencyBar>.Instance.SetVisibility( true );
		isActive = false;
		ResetRenderQueues();
		multiplayerStepGO.SetActive( false );
		multiplayerScale.PlayReverse();
		Singleton<UIMenuBar>.Instance.OnMultiplayerClicked();
	}

	/// <summary>
	/// Selects area 1 and opens its consumables popup, with ConsumablesClosed as the popup's
	/// callback to continue the tutorial.
	/// </summary>
	public void ConsumablesClicked() {
		Singleton<GameSettings>.Instance.SelectArea( 1 );
		Singleton<PopupManager>.Instance.ShowConsumablesPopup( 1, ConsumablesClosed );
		Singleton<UIMenuBar>.Instance.SetButtonsInteractable( true );
		Singleton<CurrencyBar>.Instance.SetVisibility( true );
		consumablesStepGO.SetActive( false );
		Singleton<UIMenuBar>.Instance.SetButtonsInteractable( true );
		Singleton<UIMenuBar>.Instance.Show();
		RestoreParent( canvasMenu );
	}

	/// <summary>
	/// Consumables popup callback; starts the next-area step.
	/// </summary>
	public void ConsumablesClosed() {
		StartCoroutine( SetTutorialMenuState( MenuTutorialState.nextAreaStep ) );
	}

	/// <summary>
	/// Closes the defeated-area overlay and gives the currency bar and menu bar back to the player.
	/// </summary>
	public void AreaDefeatedClicked() {
		faderAlpha.PlayReverse();
		faderImage.raycastTarget = false;
		areaDefeatedScale.PlayReverse();
		Singleton<CurrencyBar>.Instance.SetVisibility( true );
		Singleton<CurrencyBar>.Instance.SetBackButtonVisibility( true );
		Singleton<UIMenuBar>.Instance.SetButtonsInteractable( true );
		Singleton<UIMenuBar>.Instance.Show();
		RestoreParent( canvasMenu );
		isActive = false;
	}

	/// <summary>
	/// Closes the reward overlay, triggers area 1's reward chest as if it had been tapped, and
	/// reports MenuRewardArea.
	/// </summary>
	public void RewardAreaClicked() {
		rewardAreaStepGO.SetActive( false );
		rewardAreaScale.PlayReverse();
		faderAlpha.PlayReverse();
		faderImage.raycastTarget = false;
		mapScroll.enabled = true;
		Singleton<UIMenuBar>.Instance.SetButtonsInteractable( true );
		Singleton<CurrencyBar>.Instance.SetVisibility( true );
		Singleton<UIMenuBar>.Instance.SetButtonsInteractable( true );
		Singleton<UIMenuBar>.Instance.Show();
		RestoreParent( canvasMenu );
		isActive = false;
		ResetRenderQueues();
		( Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap ).areas[ 1 ].OnAreaGenerateRewardChestClicked();
		StartCoroutine( Singleton<DatabaseHandler>.Instance.IE_RequestCompleteTutorialState( TutorialState.MenuRewardArea ) );
	}

	/// <summary>
	/// Closes the boss overlay and forwards the tap to the same boss cell that UpdateBossTutorial
	/// chose.
	/// </summary>
	public void BossClicked() {
		bossStepGO.SetActive( false );
		faderAlpha.PlayReverse();
		faderImage.raycastTarget = false;
		Singleton<UIMenuBar>.Instance.SetButtonsInteractable( true );
		Singleton<CurrencyBar>.Instance.SetVisibility( true );
		Singleton<UIMenuBar>.Instance.Show();
		RestoreParent( canvasMenu );
		isActive = false;
		ResetRenderQueues();
		UIWorldMap screen = Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap;
		if ( screen.areas[ 1 ].IsBossPlayable ) {
			screen.areas[ 1 ].OnAreaBossCellClicked();
		} else {
			screen.areas[ 2 ].OnAreaBossCellClicked();
		}
	}

	/// <summary>
	/// Closes the leaderboard overlay, then opens the score leaderboard through the menu bar.
	/// </summary>
	public void LeaderboardClicked() {
		leaderboardStepGO.SetActive( false );
		faderAlpha.PlayReverse();
		faderImage.raycastTarget = false;
		Singleton<UIMenuBar>.Instance.SetButtonsInteractable( true );
		Singleton<CurrencyBar>.Instance.SetVisibility( true );
		isActive = false;
		ResetRenderQueues();
		Singleton<UIMenuBar>.Instance.OnScoreLeaderboardClicked();
	}

	#endregion

	#region StaticMethods

	/// <summary>
	/// Drops every step highlight group back to queue 3000. The upgrade, upgrade screen and combo
	/// groups are not covered here; their own handlers lower them.
	/// </summary>
	private void ResetRenderQueues() {
		SetRenderQueueState( freeChestMaterial, false );
		SetRenderQueueState( tourney1Images, false );
		SetRenderQueueState( tourney1Texts, false );
		SetRenderQueueState( tourney1Particles, false );
		SetRenderQueueState( tourney2Images, false );
		SetRenderQueueState( tourney2Texts, false );
		SetRenderQueueState( tourney2Particles, false );
		SetRenderQueueState( tourneyWinImages, false );
		SetRenderQueueState( tourneyWinTexts, false );
		SetRenderQueueState( consumablesImages, false );
		SetRenderQueueState( consumablesTexts, false );
		SetRenderQueueState( consumablesParticles, false );
		SetRenderQueueState( rewardAreaImages, false );
		SetRenderQueueState( rewardAreaTexts, false );
		SetRenderQueueState( rewardAreaParticles, false );
		SetRenderQueueState( bossMaterial, false );
		SetRenderQueueState( bossMaterial2, false );
		SetRenderQueueState( leaderboardMaterial, false );
		SetRenderQueueState( challengeMaterial, false );
		SetRenderQueueState( multiplayerMaterial, false );
	}

	private void ClearMaterial( Image[] images ) {
		for ( int i = 0; i < images.Length; i++ ) {
			images[ i ].material = null;
		}
	}

	/// <summary>
	/// Also runs when Start destroys the object, so no group covered by ResetRenderQueues stays at
	/// queue 4000.
	/// </summary>
	void OnDestroy() {
		ResetRenderQueues();
	}

	/// <summary>
	/// pop true sets queue 4000 and false sets 3000; a null material is ignored.
	/// </summary>
	private void SetRenderQueueState( Material mat, bool pop = false ) {
		int renderqueue = pop ? 4000 : 3000;
		if ( mat != null ) {
			mat.renderQueue = renderqueue;
		}
	}

	/// <summary>
	/// Skips images without a material; a null array is ignored.
	/// </summary>
	private void SetRenderQueueState( Image[] images, bool pop = false ) {
		int renderqueue = pop ? 4000 : 3000;
		if ( images != null ) {
			for ( int i = 0; i < images.Length; i++ ) {
				if ( images[ i ].material != null ) {
					images[ i ].material.renderQueue = renderqueue;
				}
			}
		}
	}

	/// <summary>
	/// Each text's material queue is set; a null array is ignored.
	/// </summary>
	private void SetRenderQueueState( Text[] texts, bool pop = false ) {
		int renderqueue = pop ? 4000 : 3000;
		if ( texts != null ) {
			for ( int i = 0; i < texts.Length; i++ ) {
				texts[ i ].material.renderQueue = renderqueue;
			}
		}
	}

	/// <summary>
	/// A null particle system is ignored.
	/// </summary>
	private void SetRenderQueueState( UIParticleSystem particles, bool pop = false ) {
		int renderqueue = pop ? 4000 : 3000;
		if ( particles != null ) {
			particles.material.renderQueue = renderqueue;
		}
	}

	/// <summary>
	/// Moves the tutorial under the given canvas (screens while an overlay covers a screen, menu
	/// when it is handed back) and resets its scale to one before SetRect adjusts myRect.
	/// </summary>
	void RestoreParent( Transform canvas ) {
		transform.SetParent( canvas );
		transform.localScale = Vector3.one;
		Functions.SetRect( myRect );
	}
	#endregion
}
