using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Database;
using UnityEngine;

namespace Evrivik.RCTM.Views
{
    /// <summary>
    /// The card picker of the coaster builder: the special inserts of the coaster's type, or the
    /// station or train cards (the coaster's own one and the modifiers), the one in use checked.
    /// Tapping a card opens its details, whose build button sends the card to the builder and
    /// closes this picker. While it is open the builder's buttons are put away.
    /// </summary>
    public class SpecialInsertSelectionView : BaseView
    {
        public const int VIEW_ID = ViewRegistry.SPECIAL_INSERT_SELECTION;

        public enum ViewCardType
        {
            SPECIAL_INSERTS,
            STATION_MODIFIERS,
            TRAIN_MODIFIERS
        }

        /// <summary>
        /// What the picker is opened with.
        /// </summary>
        private class Selection
        {
            public CoasterBrick coasterBrick;
            public ViewCardType cardType;
        }

        private static SpecialInsertSelectionView instance;

        [SerializeField] private ParkEntityDataButton cardButtonPrefab;
        [SerializeField] private Transform cardListContent;

        private CoasterBrick coasterBrick;
        private ViewCardType cardType;
        private readonly List<ParkEntityDataButton> cardButtons = new List<ParkEntityDataButton>();

        /// <summary>
        /// Opens the picker on the coaster's cards of that kind (or shows them in the open one).
        /// </summary>
        public static void OpenView(CoasterBrick coasterBrick, ViewCardType cardType)
        {
            Selection selection = new Selection();
            selection.coasterBrick = coasterBrick;
            selection.cardType = cardType;
            CoasterBuildingView.CloseButtonsPanel();
            if (ViewManager.Instance.IsActiveView(VIEW_ID))
            {
                ViewManager.Instance.UpdateView(VIEW_ID, selection);
            }
            else
            {
                ViewManager.Instance.AddView(VIEW_ID, selection);
            }
        }

        /// <summary>
        /// Shows the open picker's cards again as they are now (levels, the one in use).
        /// </summary>
        public static void RefreshView()
        {
            if (instance != null)
            {
                instance.RefreshCards();
            }
        }

        private void Awake()
        {
            // The card template is not one of the cards.
            if (cardButtonPrefab != null)
            {
                cardButtonPrefab.gameObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        public override void UpdateView(object data)
        {
            base.UpdateView(data);
            instance = this;
            Selection selection = data as Selection;
            if (selection == null)
            {
                return;
            }
            coasterBrick = selection.coasterBrick;
            cardType = selection.cardType;
            ShowCards();
        }

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            instance = this;
            OnBackButtonPressed = UI_CloseButton;
            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            if (instance == this)
            {
                instance = null;
            }
            base.TransitionOut(onOutComplete);
        }

        public void UI_CloseButton()
        {
            ViewManager.Instance.RemoveView(VIEW_ID);
            CoasterBuildingView.OpenButtonsPanel();
        }

        private void ShowCards()
        {
            for (int i = 0; i < cardButtons.Count; i++)
            {
                if (cardButtons[i] != null)
                {
                    Destroy(cardButtons[i].gameObject);
                }
            }
            cardButtons.Clear();

            List<BaseCardData> cards = GetCards();
            for (int i = 0; i < cards.Count; i++)
            {
                ParkEntityDataButton button = Instantiate<ParkEntityDataButton>(cardButtonPrefab);
                button.name = cardButtonPrefab.name + "_" + cards[i].identificationName;
                button.allowBuildCoasterPart = true;
                button.transform.SetParent(cardListContent, false);
                button.gameObject.SetActive(true);
                button.InitializePEButtonData(cards[i]);
                cardButtons.Add(button);
            }
            ShowCardInUse();
        }

        private void RefreshCards()
        {
            for (int i = 0; i < cardButtons.Count; i++)
            {
                if (cardButtons[i] != null)
                {
                    cardButtons[i].InitializePEButtonData(cardButtons[i].entity);
                }
            }
            ShowCardInUse();
        }

        /// <summary>
        /// The inserts of the coaster's type, or its own station or train and the modifiers of its
        /// type (the same build menu sub-filter), in card database order; cards out of the game
        /// are left out.
        /// </summary>
        private List<BaseCardData> GetCards()
        {
            List<BaseCardData> cards = new List<BaseCardData>();
            if (coasterBrick == null || coasterBrick.baseCoasterData == null)
            {
                return cards;
            }
            switch (cardType)
            {
                case ViewCardType.SPECIAL_INSERTS:
                    foreach (CoasterSpecialInsertData insert in CardDatabase.CoasterSpecialInsertDatabase)
                    {
                        if (insert.isIn && insert.coasterType == coasterBrick.baseCoasterData.coasterType)
                        {
                            cards.Add(insert);
                        }
                    }
                    break;

                case ViewCardType.STATION_MODIFIERS:
                    if (coasterBrick.GetCoasterStationData() != null)
                    {
                        cards.Add(coasterBrick.GetCoasterStationData());
                    }
                    foreach (CoasterStationModifierData modifier in CardDatabase.CoasterStationModifierDatabase)
                    {
                        if (modifier.isIn && modifier.filter == coasterBrick.baseCoasterData.filter)
                        {
                            cards.Add(modifier);
                        }
                    }
                    break;

                case ViewCardType.TRAIN_MODIFIERS:
                    if (coasterBrick.baseCoasterData.GetCoasterTrainData() != null)
                    {
                        cards.Add(coasterBrick.baseCoasterData.GetCoasterTrainData());
                    }
                    foreach (CoasterTrainModifierData modifier in CardDatabase.CoasterTrainModifierDatabase)
                    {
                        if (modifier.isIn && modifier.filter == coasterBrick.baseCoasterData.filter)
                        {
                            cards.Add(modifier);
                        }
                    }
                    break;
            }
            return cards;
        }

        /// <summary>
        /// Checks the station or train card the coaster uses: its modifier, or its own card when it
        /// has none. The other cards' checkmarks are hidden, as in the card template.
        /// </summary>
        private void ShowCardInUse()
        {
            BaseCardData inUse = null;
            if (coasterBrick != null && cardType == ViewCardType.STATION_MODIFIERS)
            {
                inUse = coasterBrick.HasStationModifier() ? (BaseCardData)coasterBrick.GetCoasterStationModifierData() : coasterBrick.GetCoasterStationData();
            }
            else if (coasterBrick != null && cardType == ViewCardType.TRAIN_MODIFIERS)
            {
                inUse = coasterBrick.HasTrainModifier() ? (BaseCardData)coasterBrick.GetCoasterTrainModifierData() : coasterBrick.baseCoasterData.GetCoasterTrainData();
            }

            for (int i = 0; i < cardButtons.Count; i++)
            {
                ParkEntityDataButton button = cardButtons[i];
                if (button == null)
                {
                    continue;
                }
                Transform checkmark = button.transform.Find("greenCheckmark");
                if (checkmark != null)
                {
                    checkmark.gameObject.SetActive(false);
                }
                if (inUse != null && button.entity == inUse)
                {
                    button.EnableGreenCheckmark();
                }
            }
        }
    }
}
