/*
 * Drives the main menu and in-game flow by subscribing handlers on the message bus in Start.
 * Button presses are matched by the pressed object's name, and the au.game flags (paused, tiles
 * disabled, selecting, CPU turn) are changed only by their own events such as PauseTimer or
 * DisableTiles. StartNewGameFromMenu sets up players and slides the menu away, and each
 * PrepareNewRound counts the round and runs the theme shuffle. PlayerWin plays a star animation
 * and adds a win; below three wins it starts a new round, at three it shows the game-over window
 * and may unlock the next opponent, which ExitToMainMenu then reveals by reopening the opponent
 * list.
 */
using System;
using System.Linq;
using LorleLia;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class MainSceneController : SceneController
{
	public GameObject		mainMenu;
	public GameObject		hotseat;
	public GameObject		background;
	/// <summary>
	/// Star image that flies to the round winner; it is hidden by alpha after the flight and made
	/// visible again in the PrepareNewRound handler.
	/// </summary>
	public GameObject		winStar;
	public ParticleSystem	starBurst;
	public Image			winnerImage;
	public Text				winnerText;

	public Text				themeTextBoard;
	public Image			themeImage;
	public Text				themeLabel;
	public CanvasGroup		startRoundButton;

	[Space(10f)]
	public Player[] players;
	/// <summary>
	/// Active only in single games, where its avatar is taken from the selected opponent.
	/// </summary>
	public Player cpuPlayer;

	/// <summary>
	/// Ordered by level: entries at index up to au.save.levelIndex are unlocked, and a win is
	/// matched against this order to decide whether the level advances.
	/// </summary>
	public OpponentListing[] opponents;
	public Text				opponentWindowTitle;
	public Image			opponentWindowImage;
	public Text				opponentWindowDesc;
	public Button			opponentWindowStartButton;
	public AuroraButton		opponentWindowWikiButton;
	public RectTransform	scrollView;
	public RectTransform	content;

	void Start()
	{
		au.ui.Refresh (GameObject.Find ("UI"));
		au.ui.HideFader (au.config.SceneFadeInterval);
		// Game panel starts fully transparent; the start transition fades it in.
		hotseat.GetComponent<CanvasGroup> ().alpha = 0f;

		// Runs for every button alongside the name-filtered handlers below, so each press logs and
		// plays the click sound once.
		au.bus.Receive<ButtonPressedEvent>().Subscribe(evt => {
			Debug.Log("button: " + evt.button.name);
			au.sound.PlaySound("button_press");
		});

		// ============================================================
		// Hint button
		// ============================================================
		au.bus.Receive<ButtonPressedEvent>()
			.Where(evt => evt.button.name == "ButtonHint")
			.Subscribe(evt => {
				au.bus.Publish(new HintEvent());
		});

		// ============================================================
		// SINGLE PLAYER
		// ============================================================
		au.bus.Receive<ButtonPressedEvent>()
			.Where(evt => evt.button.name == "ButtonSingle")
			.Subscribe(evt => {

				// initialize opponents
				for(int i = 0; i < opponents.Length; i++)
				{
					// Example: levelIndex 2 unlocks entries 0 to 2; the rest keep their cover
					// picture and cannot be selected.
					if(i <= au.save.levelIndex)
					{
						opponents[i].whoPicture.gameObject.SetActive(false);
						opponents[i].selectButton.interactable = true;
					} else
					{
						opponents[i].whoPicture.gameObject.SetActive(true);
						opponents[i].selectButton.interactable = false;
					}
				}

				// levelIndex must be a valid index here; the win handler never raises it past
				// opponents.Count() - 1.
				OpponentListing op = opponents[au.save.levelIndex];
				// Target y for the list content, from half the view height, the content height and
				// the entry's y; e.g. view 400, content 1000, entry at -300 gives -200 + 1000 +
				// 300 = 1100.
				float offset = -scrollView.rect.height / 2 + content.rect.height - op.GetComponent<RectTransform>().anchoredPosition.y;

				// animate opponent entry
				if(au.game.isNextLevel)
				{
					// Cleared at once so the reveal plays a single time per unlock.
					au.game.isNextLevel = false;
					// The cover is forced visible and opaque so the fade below reveals the newly
					// unlocked opponent.
					op.whoPicture.gameObject.SetActive(true);
					op.whoPicture.color = new Color(1f,1f,1f,1f);

					Sequence seq = DOTween.Sequence();
					seq.AppendInterval(.4f);
					seq.Append(content.DOAnchorPosY(offset, .5f).SetEase(Ease.OutBack));
					seq.AppendInterval(.2f);
					seq.AppendCallback(() => {
						au.sound.PlaySound("show_opponent");
					});
					seq.AppendInterval(.5f);
					// Join starts the punch together with the preceding 0.5 s interval, so it
					// plays during that wait rather than after it.
					seq.Join(op.whoPicture.transform.DOPunchScale(Vector3.one * .2f, .3f, 10, 1f).SetEase(Ease.OutBack));
					seq.Append(op.whoPicture.DOFade(0f, .8f));
					seq.Play();
				} else
				{
					content.DOAnchorPosY(offset, .5f).SetEase(Ease.OutBack);
				}

				au.ui.OpenWindow("WindowOpponents");
			});

		au.bus.Receive<ButtonPressedEvent>()
			.Where(evt => evt.button.name == "ButtonStartSingle")
			.Subscribe(evt => {
				Debug.Log("single started");
				// Single play is one human seat plus cpuPlayer.
				StartNewGameFromMenu(1);
			});

		// ============================================================
		// HOTSEAT GAMES
		// ============================================================
		au.bus.Receive<ButtonPressedEvent>()
		      .Where(evt => evt.button.name == "ButtonHotseat")
		      .Subscribe(evt => {
					au.ui.OpenWindow("WindowSelectPlayers");
		      });

		au.bus.Receive<ButtonPressedEvent>()
			  .Where(evt => evt.button.name == "ButtonPlayers2")
			  .Subscribe(evt => {
					StartNewGameFromMenu(2);
				});

		au.bus.Receive<ButtonPressedEvent>()
			  .Where(evt => evt.button.name == "ButtonPlayers3")
			  .Subscribe(evt => {
					StartNewGameFromMenu(3);
				});
				
		au.bus.Receive<ButtonPressedEvent>()
			  .Where(evt => evt.button.name == "ButtonPlayers4")
			  .Subscribe(evt => {
					StartNewGameFromMenu(4);
				});

		au.bus.Receive<ButtonPressedEvent>()
			  .Where(evt => evt.button.name == "ButtonNewGame")
			  .Subscribe(evt => {
				au.bus.Publish(new PrepareNewGame());
			  });
			  
		// exit to main menu
		au.bus.Receive<ButtonPressedEvent>()
			.Where(evt => evt.button.name == "ButtonExit")
			.Subscribe(evt => {
				ExitToMainMenu();


			});

		// PAUSE
		au.bus.Receive<ButtonPressedEvent>()
			.Where(evt => evt.button.name == "ButtonPause")
			.Subscribe(evt => {
				// Ignored while tiles are being selected, so a selection cannot be cut off by the
				// pause window.
				if(au.game.isSelectingTiles)
					return;

				// Toggle: opens the pause only when no window is open, and closes only when the
				// open window is the pause window; any other window makes the press do nothing.
				if(au.ui.openedWindow == null)
				{
					au.ui.OpenWindow("WindowPause");
					au.bus.Publish(new DisableTiles());
					au.bus.Publish(new PauseTimer());
				}
				else if(au.ui.openedWindow.name == "WindowPause")
				{
					au.ui.CloseWindow();
					au.bus.Publish(new EnableTiles());
					au.bus.Publish(new ResumeTimer());
				}


			});

		au.bus.Receive<ButtonPressedEvent>()
			.Where(evt => evt.button.name == "ButtonResume")
			.Subscribe(evt => {
				// Unlike the pause toggle, this handler closes no window itself; it only
				// re-enables tiles and resumes the timer.
				au.bus.Publish(new EnableTiles());
				au.bus.Publish(new ResumeTimer());
			});

		au.bus.Receive<ButtonPressedEvent>()
			.Where(evt => evt.button.name == "ButtonStartRound")
			.Subscribe(evt => {
				au.bus.Publish(new StartRound());

				// roundsPlayed is raised in PrepareNewRound, so 1 means this is the very first round
				// ever played, single or hotseat. The rules then open once, over a paused board.
				if(au.save.roundsPlayed == 1)
				{
					au.ui.OpenWindow("WindowRules");
					au.bus.Publish(new PauseTimer());
					au.bus.Publish(new DisableTiles());
				}

				// The opinion window appears on the 12th and 30th rounds; its close callback
				// undoes the pause published here.
				if(au.save.roundsPlayed == 12 || au.save.roundsPlayed == 30)
				{
					au.ui.OpenWindow("WindowOpinion", false, () => {
						au.bus.Publish(new EnableTiles());
						au.bus.Publish(new ResumeTimer());
					});
					au.bus.Publish(new PauseTimer());
					au.bus.Publish(new DisableTiles());
				}
			});


		// PAUSE TIMER
		au.bus.Receive<PauseTimer>().Subscribe(evt => {
			// These flags are written only by these handlers, so publishing the events is how
			// pause, tile and turn state is changed.
			au.game.isPaused = true;

		});
		// RESUME TIMER
		au.bus.Receive<ResumeTimer>().Subscribe(evt => {
			au.game.isPaused = false;
			// Resuming during the CPU's turn keeps tiles disabled, so leaving a window does not
			// open the board while the CPU moves.
			if(au.game.isCPUTurn)
				au.game.isTilesDisabled = true;
		
		});
		// DISABLE TILES
		au.bus.Receive<DisableTiles>().Subscribe(evt => {
			au.game.isTilesDisabled = true;
		});
		// ENABLE TILES
		au.bus.Receive<EnableTiles>().Subscribe(evt => {
			au.game.isTilesDisabled = false;
		});
		au.bus.Receive<SelectionStarted>().Subscribe(evt => {
			au.game.isSelectingTiles = true;
		});
		au.bus.Receive<SelectionEnded>().Subscribe(evt => {
			au.game.isSelectingTiles = false;
		});
		au.bus.Receive<CPUTurnStarted>().Subscribe(evt => {
			au.game.isCPUTurn = true;
		});
		au.bus.Receive<CPUTurnEnded>().Subscribe(evt => {
			au.game.isCPUTurn = false;
		});

		au.bus.Receive<PurchaseSuccessEvent>().Subscribe(evt => {
			au.ui.ShowMessage(au.loc.Translate("message_thank_you_title"), au.loc.Translate("message_thank_you_text"));
		});

		au.bus.Receive<PrepareNewRound>().Subscribe(evt => {
			// The board stays frozen while the theme shuffle plays.
			au.bus.Publish(new PauseTimer());
			au.bus.Publish(new DisableTiles());

			// prepare theme
			au.save.roundsPlayed++;

			// After au.game.pauseOnTurn seconds the star is made opaque again, undoing the alpha 0
			// set at the end of the win animation, and the shuffle starts.
			Observable.Timer(TimeSpan.FromSeconds(au.game.pauseOnTurn)).Subscribe(_ => {
				winStar.GetComponent<Image>().color = new Color(1f, 1f, 1f);
				ShuffleTheme();
			});
		});

		// PLAYER WINS
		au.bus.Receive<PlayerWin>().Subscribe(evt => {
			au.bus.Publish(new PauseTimer());
			au.bus.Publish(new DisableTiles());
			au.bus.Publish(new DeactivatePlayers());
			au.ui.DisableInput();
			// Publishes a hint with highlight set, while tiles, timer, players and input are all
			// shut off during the animation.
			au.bus.Publish(new HintEvent() { highlight = true });

			evt.player.GetComponent<CanvasGroup>().DOFade(1f, .5f);

			// Raised before it indexes starImages, so after the third win that array needs an
			// entry at index 3.
			evt.player.wins++;

			// Start position kept so the star can be put back once its flight ends.
			Vector3 starPos = winStar.transform.position;

			Sequence seq = DOTween.Sequence();
			seq.AppendInterval(.4f);
			seq.AppendCallback(() => {
				au.sound.PlaySound("star_fly");
			});
			// The star first flies to the camera's position, growing and wobbling at the same
			// time.
			seq.Append(winStar.transform.DOMove(Camera.main.transform.position, .7f).SetEase(Ease.OutBack));
			seq.Join(winStar.transform.DOPunchRotation(new Vector3(0f, 0f, 40f), .7f, 10, 1f));
			seq.Join(winStar.transform.DOScale(Vector3.one * 1.8f, .7f));
			seq.AppendCallback(() => {
				starBurst.Play();
				Camera.main.DOShakePosition(.7f, 16f, 15, 90, true);
			});
			seq.Append(winStar.transform.DOPunchScale(Vector3.one * .5f, .4f, 10, 1f));
			seq.AppendInterval(.3f);
			// Joined after the 0.3 s interval, so the container growth and the star's flight to it
			// both begin with that interval.
			seq.Join(evt.player.starsContainer.transform.DOScale(Vector3.one * 1.5f, 1f).SetEase(Ease.InExpo));
			seq.Join(winStar.transform.DOMove(evt.player.starsContainer.transform.position, 1f).SetEase(Ease.InExpo));
			seq.Join(winStar.transform.DOScale(Vector3.one * 0.8f, 1f).SetEase(Ease.InExpo));
			seq.AppendCallback(() => {
				// Star reset: hidden by alpha, returned to its saved position and scale, and the
				// container scale restored.
				winStar.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
				starBurst.Stop();
				evt.player.starsContainer.transform.DOPunchScale(Vector3.one * .1f, 1f);
				evt.player.starsContainer.transform.localScale = Vector3.one;
				winStar.transform.position = starPos;
				winStar.transform.localScale = Vector3.one;
				evt.player.starsContainer.GetComponent<Image>().sprite = evt.player.starImages[evt.player.wins];

				// Fewer than three wins: input returns and a new round is prepared after 1.5 s.
				if(evt.player.wins < 3)
				{
					au.sound.PlaySound("player_win_round");
					Camera.main.DOShakePosition(.4f, 5f, 10, 90);
					Observable.Timer(TimeSpan.FromSeconds(1.5f)).Subscribe(_ => {
						au.ui.EnableInput();
						au.bus.Publish(new PrepareNewRound());
					});
				} else
				{
					// game is won
					au.sound.PlaySound("player_win_game");
					winnerImage.sprite = evt.player.avatarImage.sprite;
					winnerText.text = au.loc.Translate("stat_words_found") + ": " + evt.player.wordsFound + "\n" +
						au.loc.Translate("stat_total_letters") + ": " + evt.player.totalLetters + "\n" +
						au.loc.Translate("stat_hints") + ": " + evt.player.hints;

					// check if player defeated opponent to progress lvl
					int idx = 0;
					// Index of the selected opponent in the list; it stays 0 when no entry
					// matches.
					for(int i = 0; i < opponents.Length; i++)
					{
						if(opponents[i] == au.game.selectedOpponent)
						{
							idx = i;
							break;
						}
					}

					// Advances only in a single game won by the human against the newest unlocked
					// opponent, and never past the last entry; e.g. with 5 opponents and
					// levelIndex 4 nothing changes.
					if(au.game.gameType == GameType.Single && evt.player != cpuPlayer && au.save.levelIndex == idx && au.save.levelIndex < opponents.Count() - 1)
					{
						au.save.levelIndex++;
						au.game.isNextLevel = true;
					}

					Observable.Timer(TimeSpan.FromSeconds(1.5f)).Subscribe(_ => {
						au.ui.EnableInput();
						au.ui.OpenWindow("WindowGameOverHotseat");
					});

				}
			});
		});

		au.bus.Receive<ButtonPressedEvent>()
			.Where(evt => evt.button.name == "ButtonOpponent")
			.Subscribe(evt => {
				// The listing component sits on the pressed button's parent.
				au.game.selectedOpponent = evt.button.transform.parent.GetComponent<OpponentListing>();
				opponentWindowTitle.text = au.loc.Translate(au.game.selectedOpponent.langNameId);
				opponentWindowDesc.text = au.loc.Translate(au.game.selectedOpponent.langDescId);
				opponentWindowImage.sprite = au.game.selectedOpponent.picture.sprite;
				// The wiki link is itself a translated string, so each language can point
				// elsewhere.
				opponentWindowWikiButton.url = au.loc.Translate(au.game.selectedOpponent.langWikiId);

				// The start button is shown only for listings that belong to the opponents array.
				if(!opponents.Contains(au.game.selectedOpponent))
				{
					opponentWindowStartButton.gameObject.SetActive(false);
				} else
				{
					opponentWindowStartButton.gameObject.SetActive(true);
				}
					
				au.ui.OpenWindow("WindowOpponentDetails");
			});
	}

	// ============================================================
	// THEME SHUFFLE
	// ============================================================
	void ShuffleTheme()
	{
		// Range excludes the upper bound, so any list index can come up; the very first round
		// always uses theme 0, and the chosen index is published before the animation shows it.
		int themeIndex = UnityEngine.Random.Range(0, au.game.currentLangWordList.lists.Count);
		if(au.save.roundsPlayed == 1)
			themeIndex = 0;
		Debug.Log("themeindex " + themeIndex);
		au.bus.Publish(new ThemeShuffled{ index = themeIndex });

		// The animation always starts from the first list.
		themeLabel.text = au.game.currentLangWordList.lists[0].locName;
		themeImage.sprite = au.game.currentLangWordList.lists[0].sprite;

		// hide start button
		startRoundButton.alpha = 0f;
		startRoundButton.interactable = false;

		// Ten steps with each wait 1.3 times the last: 0.05, 0.065, 0.0845 s and so on, about 2.13
		// s in total.
		int loops = 10;
		float interval = .05f;
		au.ui.OpenWindow("WindowShuffle");

		Sequence seq = DOTween.Sequence();
		for(int i = 0; i < loops; i++)
		{
			// Copy of the loop counter, so each callback sees its own step number.
			int index = i;
			seq.AppendInterval(interval).AppendCallback(() => {
				au.sound.PlaySound("shuffle");
				// Only the last step shows the chosen theme, on the board text as well, and the
				// start button appears one second later.
				if(index == loops - 1)
				{
					themeTextBoard.text = themeLabel.text = au.game.currentLangWordList.lists[themeIndex].locName;
					themeImage.sprite = au.game.currentLangWordList.lists[themeIndex].sprite;
					Observable.Timer(TimeSpan.FromSeconds(1f)).Subscribe(_ => {
						startRoundButton.transform.localScale = Vector3.one * 1.1f;
						startRoundButton.transform.DOScale(Vector3.one, .2f).SetEase(Ease.OutBounce);
						startRoundButton.DOFade(1f, .2f);
						startRoundButton.interactable = true;
						au.sound.PlaySound("window_open");
					});
				} else
				{
					// Earlier steps cycle through the lists by modulo; with 3 lists they show 0,
					// 1, 2, 0 and so on.
					themeLabel.text = au.game.currentLangWordList.lists[index % au.game.currentLangWordList.lists.Count].locName;
					themeImage.sprite = au.game.currentLangWordList.lists[index % au.game.currentLangWordList.lists.Count].sprite;
				}

			});
			interval *= 1.3f;
		}
	}

	// ============================================================
	// START NEW GAME
	// ============================================================
	void StartNewGameFromMenu(int playerCount)
	{
		// Moved to the end of its siblings so the flying star is drawn above the other UI.
		winStar.transform.SetAsLastSibling();

		// make sure the right number of players is active
		for(int i = 0; i < players.Count(); i++)
		{
			// Stats are reset for every seat, including seats left inactive.
			players[i].hints = 0;
			players[i].wordsFound = 0;
			players[i].totalLetters = 0;
			if(i >= playerCount)
				players[i].gameObject.SetActive(false);
			else
				players[i].gameObject.SetActive(true);			
		}

		if(playerCount == 1)
		{
			au.game.gameType = GameType.Single;
			cpuPlayer.gameObject.SetActive(true);
			au.save.singleGamesPlayed++;

			// Single play needs au.game.selectedOpponent, which is set when an opponent entry is
			// pressed.
			cpuPlayer.avatarImage.sprite = au.game.selectedOpponent.picture.sprite;
			au.bus.Publish(new SingleStartedEvent());
		} else
		{
			au.game.gameType = GameType.Hotseat;
			cpuPlayer.gameObject.SetActive(false);
			au.save.hotseatGamesPlayed++;
			au.bus.Publish(new HotseatStartedEvent());
		}
				
		// Input stays off for the whole slide; it returns pauseOnTurn + 0.1 s after the sequence
		// ends.
		au.ui.DisableInput();

		au.bus.Publish(new PrepareNewGame());


		au.sound.ChangePlaylist("ingame_playlist");
		Sequence seq = DOTween.Sequence();

		// animate transition from main menu to game
		seq.Append(mainMenu.transform.DOMoveY(768 + 256, 2f).SetEase(Ease.InOutExpo));
		seq.Join(mainMenu.GetComponent<CanvasGroup>().DOFade(0f, 1f));
		seq.Join(background.transform.DOMoveY(0f, 2f).SetEase(Ease.InOutExpo));
		seq.Join(hotseat.transform.DOMoveY(0f, 2f).SetEase(Ease.InOutExpo));
		seq.Join(hotseat.GetComponent<CanvasGroup>().DOFade(1f, 1f));

		seq.AppendInterval(1f);

		seq.AppendCallback(() => {
			Observable.Timer(TimeSpan.FromSeconds(au.game.pauseOnTurn + .1f)).Subscribe(_ => {
				au.ui.EnableInput();
			});
		});
	}

	// exit from game to main menu
	void ExitToMainMenu()
	{
		au.bus.Publish(new DeactivatePlayers());
		au.bus.Publish(new PauseTimer());
		au.bus.Publish(new DisableTiles());

		au.sound.ChangePlaylist("menu_playlist");
		au.game.gameType = GameType.MainMenu;

		Sequence seq = DOTween.Sequence();
		seq.Append(mainMenu.transform.DOMoveY(0f, 2f).SetEase(Ease.InOutExpo));
		seq.Join(mainMenu.GetComponent<CanvasGroup>().DOFade(1f, 1f));
		seq.Join(background.transform.DOMoveY(-260f, 2f).SetEase(Ease.InOutExpo));
		// Mirror of the start transition: the game panel goes down to y -1024 and the menu returns
		// to 0.
		seq.Join(hotseat.transform.DOMoveY(-768 - 256, 2f).SetEase(Ease.InOutExpo));
		seq.Join(hotseat.GetComponent<CanvasGroup>().DOFade(0f, 1f));

		if(au.game.isNextLevel)
		{
			// After the 2 s slide, a fake ButtonSingle press reopens the opponent list, where the
			// set isNextLevel flag plays the unlock reveal.
			Observable.Timer(TimeSpan.FromSeconds(2f)).Subscribe(_ => {
				au.bus.Publish(new ButtonPressedEvent() { button = GameObject.Find("ButtonSingle") });
			});
		}

	}
}
