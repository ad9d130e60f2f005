/*
 * Shows the player's level and XP progress in a HUD ring and a tooltip bubble, and keeps static
 * lookups for per-level XP thresholds, the level at which each card rarity unlocks, and a
 * pack-size multiplier. The static loaders must run before the static queries, because those
 * queries use the loaded list and dictionary without checking for null. Refresh reads the
 * account's level and XP, fills the texts, bar and star, and lists the cards that unlock at the
 * shown level. When the object is active, Refresh also starts RefreshLerp, which animates the ring
 * from the static last* values that every instance shares. The bubble opens and closes through a
 * three-state isActive field handled by OpenCloseBubble and Update, and the arrow buttons move
 * customLevel within 1 to 100.
 */
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.Cardulum;
using System.Collections;
using System.Collections.Generic;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.Player {
	//=====================================================================================
	//=====================================================================================
	public class PlayerLevel : MonoBehaviour {
		//=====================================================================================
		//=====================================================================================
		[SerializeField] GameObject playerLevelGroup	                                                = null;
		[SerializeField] Text level                                                                     = null;
		[SerializeField] Image ring		                                                                = null;
		[SerializeField] Image ringBack		                                                            = null;
		[SerializeField] Image icon                                                                     = null;
		[SerializeField] Button bubble                                                                  = null;
		[SerializeField] Text title		                                                                = null;
		[SerializeField] Text xpText	                                                                = null;
		[SerializeField] Scrollbar bar                                                                  = null;
		/// <summary>
		/// When true, the card list shows unlocks one level above the level being displayed.
		/// </summary>
		[SerializeField] bool showNextLevelUnlock                                                       = true;
		/// <summary>
		/// Slots are filled in order with matching card images, and any match past the last slot is
		/// dropped.
		/// </summary>
		public Image[] img                                                                              = null;
		[SerializeField] Text nextLevelUnlock                                                           = null;
		[SerializeField] Text nextLevelUnlockNothing                                                    = null;
		[SerializeField] LevelUpView levelUpView                                                        = null;
		[SerializeField] Image bubbleStar                                                               = null;
		[SerializeField] Text bubbleStarLabel                                                           = null;
		[SerializeField] Image bubbleStarLock                                                           = null;
		[SerializeField] Image bubbleStarCenter                                                         = null;
		[SerializeField] Text bubbleStarLabelCenter                                                     = null;
		[SerializeField] Image bubbleStarLockCenter                                                     = null;
		[SerializeField] Button leftButton                                                              = null;
		[SerializeField] Button rightButton                                                             = null;
		/// <summary>
		/// The level being browsed in the bubble, kept between 1 and 100. Refresh compares it with
		/// PlayerLevel + 1 to pick between completed, current, next and locked.
		/// </summary>
		int customLevel                                                                                 = 0;
		bool useCustomLevel                                                                             = false;
		/// <summary>
		/// 0 means the bubble is closed, 1 means it was opened or re-armed this frame, and 2 means
		/// it is open and waiting for a release to close it.
		/// </summary>
		int isActive                                                                                    = 0;
		[SerializeField] Material desaturateMaterial                                                    = null;
		/// <summary>
		/// These values are shared by every instance and hold the state the ring last animated to.
		/// RefreshLast shows them directly.
		/// </summary>
		public static int lastPlayerLevel                                                               = 0;
		public static int lastPlayerXP                                                                  = 0;
		public static int lastXpNeeded                                                                  = 0;
		public static int lastXpGiven                                                                   = 0;
		//-------------------------------------------------------------------------------------
		[System.NonSerialized]
		public static List<PlayerLevelData> playerLevelData                                             = null;
		[System.NonSerialized]
		static PlayerLevelMultiplierData playerLevelMultiplierData                                      = null;
		[System.NonSerialized]
		static Dictionary<CardRarityEnum, int> cardRarityUnlockLevel                                    = null;
		public static bool isRefreshLerp                                                                = false;

		//-------------------------------------------------------------------------------------
		public static void LoadPlayerLevelDatabase ()
		{
			// Must run before GetXpNeeded, GetPreviousXpNeeded or GetMaxPlayerLevel, which use the
			// list without a null check.
			PlayerLevel.playerLevelData = GameDataManager.GetListFromDatabase<PlayerLevelData> ("PlayerLevel");
		}
		
		//-------------------------------------------------------------------------------------
		static PlayerLevelData GetPlayerLevelData (int level = 0)
		{
			// A level of 0 stands for the current account level, so level 0 itself cannot be asked
			// for explicitly.
			if (level == 0) {
				level = Account.Instance.PlayerLevel;
			}
			
			// add 1 since current player level is one ahead of the 0 based list
			PlayerLevelData pLevelData = playerLevelData.Find (e => e.playerLevel.Equals(level + 1));
			// A missing row gives a default instance whose xpNeeded is 0.
			if (pLevelData == null) {
				return new PlayerLevelData ();
			}
			
			return pLevelData;
		}
		
		//-------------------------------------------------------------------------------------
		public static int GetPreviousXpNeeded (int level = 0)
		{
			if (level == 0) {
				level = Account.Instance.PlayerLevel;
			}
			
			// Looks up the row for the level itself rather than level + 1, which gives the
			// threshold already passed. It returns 0 when no such row exists.
			PlayerLevelData pLevelData = playerLevelData.Find (e => e.playerLevel.Equals(level));
			if (pLevelData != null) {
				return pLevelData.xpNeeded;
			}
			
			return 0;
		}
		
		//-------------------------------------------------------------------------------------
		public static int GetXpNeeded (int level = 0)
		{
			if (level == 0) {
				level = Account.Instance.PlayerLevel;
			}
			
			// For example, if row 6 has xpNeeded 1500 and row 5 has 1000, GetXpNeeded(5) is 500.
			// That makes Account.PlayerXP the XP earned inside the current level.
			return GetPlayerLevelData(level).xpNeeded - GetPreviousXpNeeded(level);
		}

		//-------------------------------------------------------------------------------------
		public static int GetMaxPlayerLevel ()
		{
			// This is the row count, not the largest playerLevel value in the rows.
			return PlayerLevel.playerLevelData.Count;
		}
		
		//-------------------------------------------------------------------------------------
		public static void LoadPlayerLevelRelatedDatabases()
		{
			playerLevelMultiplierData = GameDataManager.GetInstanceFromDatabase<PlayerLevelMultiplierData>("PlayerLevelMultiplier");
			List<CardRarityUnlockLevel> cardRarityUnlockLevels = GameDataManager.GetListFromDatabase<CardRarityUnlockLevel>("CardRarityUnlockLevel");
			// The dictionary is rebuilt on each call, replacing any earlier contents.
			cardRarityUnlockLevel = new Dictionary<CardRarityEnum, int>();
			for (int i = 0, iLength = cardRarityUnlockLevels.Count; i < iLength; ++i) {
				CardRarityUnlockLevel cru = cardRarityUnlockLevels[i];
				cardRarityUnlockLevel[cru.cardRarity] = cru.levelUnlock;
			}
		}
		
		//-------------------------------------------------------------------------------------
		public static float GetCardAmountMultiplierForPlayerLevel(CardPack pack)
		{
			float multiplier = 1.0f;
			if (pack != null && pack.pLevelScale) {
				// For example, at level 10 with a ratio of 20 the multiplier is 1 + 10/20 = 1.5.
				// Packs without pLevelScale stay at 1.
				multiplier += (float)Account.Instance.PlayerLevel/(float)playerLevelMultiplierData.ratio;
			}
			return multiplier;
		}

		//-------------------------------------------------------------------------------------
		public static bool IsCardRarityUnlocked(CardRarityEnum rarity)
		{
			int unlockLevel = 0;
			// A rarity counts as unlocked only if it has a table entry, the player has reached its
			// level, and at least one card of that rarity can be drawn.
			if (!cardRarityUnlockLevel.TryGetValue(rarity, out unlockLevel)) {
				// entry not found
				return false;
			}

			if (Account.Instance.PlayerLevel < unlockLevel) {
				return false;
			}

			if (CardDatabase.GetWeightedRandomCardOfRarity(rarity) == null) {
				return false;
			}
			
			return true;
		}
		
		//-------------------------------------------------------------------------------------
		public void Start ()
		{
			ResetCustomLevel();
			Refresh ();
			
			// Inside the upgrade view, matched by the name of the grandparent object, the
			// last-animated values overwrite the labels and ring that Refresh just set.
			if (transform.parent.parent.name == "ParkEntityInfoUpgradeView(Clone)") {
				RefreshLast ();
			}
		}
		
		//-------------------------------------------------------------------------------------
		public void Refresh ()
		{
			// The coroutine is started only on an enabled, active object, since Unity cannot start
			// coroutines on inactive objects. Otherwise the ring is set at once.
			if (enabled && gameObject.activeSelf && gameObject.activeInHierarchy) {
				isRefreshLerp = true;
				StartCoroutine (RefreshLerp ());
			} else if (ring) {
				ring.fillAmount = (float)Account.Instance.PlayerXP / (float)GetXpNeeded();
			}
			
			// When a level-up view is attached, its previous level is shown instead of the account
			// level.
			int localLevel = Account.Instance.PlayerLevel;
			if (levelUpView) {
				localLevel = levelUpView.prevPlayerLevel;
			}
			
			if(level) {
				level.text = localLevel.ToString ();
			}
			
			// The star shows the browsed level when one is set, and otherwise the next level.
			if (useCustomLevel) {
				if(bubbleStarLabel) {
					bubbleStarLabel.text = customLevel.ToString ();
					if(bubbleStarLabelCenter) {
						bubbleStarLabelCenter.text = customLevel.ToString();
					}
				}
			} else {
				if(bubbleStarLabel) {
					bubbleStarLabel.text = (localLevel + 1).ToString ();
					if(bubbleStarLabelCenter) {
						bubbleStarLabelCenter.text = (localLevel + 1).ToString ();
					}
				}
			}
			
			if(desaturateMaterial != null && bubbleStar != null) {
				// A level more than one past the current level is locked, so it gets the
				// desaturated material here and the lock icon below.
				if(useCustomLevel && customLevel > Account.Instance.PlayerLevel + 1) {
					bubbleStar.material = desaturateMaterial;
					if(bubbleStarCenter) {
						bubbleStarCenter.material = desaturateMaterial;
					}
				} else {
					bubbleStar.material = null;
					if(bubbleStarCenter) {
						bubbleStarCenter.material = null;
					}
				}
			}
			
			if(bubbleStarLock != null) {
				if(useCustomLevel && customLevel > Account.Instance.PlayerLevel + 1) {
					bubbleStarLock.enabled = true;
					if(bubbleStarLockCenter) {
						bubbleStarLockCenter.enabled = true;
					}
				} else {
					bubbleStarLock.enabled = false;
					if(bubbleStarLockCenter) {
						bubbleStarLockCenter.enabled = false;
					}
				}
			}
			
			if(bubbleStar) {
				bubbleStar.gameObject.SetActive(true);
			}
			
			if(bubbleStarLabel) {
				bubbleStarLabel.gameObject.SetActive(true);
			}
			
			if(bubbleStarLock) {
				bubbleStarLock.gameObject.SetActive(true);
			}
			
			// The centered star variants are hidden by default and only the completed-level branch
			// below shows them.
			if(bubbleStarCenter) {
				bubbleStarCenter.gameObject.SetActive(false);
			}
			
			if(bubbleStarLabelCenter) {
				bubbleStarLabelCenter.gameObject.SetActive(false);
			}
			
			if(bubbleStarLockCenter) {
				bubbleStarLockCenter.gameObject.SetActive(false);
			}
			
			// There are three cases. A completed level hides the XP text and bar and uses the
			// centered star. A locked level shows the total XP it needs. The default case, which
			// includes useCustomLevel being false, shows progress.
			if (useCustomLevel && customLevel < Account.Instance.PlayerLevel + 1) {
				if (xpText) {
					xpText.enabled = false;
				}
				
				if (bar) {
					bar.gameObject.SetActive (false);
				}
				
				if(bubbleStar) {
					bubbleStar.gameObject.SetActive(false);
				}
				
				if(bubbleStarLabel) {
					bubbleStarLabel.gameObject.SetActive(false);
				}
				
				if(bubbleStarLock) {
					bubbleStarLock.gameObject.SetActive(false);
				}
				
				if(bubbleStarCenter) {
					bubbleStarCenter.gameObject.SetActive(true);
				}
				
				if(bubbleStarLabelCenter) {
					bubbleStarLabelCenter.gameObject.SetActive(true);
				}
				
				if(bubbleStarLockCenter) {
					bubbleStarLockCenter.gameObject.SetActive(true);
				}
			} else if (useCustomLevel && customLevel > Account.Instance.PlayerLevel + 1) {
				if (xpText) {
					// Passing customLevel - 1 makes previous plus needed equal the running total
					// in the row for customLevel. For example, for level 8 this gives row 7 + (row
					// 8 - row 7), which is row 8's xpNeeded.
					xpText.text = Localization.Instance.GetLocalizedString ("view__main_hud__tooltip__player_level__xp_needed") + " " + (GetPreviousXpNeeded(customLevel - 1) + GetXpNeeded(customLevel - 1)).ToString ();
					xpText.enabled = true;
				}
				
				if (bar) {
					bar.gameObject.SetActive (false);
				}
			} else {
				if (xpText) {
					// Shows running totals. For example, a previous threshold of 1000, PlayerXP of
					// 200 and 500 needed gives "1200/1500", and the bar size below becomes 0.8.
					xpText.text = Localization.Instance.GetLocalizedString("view__main_hud__tooltip__player_level__xp")
						+ " " + (GetPreviousXpNeeded()+Account.Instance.PlayerXP).ToString()
							+ "/" + (GetPreviousXpNeeded()+GetXpNeeded()).ToString();
					xpText.enabled = true;
				}
				
				if (bar) {
					bar.size = (float)(GetPreviousXpNeeded()+Account.Instance.PlayerXP) / (float)(GetPreviousXpNeeded()+GetXpNeeded());
					bar.gameObject.SetActive (true);
				}
			}
			
			if (title) {
				// This uses customLevel even when useCustomLevel is false. In that case
				// ResetCustomLevel has set it to PlayerLevel + 1, so the "to next level" title
				// appears.
				if (customLevel < Account.Instance.PlayerLevel) {
					title.text = Localization.Instance.GetLocalizedString ("view__main_hud__tooltip__player_level__level_completed");
					title.enabled = true;
				} else if (customLevel == Account.Instance.PlayerLevel) {
					title.text = Localization.Instance.GetLocalizedString ("view__main_hud__tooltip__player_level__current_level");
					title.enabled = true;
				} else if (customLevel == Account.Instance.PlayerLevel + 1) {
					title.text = Localization.Instance.GetLocalizedString ("view__main_hud__tooltip__player_level__to_next_level");
					title.enabled = true;
				} else {
					title.text = Localization.Instance.GetLocalizedString ("view__main_hud__tooltip__player_level__level_locked");
					title.enabled = true;
				}
			}
			
			// All slots are cleared first so images from an earlier refresh don't stay visible.
			for(int i = 0, iLength = img.Length; i < iLength; ++i) {
				Image image = img[i];
				if (image) {
					image.enabled = false;
				}
			}
			
			int it = 0;
			for(int i = 0, iLength = CardDatabase.AllCardDatabase.Count; i < iLength; ++i) {
				BaseCardData card = CardDatabase.AllCardDatabase[i];
				// The target unlock level is customLevel - 1 while browsing and localLevel
				// otherwise, plus 1 if showNextLevelUnlock is set. For example, a player at level
				// 4 with default settings sees cards with levelUnlock 5, and browsing level 7 also
				// gives 7.
				if (card.levelUnlock == (useCustomLevel ? customLevel - 1 : localLevel) + (showNextLevelUnlock ? 1 : 0)) {
					// The loop stops only when another matching card turns up after every slot is
					// used.
					if (it >= img.Length) {
						break;
					}
					
					// Seasonal cards from another season are skipped unless the player owns them,
					// and skipped cards don't use a slot.
					if(card.seasonal != string.Empty && card.seasonal != SeasonalManager.Instance.Seasonal
						&& CardInventory.Instance.GetOwnedCardById(card.identificationName) == null) {
						//seasonal and not of this season and player does not own already
						continue;
					}
					
					Image image = img[it];
					if (image) {
						image.enabled = true;
						Sprite sprite = card.GetImage("Items/ItemImages/");
						if (sprite) {
							image.sprite = sprite;
							if (desaturateMaterial != null) {
								if (customLevel > Account.Instance.PlayerLevel) {
									image.material = desaturateMaterial;
								} else {
									image.material = null;
								}
							}
						} else {
							// A card with no sprite still takes its slot because it is still
							// counted, so that slot stays blank.
							image.enabled = false;
						}
					}
					it++;
				}
			}
			
			// it counts matching cards, including those without a sprite, and 0 switches to the
			// "nothing unlocks" text.
			if (it == 0) {
				if(nextLevelUnlock) {
					nextLevelUnlock.enabled = false;
				}
				
				if(nextLevelUnlockNothing) {
					nextLevelUnlockNothing.enabled = true;
				}
			} else {
				if(nextLevelUnlock) {
					// The "you've unlocked" wording is used in the level-up view and for completed
					// levels, and "next level unlock" is used otherwise.
					if(levelUpView || customLevel < Account.Instance.PlayerLevel + 1) {
						nextLevelUnlock.text = Localization.Instance.GetLocalizedString("view__main_hud__tooltip__player_level__you_ve_unlocked");
					} else {
						nextLevelUnlock.text = Localization.Instance.GetLocalizedString("view__main_hud__tooltip__player_level__next_level_unlock");
					}
					nextLevelUnlock.enabled = true;
				}
				
				if(nextLevelUnlockNothing) {
					nextLevelUnlockNothing.enabled = false;
				}
			}
			
			if(leftButton) {
				// The arrows are hidden at the ends of the 1 to 100 browse range.
				leftButton.gameObject.SetActive(customLevel > 1);
			}
			
			if(rightButton) {
				rightButton.gameObject.SetActive(customLevel < 100);
			}
		}
		
		//-------------------------------------------------------------------------------------
		public void StartRefreshLerp ()
		{
			// Refreshes every PlayerLevel in the scene, not just this one.
			PlayerLevel[] playerLevels = GameObject.FindObjectsOfType<PlayerLevel>();
			for (int i = 0, iLength = playerLevels.Length; i < iLength; ++i) {
				playerLevels[i].Refresh();
			}
		}
		
		//-------------------------------------------------------------------------------------
		public IEnumerator RefreshLerp ()
		{
			if (ring) {
				// The animation runs only when the account differs from the shared last values,
				// and the sound loops until it ends.
				if(lastPlayerXP != Account.Instance.PlayerXP ||
					lastPlayerLevel != Account.Instance.PlayerLevel) {
					
					if(!SoundManager.Instance.IsSoundFXPlaying()) {
						SoundManager.Instance.PlayLoopingSoundFX(SoundManager.Instance.SoundBank.ProgressBar);
					}
					
					// When lastXpNeeded is 0, as before any animation has been recorded, the lerp
					// is skipped and the ring is set at once below.
					if (level && lastXpNeeded != 0) {
						// After a level change, the ring first fills to full on the old scale and
						// then grows from 0 to the new XP on the new scale, taking 0.5 seconds for
						// each phase. A jump of several levels still uses only these two phases.
						if(lastPlayerLevel != Account.Instance.PlayerLevel) {
							float startXpValue = lastPlayerXP;
							float endXpValue = lastXpNeeded;
							float totalTime = 0.5f;
							float timeElapsed = 0;
							while (timeElapsed < totalTime) {
								timeElapsed += Time.deltaTime;
								ring.fillAmount = Mathf.Lerp(startXpValue / lastXpNeeded, endXpValue / lastXpNeeded, timeElapsed / totalTime);
								yield return null;
							}
							
							startXpValue = 0;
							endXpValue = Account.Instance.PlayerXP;
							totalTime = 0.5f;
							timeElapsed = 0;
							while (timeElapsed < totalTime) {
								timeElapsed += Time.deltaTime;
								ring.fillAmount = Mathf.Lerp(startXpValue, endXpValue, timeElapsed / totalTime) / GetXpNeeded();
								yield return null;
							}
						} else {
							float startXpValue = lastPlayerXP;
							float endXpValue = Account.Instance.PlayerXP;
							float totalTime = 0.5f;
							float timeElapsed = 0;
							while (timeElapsed < totalTime) {
								timeElapsed += Time.deltaTime;
								ring.fillAmount = Mathf.Lerp(startXpValue, endXpValue, timeElapsed / totalTime) / GetXpNeeded();
								yield return null;
							}
						}
					}
					// make sure that the value is fully set at the end.
					ring.fillAmount = (float)Account.Instance.PlayerXP / (float)GetXpNeeded();
					
					// Stores the values animated to, so the next refresh animates from this point.
					lastPlayerXP = Account.Instance.PlayerXP;
					lastXpNeeded = GetXpNeeded();
					lastPlayerLevel = Account.Instance.PlayerLevel;
					SoundManager.Instance.StopLoopingSoundFX();
				}
			}
			
			// The flag is cleared whether or not an animation ran.
			isRefreshLerp = false;
			
			yield return null;
		}
		
		//-------------------------------------------------------------------------------------
		public void RefreshLast ()
		{
			if (level) {
				level.text = lastPlayerLevel.ToString ();
			}
			
			if(bubbleStarLabel) {
				bubbleStarLabel.text = lastPlayerLevel.ToString ();
				if(bubbleStarLabelCenter) {
					bubbleStarLabelCenter.text = lastPlayerLevel.ToString ();
				}
			}
			
			if (ring) {
				ring.fillAmount = (float)lastPlayerXP / (float)lastXpNeeded;
			}
		}
		
		//-------------------------------------------------------------------------------------
		public void OpenCloseBubble ()
		{
			if (bubble) {
				// The HUD button event is dispatched on every press, whether it opens or closes
				// the bubble.
				EventSystem.Dispatch<UIEvent>(UIEvent.MainHUDUIButtonPressed, null);
				
				// Closing happens only from state 2. State 1 is ignored so that the release that
				// opened the bubble does not close it again.
				if (isActive == 2) {
					isActive = 0;
					SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);
					bubble.gameObject.SetActive(false);
				} else if (isActive == 0) {
					isActive = 1;
					SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
					// Clears other screens before opening, and resets browsing so the bubble
					// starts on the next level.
					MainHUDView.ClearScreen();
					
					ResetCustomLevel();
					Refresh();
					bubble.gameObject.SetActive(true);
				}
			}
		}
		
		//-------------------------------------------------------------------------------------
		// Things can't be turned off in the same frame.
		public void Update() {
			// State 1 moves to 2 one frame later, so the next release anywhere closes the bubble.
			// The arrow handlers set state 1 again to delay this check.
			if (isActive == 1) {
				isActive = 2;
			} else if (isActive == 2) {
				bool touched = false;
				if (Input.touchCount > 0) {
					Touch touch = Input.GetTouch(0);
					// Only the first touch is checked, and an ended or canceled phase counts as a
					// release.
					if (touch.phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled) {
						touched = true;
					}
				}
				if (Input.GetMouseButtonUp(0) || touched) {
					OpenCloseBubble();
				}
			}
		}
		
		//-------------------------------------------------------------------------------------
		void ResetCustomLevel()
		{
			// This is the level shown when the bubble opens
			customLevel = Mathf.Clamp(Account.Instance.PlayerLevel + 1, 1, 100);
			// the level is custom only when the player is already at the max level (the clamp changed it)
			useCustomLevel = !(customLevel == (Account.Instance.PlayerLevel + 1));
		}
		
		//-------------------------------------------------------------------------------------
		public void UI_PreviousLevel() {
			
			// The clamp stops at 1, and setting useCustomLevel makes Refresh show the browsed
			// level instead of the next one.
			customLevel -= 1;
			customLevel = Mathf.Clamp(customLevel, 1, 100);
			useCustomLevel = true;
			
			isActive = 1;
			Refresh ();
			
			if(!SoundManager.Instance.IsSoundFXPlaying()) {
				SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ButtonClick);
			}
		}
		
		//-------------------------------------------------------------------------------------
		public void UI_NextLevel() {
			// The clamp stops at 100, matching the check that hides the right arrow.
			customLevel += 1;
			customLevel = Mathf.Clamp(customLevel, 1, 100);
			useCustomLevel = true;
			
			isActive = 1;
			Refresh ();
			
			if(!SoundManager.Instance.IsSoundFXPlaying()) {
				SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ButtonClick);
			}
		}
	}
	
	//=====================================================================================
	//=====================================================================================
	[System.Serializable]
	public class PlayerLevelData {
		
		//------------------------------------------------------------
		public int playerLevel		= 0;
		/// <summary>
		/// The running XP total for this row's level, which the static queries subtract between
		/// neighbouring rows.
		/// </summary>
		public int xpNeeded			= 0;	
	}

	//=====================================================================================
	//=====================================================================================
	[System.Serializable]
	public class PlayerLevelMultiplierData {
		
		//------------------------------------------------------------
		public int ratio			= 0;
	}

}
