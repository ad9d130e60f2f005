/*
 * Builds and drives the build-menu card picker: at initialization it creates one hidden card
 * button per non-Color card, grouped by its filter key, adds a pair of collection buttons for
 * coaster parts and stations used in a coaster recipe, and creates one hidden category button per
 * active build-menu filter. UpdateView is the entry point. It prunes out-of-season unowned cards,
 * syncs the categories, then either rebuilds the visible list through ShowCards or re-initializes
 * the buttons already shown. Selection lives in selectedFilter and selectedSubFilter plus their
 * pending flags, which RefreshFilters applies through SetFilter and SetSubFilter. A restarted
 * coroutine recounts the red new-card badges.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Evrivik.RCTM.GeneratedEnums;
using UnityEngine.UI;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Achievements;
namespace Evrivik.RCTM.Views
{
    public class ParkEntitySelectionView : BaseView
    {
        /// <summary>
        /// The two constants are equal, both holding the registry id PARK_ENTITY_SELECTION.
        /// </summary>
        public const int VIEW_ID = Copper.Module.ViewManagerSystem.ViewRegistry.PARK_ENTITY_SELECTION, PARK_ENTITY_SELECTION_VIEW_ID = VIEW_ID;
        /// <summary>
        /// Every card button built in InitializeEntityButton, in database order;
        /// RefreshSubFilterButton walks it to rebuild the sub-filter groups.
        /// </summary>
        [System.NonSerialized] private List<ParkEntityDataButton>                     cardButtons                 = new List<ParkEntityDataButton>();
        [System.NonSerialized] private List<CategoryButton>                           categoryButtons             = new List<CategoryButton>();
        /// <summary>
        /// All collection buttons, two per recipe card, so ShowCards can reset each one before
        /// laying out a sub-filter.
        /// </summary>
        [System.NonSerialized] private List<CollectionButton>                         collectionButtons           = new List<CollectionButton>();
        /// <summary>
        /// Card buttons grouped by their entity's filter field, which is matched against each
        /// category's subFilter. A key is removed as soon as its list becomes empty, and categories
        /// whose key is absent are disabled.
        /// </summary>
        [System.NonSerialized] private Dictionary<string, List<ParkEntityDataButton>> preselectedCardButtons      = new Dictionary<string, List<ParkEntityDataButton>>();
        /// <summary>
        /// Pending flags. ComputeDefaultFilter sets them when it picks a selection, and
        /// RefreshFilters clears them just before applying it, so each pick is applied once.
        /// </summary>
        [System.NonSerialized] private bool                                           selectedFilterNeeded        = true;
        [System.NonSerialized] private bool                                           selectedSubFilterNeeded     = true;
        /// <summary>
        /// Buttons currently shown for the selected sub-filter. ShowCards fills it one per frame,
        /// and it is hidden and cleared before each rebuild.
        /// </summary>
        [System.NonSerialized] private List<ParkEntityDataButton>                     currentCardButtons          = new List<ParkEntityDataButton>();
        /// <summary>
        /// Null until ComputeDefaultFilter or SetFilter sets it; RefreshFilters ignores a null
        /// selection.
        /// </summary>
        [System.NonSerialized] private string                                         selectedFilter              = null;
        [System.NonSerialized] private string                                         selectedSubFilter           = null;
        /// <summary>
        /// New-card counts keyed by main filter and by sub-filter. ComputeRedBadge replaces both
        /// dictionaries, and SetFilter and SetSubFilter read them to restore badges after a
        /// selection change.
        /// </summary>
        [System.NonSerialized] private Dictionary<string, int>                        filterBadges                = new Dictionary<string, int>();
        [System.NonSerialized] private Dictionary<string, int>                        subFilterBadges             = new Dictionary<string, int>();
        /// <summary>
        /// Two-second wait before badges are recounted, created once and reused by every
        /// ComputeRedBadge run.
        /// </summary>
        private                WaitForSeconds                                         redBadgeDelay               = new WaitForSeconds(2);
        /// <summary>
        /// Starts true so the first SetSubFilter call goes through even when the sub-filter is
        /// unchanged. SetFilter sets it again, so choosing a main filter always rebuilds the card
        /// list.
        /// </summary>
        private                bool                                                   filterChange                = true;

        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private GameObject peDataListContentObject;
        [SerializeField] private CollectionButton collectionButton;
        [SerializeField] private Transform categoryListContent;
        [SerializeField] private Text mainRedBadge;
        [SerializeField] private Image filterBack;
        [SerializeField] private Sprite emptyFilterSprite;
        [SerializeField] private ParkEntityDataButton peDataListElementPrefab;
        [SerializeField] private GameObject categoryButtonPrefab;
        [SerializeField] private ParkEntityDataFilterButton[] peMainFilterButtons;
        [SerializeField] private Text selectionTitle;
        /// <summary>
        /// TranslatableText on the title object, looked up in Initialize. It is null when the title
        /// has none, and SetFilter then only copies the plain title text.
        /// </summary>
        private TranslatableText selectionTitleLocalizationKey;

        /// <summary>
        /// Modes passed to UpdateView, either as a boxed int or as the first element of an object
        /// array.
        /// </summary>
        public                   enum SelectionViewUpdateType { ShowSelectionList, RefreshSelectionList, SetFilter, None }

        private bool initialized = false;
        /// <summary>
        /// Handles of running coroutines, kept so a new refresh can stop the previous run before
        /// starting another. Each coroutine nulls its own handle when it finishes.
        /// </summary>
        private IEnumerator RefreshSelectionListCoroutine = null;
        private IEnumerator ShowCardsCoroutine = null;
        private IEnumerator ShowBackFilterCoroutine = null;
        private IEnumerator ComputeRedBadgeCoroutine;
        /// <summary>
        /// Filter button whose highlight must slide in. SetFilter sets it, and Update consumes it
        /// on the next frame by starting ShowBackFilter and clearing it.
        /// </summary>
        ParkEntityDataFilterButton triggerShowBackFilter = null;

        /// <summary>
        /// Routes the back button to UI_CancelButton and removes the park settings and collection
        /// management views while this one is shown; UI_CancelButton adds them back.
        /// </summary>
        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            this.OnBackButtonPressed = UI_CancelButton;

            ViewManager.Instance.RemoveView(ViewEnums.DYNAMIC_PARK_SETTINGS);
            ViewManager.Instance.RemoveView(ViewEnums.DYNAMIC_COLLECTIONMANAGE);

            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut (ViewTransitionComplete onOutComplete)
        {
            // Frees memory through MemoryCleaner before the base transition runs.
            MemoryCleaner.CleanMemory();
            base.TransitionOut(onOutComplete);
        }

        protected void Start()
        {
            Initialize();
        }

        /// <summary>
        /// The initialized flag makes repeat calls, from Start or from outside, return at once. The
        /// order matters: entity buttons fill preselectedCardButtons, which category creation reads
        /// to disable empty categories, and HideRedBadges needs the category buttons to exist.
        /// </summary>
        public void Initialize()
        {
            if(initialized) return;

            initialized = true;
            InitializeEntityButton();
            InitializeCategoryButton();
            HideRedBadges();
            selectionTitleLocalizationKey = selectionTitle.gameObject.GetComponent<TranslatableText>();
        }

        /// <summary>
        /// Creates one hidden, draggable card button per database card, parents it under the list
        /// content, and registers it both in cardButtons and under its filter key. It ends by
        /// picking the default selection, which needs those groups to be filled.
        /// </summary>
        private void InitializeEntityButton()
        {
            //Initialize ParkEntity buttons
            for(int i = 0, i_max = CardDatabase.AllCardDatabase.Count; i < i_max; i++)
            {
                // Color cards get no button at all, so they never appear under any sub-filter.
                if(CardDatabase.AllCardDatabase[i].cardType == CardTypeEnum.Color)
                {
                    continue;
                }

                BaseCardData pe                   = CardDatabase.AllCardDatabase[i];
                ParkEntityDataButton peDataButton = Instantiate<ParkEntityDataButton>(peDataListElementPrefab);
                peDataButton.name                 = peDataListElementPrefab.name + "_" + pe.identificationName;
                peDataButton.canBeResized         = true;
                peDataButton.InitializePEButtonData(pe);

                peDataButton.transform.SetParent(peDataListContentObject.transform, false);
                peDataButton.isDraggable = true;
                // Buttons stay hidden until ShowCards activates the ones in the selected
                // sub-filter.
                peDataButton.gameObject.SetActive(false);
                cardButtons.Add(peDataButton);

                if(!preselectedCardButtons.ContainsKey(pe.filter))
                {
                    preselectedCardButtons.Add(pe.filter, new List<ParkEntityDataButton>());
                }
                if(preselectedCardButtons.ContainsKey(pe.filter) && !preselectedCardButtons[pe.filter].Contains(peDataButton))
                {
                    preselectedCardButtons[pe.filter].Add(peDataButton);
                }

                // Collection buttons are built only when a prefab is assigned.
                if(collectionButton != null)
                {
                    // A coaster part or station gets collection buttons only if some coaster's
                    // base recipe contains it. Each coaster's recipe is initialized before the
                    // check, and the scan stops at the first match.
                    if(pe is BaseCoasterPartData || pe is CoasterStationData)
                    {
                        bool matchCoaster = false;
                        for(int k = 0, k_max = CardDatabase.CoasterDatabase.Count; k < k_max; k++)
                        {
                            BaseCoasterData coaster = CardDatabase.CoasterDatabase[k];
                            coaster.InitializeCoasterRecipe();
                            if(coaster.baseRecipe != null && coaster.baseRecipe.Contains(pe))
                            {
                                matchCoaster = true;
                                break;
                            }
                        }

                        if(matchCoaster)
                        {
                            // Two collection buttons are made per matching card, both pointing
                            // back to it through entity. ShowCards refreshes the first one and
                            // remembers the second as the card's last collection button.
                            CollectionButton collection1 = Instantiate<CollectionButton>(collectionButton);
                            collection1.transform.SetParent(peDataListContentObject.transform, false);
                            collection1.entity = peDataButton;
                            collection1.gameObject.SetActive(false);

                            if(peDataButton.collectionButtons == null)
                            {
                                peDataButton.collectionButtons = new List<CollectionButton>();
                            }
                            peDataButton.collectionButtons.Add(collection1);
                            collectionButtons.Add(collection1);

                            CollectionButton collection2 = Instantiate<CollectionButton>(collectionButton);
                            collection2.transform.SetParent(peDataListContentObject.transform, false);
                            collection2.entity = peDataButton;
                            collection2.gameObject.SetActive(false);

                            if(peDataButton.collectionButtons == null)
                            {
                                peDataButton.collectionButtons = new List<CollectionButton>();
                            }
                            peDataButton.collectionButtons.Add(collection2);
                            collectionButtons.Add(collection2);
                        }
                    }
                }
            }

            // Called without a filter, so both selectedFilter and selectedSubFilter get a default
            // and both pending flags are set.
            ComputeDefaultFilter();
        }

        /// <summary>
        /// Builds one hidden category button per active build-menu filter and gives it a copy of
        /// the filter entry and a reference back to this view. A category whose subFilter has no
        /// card group is made non-interactable and refreshed with (false, true).
        /// </summary>
        private void InitializeCategoryButton()
        {
            //Initialize Category buttons
            if(CardDatabase.buildMenuFilterDatabase != null)
            {
                for(int i = 0, i_max = CardDatabase.buildMenuFilterDatabase.Count; i < i_max; i++)
                {
                    BuildMenuFilter category = CardDatabase.buildMenuFilterDatabase[i];
                    if(category.isActive)
                    {
                        GameObject categoryButtonObject = Instantiate<GameObject>(categoryButtonPrefab);

                        categoryButtonObject.transform.SetParent(categoryListContent, false);
                        CategoryButton categoryButton   = categoryButtonObject.GetComponent<CategoryButton>();
                        categoryButton.buildMenuCategory = new BuildMenuFilter(category);
                        categoryButton.selectionView    = this;
                        categoryButton.Refresh(false, false);
                        // Badge text starts empty. SetFilter and SetSubFilter re-show only badges
                        // with non-empty text, which means ComputeRedBadge has already written
                        // them.
                        categoryButton.redBadgeText.text = string.Empty;
                        categoryButtonObject.SetActive(false);

                        categoryButtons.Add(categoryButton);

                        if(!preselectedCardButtons.ContainsKey(category.subFilter))
                        {
                            categoryButton.GetComponentInChildren<Button>().interactable = false;
                            categoryButton.Refresh(false, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the sub-filter groups for the current season, then syncs every category button
        /// to them. A card is left out when its seasonal tag is non-empty, differs from
        /// SeasonalManager's current one, and no owned card has its id; any other card is put back.
        /// Groups emptied this way are deleted, so their categories become disabled.
        /// </summary>
        private void RefreshSubFilterButton()
        {
            //Reset dic
            for(int i = cardButtons.Count - 1; i >= 0; i--)
            {
                ParkEntityDataButton data = cardButtons[i];

                if(data.entity.seasonal != string.Empty && data.entity.seasonal != SeasonalManager.Instance.Seasonal
                    && CardInventory.Instance.GetOwnedCardById(data.entity.identificationName) == null)
                {
                    if(preselectedCardButtons.ContainsKey(data.entity.filter) && preselectedCardButtons[data.entity.filter].Contains(data))
                    {
                        preselectedCardButtons[data.entity.filter].Remove(data);
                    }

                    if(preselectedCardButtons.ContainsKey(data.entity.filter) && preselectedCardButtons[data.entity.filter].Count == 0)
                    {
                        preselectedCardButtons.Remove(data.entity.filter);
                    }
                }
                else
                {
                    if(!preselectedCardButtons.ContainsKey(data.entity.filter))
                    {
                        preselectedCardButtons.Add(data.entity.filter, new List<ParkEntityDataButton>());
                    }

                    if(preselectedCardButtons.ContainsKey(data.entity.filter) && !preselectedCardButtons[data.entity.filter].Contains(data))
                    {
                        preselectedCardButtons[data.entity.filter].Add(data);
                    }
                }
            }

            //Update category button
            bool found = false;
            // Categories that have a group are re-enabled and refreshed, with (true, false) for
            // the selected sub-filter. found records whether the selected sub-filter still has
            // cards.
            for(int i = 0, i_max = categoryButtons.Count; i < i_max; i++)
            {
                if(!preselectedCardButtons.ContainsKey(categoryButtons[i].buildMenuCategory.subFilter))
                {
                    categoryButtons[i].GetComponentInChildren<Button>().interactable = false;
                    categoryButtons[i].Refresh(false, true);
                }
                else
                {
                    if(categoryButtons[i].buildMenuCategory.subFilter == selectedSubFilter)
                    {
                        categoryButtons[i].GetComponentInChildren<Button>().interactable = true;
                        categoryButtons[i].isEmpty = false;
                        categoryButtons[i].Refresh(true, false);
                        found = true;
                    }
                    else
                    {
                        categoryButtons[i].GetComponentInChildren<Button>().interactable = true;
                        categoryButtons[i].isEmpty = false;
                        categoryButtons[i].Refresh(false, false);
                    }
                }
            }

            // When the selected sub-filter lost all its cards or none is selected, a new default
            // is chosen inside the current main filter and applied at once.
            if(!found)
            {
                ComputeDefaultFilter(selectedFilter);
                RefreshFilters();
            }
        }

        /// <summary>
        /// Re-initializes the buttons already shown, one per frame, after restarting the badge
        /// count and applying pending selections. It walks from the end and skips indexes past
        /// Count, because a rebuild during a yield clears currentCardButtons. For example, with 5
        /// buttons and a clear after the first frame, index 4 is processed and indexes 3 to 0 are
        /// skipped.
        /// </summary>
        private IEnumerator RefreshSelectionList()
        {
            if(ComputeRedBadgeCoroutine != null)
            {
                StopCoroutine(ComputeRedBadgeCoroutine);
            }

            ComputeRedBadgeCoroutine = ComputeRedBadge();
            StartCoroutine(ComputeRedBadgeCoroutine);

            RefreshFilters();
            //Update card buttons
            for(int i = currentCardButtons.Count - 1; i >= 0; i--)
            {
                if(i >= currentCardButtons.Count)
                {
                    continue;
                }
                var button = currentCardButtons[i];
                button.InitializePEButtonData(button.entity);
                yield return null;
            }

            RefreshSelectionListCoroutine = null;
        }

        /// <summary>
        /// Empties the text and hides the badge of every main filter and category button, which is
        /// the state before the first count.
        /// </summary>
        private void HideRedBadges()
        {
            for(int i = 0, i_max = peMainFilterButtons.Length; i < i_max; i++)
            {
                peMainFilterButtons[i].redBadgeText.text = string.Empty;
                peMainFilterButtons[i].redBadge.SetActive(false);
            }

            for(int i = 0, i_max = categoryButtons.Count; i < i_max; i++)
            {
                categoryButtons[i].redBadgeText.text = string.Empty;
                categoryButtons[i].redBadge.SetActive(false);
            }
        }

        /// <summary>
        /// Applies a selection that ComputeDefaultFilter marked as pending. Each flag is cleared
        /// before its setter runs, so when SetFilter calls back here with a non-null filter, the
        /// main filter is not applied a second time.
        /// </summary>
        private void RefreshFilters()
        {
            if(selectedFilterNeeded && selectedFilter != null)
            {
                selectedFilterNeeded = false;
                SetFilter(selectedFilter);
            }

            if(selectedSubFilterNeeded && selectedSubFilter != null)
            {
                selectedSubFilterNeeded = false;
                SetSubFilter(selectedSubFilter);
            }
        }

        /// <summary>
        /// Picks a default selection from buildMenuFilterDatabase in its order, limited to entries
        /// of the given main filter when one is passed. The first pass takes the first sub-filter
        /// holding a card the player owns that is not new. The second pass, reached only when no
        /// such card exists, takes the first matching entry. With a filter, only the sub-filter is
        /// changed and flagged; without one, the main filter is set too. If no entry matches,
        /// nothing changes.
        /// </summary>
        private void ComputeDefaultFilter(string filter = null)
        {
            //try to find possessed card
            for(int i = 0, i_max = CardDatabase.buildMenuFilterDatabase.Count; i < i_max; i++)
            {
                if(filter != null && CardDatabase.buildMenuFilterDatabase[i].filter != filter)
                {
                    continue;
                }

                if(preselectedCardButtons.ContainsKey(CardDatabase.buildMenuFilterDatabase[i].subFilter))
                {
                    List<ParkEntityDataButton> cards = preselectedCardButtons[CardDatabase.buildMenuFilterDatabase[i].subFilter];
                    for(int j = 0, j_max = cards.Count; j < j_max; j++)
                    {
                        ParkEntityDataButton card   = cards[j];
                        Card                 ownedCard = card.entity.GetCard();
                        // New cards are passed over here; ComputeRedBadge counts them for the
                        // badges instead.
                        if(ownedCard != null && !ownedCard.IsNewCard())
                        {
                            selectedSubFilter = CardDatabase.buildMenuFilterDatabase[i].subFilter;
                            selectedSubFilterNeeded = true;
                            if(filter != null)
                            {
                                return;
                            }
                            selectedFilter = CardDatabase.buildMenuFilterDatabase[i].filter;
                            selectedFilterNeeded = true;
                            return;
                        }
                    }
                }
            }

            for(int i = 0, i_max = CardDatabase.buildMenuFilterDatabase.Count; i < i_max; i++)
            {
                if(filter != null && CardDatabase.buildMenuFilterDatabase[i].filter != filter)
                {
                    continue;
                }

                selectedSubFilter       = CardDatabase.buildMenuFilterDatabase[i].subFilter;
                selectedSubFilterNeeded = true;
                if(filter != null)
                {
                    return;
                }
                selectedFilter       = CardDatabase.buildMenuFilterDatabase[i].filter;
                selectedFilterNeeded = true;
                return;
            }
        }

        /// <summary>
        /// Accepts either a boxed mode or an object array of {mode, filter}. For example, new
        /// object[]{ (int)SelectionViewUpdateType.SetFilter, "Coaster" } selects that main filter.
        /// Null data and the None mode do nothing, and the second element is read only as the
        /// SetFilter argument.
        /// </summary>
        public override void UpdateView(object data)
        {
            if(data == null)
            {
                return;
            }

            SelectionViewUpdateType updateMode = SelectionViewUpdateType.None;
            string                  filter     = null;

            if(data is object[])
            {
                object[] updateData = (object[])data;

                updateMode   = (SelectionViewUpdateType)(int)updateData[0];
                filter       = (string)updateData[1];
            }
            else
            {
                updateMode   = (SelectionViewUpdateType)(int)data;
            }

            switch(updateMode)
            {
			case SelectionViewUpdateType.ShowSelectionList:
                // ShowSelectionList rebuilds the visible cards one per frame and moves the scroll
                // back to the start. RefreshSelectionList keeps the shown buttons and only
                // re-initializes their data.
                RefreshSubFilterButton();
                DelayRefreshSelectionListWithAnim();
                scrollRect.horizontalNormalizedPosition = 0;
                break;
			case SelectionViewUpdateType.RefreshSelectionList:
                RefreshSubFilterButton();
                DelayRefreshSelectionList();
                break;
			case SelectionViewUpdateType.SetFilter:
                SetFilter(filter);
                break;
            }
        }

        /// <summary>
        /// Restarts the badge count, applies pending selections, hides and forgets the shown cards,
        /// then restarts ShowCards for the selected sub-filter. Any ShowCards run still in progress
        /// is stopped first, so only one run fills currentCardButtons at a time.
        /// </summary>
        private void DelayRefreshSelectionListWithAnim()
        {
            if(ComputeRedBadgeCoroutine != null)
            {
                StopCoroutine(ComputeRedBadgeCoroutine);
            }

            ComputeRedBadgeCoroutine = ComputeRedBadge();
            StartCoroutine(ComputeRedBadgeCoroutine);

            RefreshFilters();
            for(int i = 0, i_max = currentCardButtons.Count; i < i_max; i++)
            {
                currentCardButtons[i].gameObject.SetActive(false);
            }

            currentCardButtons.Clear();

            if(ShowCardsCoroutine != null)
            {
                StopCoroutine(ShowCardsCoroutine);
            }

            ShowCardsCoroutine = ShowCards(selectedSubFilter);
            StartCoroutine(ShowCardsCoroutine);
        }

        private void DelayRefreshSelectionList()
        {
            // Stops a RefreshSelectionList run still in progress before starting a new one.
            if(RefreshSelectionListCoroutine != null)
            {
                StopCoroutine(RefreshSelectionListCoroutine);
            }

            RefreshSelectionListCoroutine = RefreshSelectionList();
            StartCoroutine(RefreshSelectionListCoroutine);
        }

        /// <summary>
        /// Selects a main filter. It highlights that filter's button, copies its hidden title text
        /// and localization id to the selection title, restores the other buttons' badges, resets
        /// the sub-filter to this filter's default, and shows only this filter's categories.
        /// Setting filterChange first makes the following SetSubFilter rebuild the list even when
        /// the default sub-filter equals the current one.
        /// </summary>
        public void SetFilter(string filter)
        {
            filterChange   = true;
            selectedFilter = filter;

            for(int i = 0, i_max = peMainFilterButtons.Length; i < i_max; i++)
            {
                ParkEntityDataFilterButton button = peMainFilterButtons[i];

                if(button.filter == filter)
                {
                    //Show back filter
                    var filterBackPosition = filterBack.transform.position;
                    // The slide is queued only when the highlight is not already at the button's
                    // height; Update starts it on the next frame.
                    if(filterBackPosition.y != button.transform.position.y)
                    {
                        triggerShowBackFilter = button;
                    }

                    // The selected filter's own badge is hidden, matching ComputeRedBadge, which
                    // does not show it either.
                    button.redBadge.SetActive(false);
                    selectionTitle.text = button.hiddenTitleText.text;

                    if(selectionTitleLocalizationKey != null && button.hiddenTitleTextLocId != null)
                    {
                        selectionTitleLocalizationKey.LocalizedStringId = button.hiddenTitleTextLocId.LocalizedStringId;
                    }
                }
                else if(filterBadges.ContainsKey(button.filter) && button.redBadgeText.text != string.Empty)
                {
                    // Other buttons get their badge back only if ComputeRedBadge has already
                    // counted them and written their text.
                    button.redBadge.SetActive(filterBadges[button.filter] > 0);
                }


                // Runs once per main filter button. When a default exists, the first run applies
                // it through SetSubFilter. Later runs pick the same default, and because
                // filterChange is then cleared and the sub-filter is unchanged, SetSubFilter
                // returns early.
                ComputeDefaultFilter(selectedFilter);
                RefreshFilters();
            }

            //Show back and subfilter
            for(int i = 0, i_max = categoryButtons.Count; i < i_max; i++)
            {
                // Only categories of the selected main filter stay active; the one matching the
                // selected sub-filter gets Refresh(true, false).
                if(categoryButtons[i].buildMenuCategory.filter == selectedFilter)
                {
                    categoryButtons[i].gameObject.SetActive(true);
                    if(categoryButtons[i].buildMenuCategory.subFilter == selectedSubFilter)
                    {
                        categoryButtons[i].Refresh(true, false);
                    }
                    else
                    {
                        categoryButtons[i].Refresh(false, false);
                    }
                }
                else
                {
                    categoryButtons[i].gameObject.SetActive(false);
                    categoryButtons[i].Refresh(false, false);
                }
            }
        }

        /// <summary>
        /// Selects a sub-filter. When it differs from the current one or filterChange is set, this
        /// resets the scroll, highlights its category, restores category badges and rebuilds the
        /// card list. Repeating the current sub-filter with no pending main-filter change returns
        /// without doing anything.
        /// </summary>
        public void SetSubFilter(string subFilter)
        {
            if(selectedSubFilter != subFilter)
            {
                filterChange = true;
            }

            selectedSubFilter = subFilter;
            if(!filterChange)
            {
                return;
            }

            filterChange = false;
            scrollRect.horizontalNormalizedPosition = 0;

            for(int i = 0, i_max = categoryButtons.Count; i < i_max; i++)
            {
                CategoryButton button = categoryButtons[i];

                if(button.buildMenuCategory.subFilter == subFilter)
                {
                    button.Refresh(true, false);
                }
                else
                {
                    button.Refresh(false, false);
                }

                if(subFilterBadges.ContainsKey(button.buildMenuCategory.subFilter) && button.redBadgeText.text != string.Empty)
                {
                    button.redBadge.SetActive(subFilterBadges[button.buildMenuCategory.subFilter] > 0);
                }
            }

            DelayRefreshSelectionListWithAnim();
        }

        /// <summary>
        /// Shows the cards of one sub-filter, activating one card per frame and adding each to
        /// currentCardButtons. A card tied to an achievement is skipped unless that achievement is
        /// its last tier, and also when the achievement exists, is not visible and the card is not
        /// owned. Outside the "Coaster" main filter the layout components are switched off and
        /// cards are placed by hand; under "Coaster" the horizontal layout and size fitter arrange
        /// them.
        /// </summary>
        private IEnumerator ShowCards(string subFilter)
        {
            // Every collection button is refreshed with (false, false, false) before the new list
            // is laid out.
            for(int i = 0, i_max = collectionButtons.Count; i < i_max; i++)
            {
                collectionButtons[i].Refresh(false, false, false);
            }

            if(preselectedCardButtons.ContainsKey(subFilter))
            {
                bool customPos = false;
                // Start position for hand placement. Each placed card first advances 325 to the
                // right, so the first lands at (195, -225) and the second at (520, -225).
                Vector3 pos = -130 * Vector3.right - 225 * Vector3.up;

                if(peDataListContentObject)
                {
                    HorizontalLayoutGroup horizontalLayoutGroup = peDataListContentObject.GetComponent<HorizontalLayoutGroup>();
                    if(horizontalLayoutGroup)
                    {
                        ContentSizeFitter contentSizeFitter = peDataListContentObject.GetComponent<ContentSizeFitter>();
                        if(contentSizeFitter)
                        {
                            RectTransform rt = peDataListContentObject.GetComponent<RectTransform>();
                            if(rt)
                            {
                                // Cards are counted with the same skip rules as the display loop
                                // below, so the content width matches the number of cards placed.
                                // The width comes from a base of -1723 plus 325 per card: with 4
                                // cards, offsetMax.x is -1723 + 1300 = -423.
                                if(selectedFilter != "Coaster")
                                {
                                    int count = 0;
                                    for(int i = 0, i_max = preselectedCardButtons[subFilter].Count; i < i_max; i++)
                                    {
                                        ParkEntityDataButton card       = preselectedCardButtons[subFilter][i];
                                        string               unlock     = card.entity.achievementUnlock;

                                        if(unlock != null && unlock != string.Empty)
                                        {
                                            if(!AchievementDatabase.IsLastTier(unlock))
                                            {
                                                continue;
                                            }

                                            AchievementData achievement = AchievementDatabase.GetAchievementData(unlock);
                                            Card       ownedCard   = card.entity.GetCard();

                                            if(achievement != null && !achievement.visible && ownedCard == null)
                                            {
                                                continue;
                                            }
                                        }

                                        count++;
                                    }

                                    horizontalLayoutGroup.enabled = false;
                                    contentSizeFitter.enabled     = false;

                                    rt.offsetMax = -1723 * Vector2.right;
                                    rt.offsetMax += 325 * count * Vector2.right;
                                    customPos    = true;
                                }
                                else
                                {
                                    horizontalLayoutGroup.enabled = true;
                                    contentSizeFitter.enabled     = true;
                                }
                            }
                        }
                    }
                }

                CollectionButton lastCollection = null;
                bool             isFirst = true;
                for(int i = 0, i_max = preselectedCardButtons[subFilter].Count; i < i_max; i++)
                {
                    ParkEntityDataButton card = preselectedCardButtons[subFilter][i];
                    string unlock = card.entity.achievementUnlock;
                    if(unlock != null && unlock != string.Empty)
                    {
                        if(!AchievementDatabase.IsLastTier(unlock))
                        {
                            continue;
                        }

                        AchievementData achievement = AchievementDatabase.GetAchievementData(unlock);
                        Card       ownedCard   = card.entity.GetCard();
                        if(achievement != null && !achievement.visible && ownedCard == null)
                        {
                            continue;
                        }
                    }

                    card.InitializePEButtonData(card.entity);
                    if(customPos)
                    {
                        pos += 325 * Vector3.right;
                        card.transform.localPosition = pos;
                    }
                    card.gameObject.SetActive(true);

                    // Only the first collection button of each card is refreshed: with (true,
                    // false) for the first such card in the list, and with (false, true) after
                    // that. lastCollection holds the card's final collection button so it can be
                    // refreshed with its third argument true when the run of such cards ends.
                    if(card.collectionButtons != null)
                    {
                        for(int j = 0, j_max = card.collectionButtons.Count; j < j_max; j++)
                        {
                            if(j == 0)
                            {
                                card.collectionButtons[j].Refresh(isFirst, !isFirst);
                            }
                            isFirst = false;
                            lastCollection = card.collectionButtons[j];
                        }
                    }
                    else if(lastCollection != null)
                    {
                        // A card without collection buttons ends the run, so the previous card's
                        // last collection button is marked here.
                        lastCollection.Refresh(false, false, true);
                        lastCollection = null;
                    }

                    currentCardButtons.Add(card);

                    yield return null;
                }

                // Marks the last collection button when the list ends on a card that has them.
                if(lastCollection != null)
                {
                    lastCollection.Refresh(false, false, true);
                    lastCollection = null;
                }
            }

            ShowCardsCoroutine = null;
        }

        /// <summary>
        /// Slides the filter highlight horizontally over 0.2 seconds, from one highlight width left
        /// of x = 0 to x = 0, at the selected button's height and depth. On the last frame the
        /// ratio can exceed 1, which Vector3.Lerp clamps, so the highlight ends exactly at endPos.
        /// </summary>
        private IEnumerator ShowBackFilter(ParkEntityDataFilterButton filterButton)
        {
            Vector3 endPos   = new Vector3(0, filterButton.transform.position.y, filterButton.transform.position.z);
            Vector3 startPos = endPos - Vector3.right * filterBack.rectTransform.GetWidth();

            float totalTime   = 0.2f;
            float timeElapsed = 0;

            while(timeElapsed < totalTime)
            {
                timeElapsed += Time.deltaTime;
                filterBack.transform.position = Vector3.Lerp(startPos, endPos, timeElapsed / totalTime);
                yield return null;
            }

            ShowBackFilterCoroutine = null;
        }

        /// <summary>
        /// Waits two seconds, then counts new cards per sub-filter and, through
        /// buildMenuFilterBySubFilter, per main filter, and writes the counts to the badges. It
        /// yields on every tenth card, starting with the first. Because each refresh restarts it,
        /// it completes only two seconds after the latest refresh.
        /// </summary>
        private IEnumerator ComputeRedBadge()
        {
            yield return redBadgeDelay;

            filterBadges    = new Dictionary<string, int>();
            subFilterBadges = new Dictionary<string, int>();
            for(int i = 0, i_max = CardDatabase.AllCardDatabase.Count; i < i_max; i++)
            {
                if(i % 10 == 0) // Avoid explosion of jobs at the same times scheduler can't manage and cause framewide rate drop
                {
                    yield return null;
                }
                Card card = CardDatabase.AllCardDatabase[i].GetCard();
                if(card != null && card.IsNewCard())
                {
                    string subFilter = CardDatabase.AllCardDatabase[i].filter;
                    if(!subFilterBadges.ContainsKey(subFilter))
                    {
                        subFilterBadges.Add(subFilter, 0);
                    }
                    subFilterBadges[subFilter]++;
                    // A sub-filter missing from buildMenuFilterBySubFilter still counts toward its
                    // category badge but toward no main filter badge.
                    if(CardDatabase.buildMenuFilterBySubFilter.ContainsKey(subFilter))
                    {
                        string filter = CardDatabase.buildMenuFilterBySubFilter[subFilter].filter;
                        if(!filterBadges.ContainsKey(filter))
                        {
                            filterBadges.Add(filter, 0);
                        }
                        filterBadges[filter]++;
                    }
                }
            }

            for(int i = 0, i_max = peMainFilterButtons.Length; i < i_max; i++)
            {
                ParkEntityDataFilterButton button = peMainFilterButtons[i];
                button.redBadge.SetActive(false);
                if(filterBadges.ContainsKey(button.filter))
                {
                    int badge = filterBadges[button.filter];
                    button.redBadgeText.text = badge.ToString();
                    // The selected main filter's badge stays hidden, though its text is still
                    // updated.
                    if(button.filter != selectedFilter)
                    {
                        button.redBadge.SetActive(badge > 0);
                    }
                }
            }

            for(int i = 0, i_max = categoryButtons.Count; i < i_max; i++)
            {
                CategoryButton button = categoryButtons[i];
                button.redBadge.SetActive(false);
                // Categories with no new cards keep their badge hidden.
                if(subFilterBadges.ContainsKey(button.buildMenuCategory.subFilter))
                {
                    int badge = subFilterBadges[button.buildMenuCategory.subFilter];
                    button.redBadgeText.text = badge.ToString();
                    button.redBadge.SetActive(badge > 0);
                }
            }

            ComputeRedBadgeCoroutine = null;
            MemoryCleaner.CleanMemory();
        }

        /// <summary>
        /// Also serves as the back-button handler set in TransitionIn. It plays the close sound,
        /// swaps this view for the park settings and collection management views, and dispatches
        /// GameStateEvent.NormalGameState.
        /// </summary>
        public void UI_CancelButton()
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose);

            ViewManager.Instance.RemoveView (ViewEnums.DYNAMIC_ENTITY_SELECTION);
            ViewManager.Instance.AddView    (ViewEnums.DYNAMIC_PARK_SETTINGS);
            ViewManager.Instance.AddView    (ViewEnums.DYNAMIC_COLLECTIONMANAGE);

            EventSystem.Dispatch<GameStateEvent>(GameStateEvent.NormalGameState, null);
        }

        private void Update()
        {
            // Starts the highlight slide queued by SetFilter, one frame after the filter was
            // chosen.
            if(triggerShowBackFilter)
            {
                ShowBackFilterCoroutine = ShowBackFilter(triggerShowBackFilter);
                StartCoroutine(ShowBackFilterCoroutine);
                triggerShowBackFilter = null;
            }
        }
    }
}
