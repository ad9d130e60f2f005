/*
 * Drives the coaster builder's HUD, which is built in code the first time the view opens. The
 * builder pushes changes in two ways: a command struct through UpdateView, or static methods that
 * reach the open view through a shared instance field. The HUD's buttons answer by dispatching
 * CoasterBuildingEvents. The static field is set whenever the view updates or opens and cleared
 * when it closes or is destroyed, so builder calls made with no view open do nothing. SetSelection
 * picks the visible buttons for each selection, UpdateLength allows or blocks validating and
 * testing by track length, and ShowRunTestHUD swaps the edit HUD for the results.
 */
using Copper.Module.ViewManagerSystem;
using Dreamteck.Splines;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.ParkEditor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    /// <summary>
    /// The coaster builder's HUD. In edit mode it shows the buttons that fit what is selected (no
    /// node, the first, the last or another node, or a special insert), the track length against
    /// the coaster's maximum, a suggested action, and the value being edited (position, banking or
    /// height). After a test run it shows the ride's measures and ratings. Its buttons send the
    /// builder's CoasterBuildingEvents; leaving the builder closes it.
    /// </summary>
    public class CoasterBuildingView : BaseView
    {
        /// <summary>
        /// LeaveBuilder uses this id to remove the view from the ViewManager.
        /// </summary>
        public const int VIEW_ID = ViewRegistry.COASTER_BUILDING;

        /// <summary>
        /// Each command picks one branch of UpdateView's switch. INITIALIZE must come first,
        /// because it is the only one that sets the coaster entity that the length display reads.
        /// </summary>
        public enum COASTER_BUILDING_VIEW_COMMAND
        {
            INITIALIZE,
            SHOW_POSITION_INFO,
            SHOW_ANGLE_INFO,
            SHOW_HEIGHT_INFO,
            UPDATE_INFO,
            UPDATE_COASTER_LENGTH_INFO
        }

        /// <summary>
        /// The fields a command reads. parkEntity is used only by INITIALIZE. value1 and value2 are
        /// x and y for a position; value1 alone is degrees or height. maxReached's sign selects the
        /// height limit note.
        /// </summary>
        public struct CoasterBuildingViewCommandStruct
        {
            public COASTER_BUILDING_VIEW_COMMAND command;
            public ParkEntity parkEntity;
            public int value1;
            public int value2;
            public int maxReached;
        }

        // The tags the tutorial finds the builder's controls by.
        public const string TAG_EXIT_BUTTON = "CoasterBuilderHUDView_ExitButton";
        public const string TAG_VALIDATE_BUTTON = "CoasterBuilderHUDView_ValidateButton";
        public const string TAG_TEST_BUTTON = "CoasterBuilderHUDView_TestButton";
        public const string TAG_REMOVE_LAST_NODE_BUTTON = "CoasterBuilderHUDView_RemoveLastNode";
        public const string TAG_REMOVE_NODE_BUTTON = "CoasterBuilderHUDView_RemoveNode";
        public const string TAG_ADD_SPECIAL_INSERT_BUTTON = "CoasterBuilderHUDView_AddSpecialInsertButton";
        public const string TAG_REMOVE_SPECIAL_INSERT_BUTTON = "CoasterBuilderHUDView_RemoveSpecialInsertButton";
        /// <summary>
        /// This tag goes on the length text rather than a button.
        /// </summary>
        public const string TAG_COASTER_LENGTH = "CoasterBuilderHUDView_CoasterLength";

        /// <summary>
        /// The tint put on the park around the coaster while it is being built.
        /// </summary>
        private static readonly Color ViewTintingColor = new Color(0.55f, 0.6f, 0.7f, 1f);

        /// <summary>
        /// The view the static methods act on. It is null while the builder HUD is closed, so those
        /// methods return without effect.
        /// </summary>
        private static CoasterBuildingView instance;

        /// <summary>
        /// The coaster being built.
        /// </summary>
        public ParkEntity entity;

        /// <summary>
        /// This and the other HUD fields below are made by BuildHUD and stay null until it runs.
        /// </summary>
        private GameObject editHUD;
        private GameObject buttonsPanel;
        private Button exitButton;
        private Button validateButton;
        private Button testButton;
        private Button removeLastNodeButton;
        private Button removeNodeButton;
        private Button addSpecialInsertButton;
        private Button removeSpecialInsertButton;
        private Button mirrorButton;
        private Button stationModifierButton;
        private Button trainModifierButton;
        private Button influenceButton;
        private Button deselectButton;
        private Button selectLastNodeButton;
        private Button blockMeshesButton;
        private Text influenceText;
        private Text completionText;
        private Text suggestedActionText;
        private GameObject infoPanel;
        private Text infoText;
        private Text selectedInsertText;

        private GameObject runTestHUD;
        private Text runTestStatsText;
        private CoasterEditEINResultsView einResultsView;

        /// <summary>
        /// Remembered because SetSelection reshows the removal buttons on every selection change
        /// and must give them back the builder's last choice.
        /// </summary>
        private bool nodeRemovalEnabled = true;

        private void OnDestroy()
        {
            // Cleared only if this view is the one registered, so destroying another copy does not
            // detach the live view.
            if (instance == this)
            {
                instance = null;
            }
        }

        public override void UpdateView(object data)
        {
            base.UpdateView(data);
            // Built before any command is handled, so every field the commands use exists. The
            // view registers itself even when the data is not a command.
            BuildHUD();
            instance = this;
            if (!(data is CoasterBuildingViewCommandStruct))
            {
                return;
            }
            CoasterBuildingViewCommandStruct command = (CoasterBuildingViewCommandStruct)data;
            switch (command.command)
            {
                case COASTER_BUILDING_VIEW_COMMAND.INITIALIZE:
                    entity = command.parkEntity;
                    ShowEditHUD();
                    // A fresh coaster starts with nothing selected, influence "0", the info panel
                    // hidden and the length shown.
                    SetSelection(false, false, false);
                    UpdateInfluence(CoasterSuperNode.InfluenceType.None);
                    CloseInfo();
                    UpdateLength();
                    break;

                case COASTER_BUILDING_VIEW_COMMAND.SHOW_POSITION_INFO:
                    ShowInfo(FormatPosition(command.value1, command.value2));
                    break;

                case COASTER_BUILDING_VIEW_COMMAND.SHOW_ANGLE_INFO:
                    // The label is appended with no space between: 45 becomes "45" followed by the
                    // degrees label.
                    ShowInfo(command.value1 + Localization.Instance.GetLocalizedString("coaster_editor_view__degrees_label"));
                    break;

                case COASTER_BUILDING_VIEW_COMMAND.SHOW_HEIGHT_INFO:
                    ShowInfo(FormatHeight(command.value1));
                    break;

                case COASTER_BUILDING_VIEW_COMMAND.UPDATE_INFO:
                    // A positive maxReached adds the maximum-height note and a negative one adds
                    // the minimum note; 0 shows the height alone.
                    if (command.maxReached > 0)
                    {
                        ShowInfo(FormatHeight(command.value1) + "\n" + Localization.Instance.GetLocalizedString("coaster_editor_view__max_height_reached"));
                    }
                    else if (command.maxReached < 0)
                    {
                        ShowInfo(FormatHeight(command.value1) + "\n" + Localization.Instance.GetLocalizedString("coaster_editor_view__min_height_reached"));
                    }
                    else
                    {
                        ShowInfo(FormatHeight(command.value1));
                    }
                    break;

                case COASTER_BUILDING_VIEW_COMMAND.UPDATE_COASTER_LENGTH_INFO:
                    UpdateLength();
                    break;
            }
        }

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            // Built before the base transition, so the objects exist while the view animates in.
            // Registering here lets builder calls arriving before the first UpdateView reach the
            // view.
            BuildHUD();
            instance = this;
            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            // Unregistered before the transition out starts, so builder calls made from then on
            // are ignored even though the objects still exist.
            if (instance == this)
            {
                instance = null;
            }
            base.TransitionOut(onOutComplete);
        }

        #region Static access from the builder

        /// <summary>
        /// Reads a static value, so it works with no view open.
        /// </summary>
        public static Color GetViewTintingColor()
        {
            return ViewTintingColor;
        }

        public static void OpenSuggestedActionText()
        {
            if (instance != null)
            {
                // Only shows or hides the text; its wording is set once in BuildHUD.
                instance.suggestedActionText.gameObject.SetActive(true);
            }
        }

        public static void CloseSuggestedActionText()
        {
            if (instance != null)
            {
                instance.suggestedActionText.gameObject.SetActive(false);
            }
        }

        public static void CloseInfoView()
        {
            if (instance != null)
            {
                instance.CloseInfo();
            }
        }

        public static void UpdateInfoUIPositionText(int x, int y)
        {
            if (instance != null)
            {
                // For example, x 3 and y -2 show as "3, -2".
                instance.ShowInfo(instance.FormatPosition(x, y));
            }
        }

        /// <summary>
        /// Puts the buttons back after a card picker closed.
        /// </summary>
        public static void OpenButtonsPanel()
        {
            // SetSelection also reopens the panel, so any later selection change brings the
            // buttons back as well.
            if (instance != null)
            {
                instance.buttonsPanel.SetActive(true);
            }
        }

        /// <summary>
        /// Takes the buttons away while a card picker is open over the builder.
        /// </summary>
        internal static void CloseButtonsPanel()
        {
            if (instance != null)
            {
                instance.buttonsPanel.SetActive(false);
            }
        }

        public static void UpdateViewUnselectedNode(CoasterSuperNode.InfluenceType influenceType)
        {
            if (instance != null)
            {
                // All flags false: the whole-track buttons show and every node and insert button
                // hides.
                instance.SetSelection(false, false, false);
                instance.UpdateInfluence(influenceType);
            }
        }

        /// <summary>
        /// The first node after the station is selected (for a new coaster it is also the end of
        /// the track).
        /// </summary>
        public static void UpdateViewFirstNodeSelected(CoasterSuperNode.InfluenceType influenceType = CoasterSuperNode.InfluenceType.None)
        {
            if (instance != null)
            {
                // A node is selected but no insert is allowed, so the add-insert button stays
                // hidden.
                instance.SetSelection(true, false, false);
                instance.UpdateInfluence(influenceType);
            }
        }

        public static void UpdateViewLastNodeSelected(CoasterSuperNode.InfluenceType influenceType)
        {
            if (instance != null)
            {
                // Same buttons as for the first node: the end of the track is not offered an
                // insert either.
                instance.SetSelection(true, false, false);
                instance.UpdateInfluence(influenceType);
            }
        }

        public static void UpdateViewNodeSelected(CoasterSuperNode.InfluenceType influenceType)
        {
            if (instance != null)
            {
                // A node between the first one and the end of the track: the only case where the
                // add-insert button shows.
                instance.SetSelection(true, true, false);
                instance.UpdateInfluence(influenceType);
            }
        }

        public static void UpdateViewSpecialNodeSelected(CoasterSuperNode.InfluenceType influenceType, string specialInsertIdentificationName)
        {
            if (instance != null)
            {
                instance.SetSelection(false, false, true);
                instance.UpdateInfluence(influenceType);
                // If no card has that identification name, the raw name is shown instead of a
                // localized one.
                BaseCardData card = CardDatabase.GetCardByIdentificationName(specialInsertIdentificationName);
                instance.selectedInsertText.text = card != null ? Localization.Instance.GetLocalizedString(card.locNameId) : specialInsertIdentificationName;
            }
        }

        public static void UpdateInfluenceTypeButtons(CoasterSuperNode.InfluenceType influenceType)
        {
            if (instance != null)
            {
                instance.UpdateInfluence(influenceType);
            }
        }

        /// <summary>
        /// Lets the node-removal buttons be pressed or not.
        /// </summary>
        public static void SwitchNodeRemovalButtonsEffectEvent(bool enable)
        {
            if (instance != null)
            {
                // Stored as well as applied, so SetSelection keeps the builder's choice the next
                // time it reshows these buttons.
                instance.nodeRemovalEnabled = enable;
                instance.removeLastNodeButton.interactable = enable;
                instance.removeNodeButton.interactable = enable;
            }
        }

        /// <summary>
        /// A test run measured the track: the builder shows the measures and the ratings.
        /// </summary>
        public static void UpdateCoasterStatsInRunTestView(Train.TrackLayoutParameters trackLayoutParameters)
        {
            if (instance != null)
            {
                // Switches the view to the run-test HUD; nothing else brings that HUD up.
                instance.ShowRunTestHUD(trackLayoutParameters);
            }
        }

        #endregion

        #region Buttons

        public void UI_ExitButton()
        {
            // Sets the tutorial's flag before leaving the builder.
            TutorialView.coasterExitCoaster = 1;
            LeaveBuilder(CoasterBuildingEvent.ExitCoasterBuilder);
        }

        public void UI_ValidateButton()
        {
            // Sends the same exit event as the exit button; the only difference is which tutorial
            // flag it sets.
            TutorialView.coasterValidateCoaster = 1;
            LeaveBuilder(CoasterBuildingEvent.ExitCoasterBuilder);
        }

        public void UI_TestButton()
        {
            TutorialView.coasterTestCoaster = 1;
            // The info panel and the buttons are hidden before the mode switch. The results HUD
            // appears only when the builder reports stats through UpdateCoasterStatsInRunTestView.
            CloseInfo();
            buttonsPanel.SetActive(false);
            EventSystem.Dispatch(CoasterBuildingEvent.SwitchCoasterBuilderModeEditToRunTestMode);
        }

        public void UI_RemoveNodeButton()
        {
            // Both removal buttons call this, so the builder decides which node goes from its own
            // selection.
            EventSystem.Dispatch(CoasterBuildingEvent.RemoveNode);
        }

        public void UI_AddSpecialInsertButton()
        {
            EventSystem.Dispatch(CoasterBuildingEvent.OpenSpecialInsertSelectionView);
        }

        public void UI_RemoveSpecialInsertButton()
        {
            EventSystem.Dispatch(CoasterBuildingEvent.RemoveSpecialInsert);
        }

        public void UI_MirrorSpecialInsertButton()
        {
            EventSystem.Dispatch(CoasterBuildingEvent.MirrorSpecialPiece);
        }

        public void UI_StationModifierButton()
        {
            EventSystem.Dispatch(CoasterBuildingEvent.OpenStationModifierSelectionView);
        }

        public void UI_TrainModifierButton()
        {
            EventSystem.Dispatch(CoasterBuildingEvent.OpenTrainModifierSelectionSelectionView);
        }

        public void UI_InfluenceTypeButton()
        {
            EventSystem.Dispatch(CoasterBuildingEvent.ToggleInfluenceType);
        }

        public void UI_DeselectButton()
        {
            EventSystem.Dispatch(CoasterBuildingEvent.DeselectSuperNode);
        }

        public void UI_SelectLastNodeButton()
        {
            EventSystem.Dispatch(CoasterBuildingEvent.SelectLastSuperNode);
        }

        public void UI_BlockMeshesButton()
        {
            EventSystem.Dispatch(CoasterBuildingEvent.ToggleBlockMeshes);
        }

        public void UI_BackToEditButton()
        {
            // The edit HUD and the unselected buttons are restored before the builder switches
            // back. The length is then read again from the track.
            ShowEditHUD();
            SetSelection(false, false, false);
            EventSystem.Dispatch(CoasterBuildingEvent.SwitchCoasterBuilderModeRunTestToEditMode);
            UpdateLength();
        }

        public void UI_ExitRunTestButton()
        {
            // Uses the exit event for leaving from run-test mode instead of from edit mode.
            LeaveBuilder(CoasterBuildingEvent.ExitCoasterBuilderFromRunTestMode);
        }

        #endregion

        private void LeaveBuilder(CoasterBuildingEvent exitEvent)
        {
            // The event is dispatched while the view still exists, then the view is removed.
            EventSystem.Dispatch(exitEvent);
            ViewManager.Instance.RemoveView(VIEW_ID);
        }

        /// <summary>
        /// Shows the buttons that fit the selection: a node (inserts are offered on the nodes
        /// between the first one after the station and the end of the track) or a special insert;
        /// with nothing selected, the whole-track buttons.
        /// </summary>
        private void SetSelection(bool nodeSelected, bool insertAllowed, bool specialInsertSelected)
        {
            // Traced for the last node (true, false, false): the remove-node, influence and
            // deselect buttons show, while add-insert and the whole-track buttons hide. For a
            // special insert (false, false, true): deselect, remove-insert, mirror and the insert
            // name show, and the node buttons hide.
            bool nothingSelected = !nodeSelected && !specialInsertSelected;

            // Undoes the hiding done by the test button or CloseButtonsPanel.
            buttonsPanel.SetActive(true);
            exitButton.gameObject.SetActive(true);
            validateButton.gameObject.SetActive(true);
            testButton.gameObject.SetActive(true);
            stationModifierButton.gameObject.SetActive(nothingSelected);
            trainModifierButton.gameObject.SetActive(nothingSelected);
            selectLastNodeButton.gameObject.SetActive(nothingSelected);
            blockMeshesButton.gameObject.SetActive(true);

            removeLastNodeButton.gameObject.SetActive(nothingSelected);
            removeNodeButton.gameObject.SetActive(nodeSelected);
            // Reapplied here so that reshowing the buttons cannot make them pressable again
            // against the builder's last choice.
            removeLastNodeButton.interactable = nodeRemovalEnabled;
            removeNodeButton.interactable = nodeRemovalEnabled;
            addSpecialInsertButton.gameObject.SetActive(nodeSelected && insertAllowed);
            influenceButton.gameObject.SetActive(nodeSelected);
            // Deselect shows whenever either a node or a special insert is selected.
            deselectButton.gameObject.SetActive(!nothingSelected);

            removeSpecialInsertButton.gameObject.SetActive(specialInsertSelected);
            mirrorButton.gameObject.SetActive(specialInsertSelected);
            selectedInsertText.gameObject.SetActive(specialInsertSelected);
        }

        /// <summary>
        /// OneNeighbor shows "1"; every other influence type shows "0".
        /// </summary>
        private void UpdateInfluence(CoasterSuperNode.InfluenceType influenceType)
        {
            // The button shows what the next node move pulls along.
            influenceText.text = influenceType == CoasterSuperNode.InfluenceType.OneNeighbor ? "1" : "0";
        }

        /// <summary>
        /// The track length against the coaster's maximum. Finishing and testing need a closed
        /// track no longer than the maximum.
        /// </summary>
        private void UpdateLength()
        {
            // With no coaster, or with its track or coaster data missing below, the text and the
            // button states are left as they were.
            if (entity == null || entity.gameObject == null)
            {
                return;
            }
            // The first SplineComputer under the coaster is taken as its track.
            SplineComputer track = entity.gameObject.GetComponentInChildren<SplineComputer>();
            CoasterBrick brick = entity.construction != null ? entity.construction.GetBrick<CoasterBrick>() : null;
            if (track == null || brick == null)
            {
                return;
            }
            // The length is rounded up: a track of 120.2 units counts as 121. Against a maximum of
            // 120 it is then too long, the text reads "121 / 120" with the units label, and both
            // buttons are disabled.
            int length = Mathf.CeilToInt(track.CalculateLength());
            int maxLength = brick.MaxLength;
            bool closed = track.isClosed;
            bool tooLong = length > maxLength;

            completionText.text = length + " / " + maxLength + " " + Localization.Instance.GetLocalizedString("coaster_editor_view__units_label");
            validateButton.interactable = closed && !tooLong;
            testButton.interactable = closed && !tooLong;

            // Rewritten on every length update, so the tutorial sees the current state.
            TutorialView.coasterTooLongCoaster = tooLong;
        }

        private void ShowInfo(string text)
        {
            // The panel reopens on every call; CloseInfo hides it but keeps the last text.
            infoPanel.SetActive(true);
            infoText.text = text;
        }

        private void CloseInfo()
        {
            infoPanel.SetActive(false);
        }

        private string FormatPosition(int x, int y)
        {
            return x + ", " + y;
        }

        private string FormatHeight(int height)
        {
            // For example, height 12 shows as "12 " followed by the units label.
            return height + " " + Localization.Instance.GetLocalizedString("coaster_editor_view__units_label");
        }

        private void ShowEditHUD()
        {
            editHUD.SetActive(true);
            runTestHUD.SetActive(false);
        }

        private void ShowRunTestHUD(Train.TrackLayoutParameters parameters)
        {
            // The two HUDs are swapped first, then the text is filled in.
            editHUD.SetActive(false);
            runTestHUD.SetActive(true);

            Localization l = Localization.Instance;
            string units = l.GetLocalizedString("coaster_editor_view__units_label");
            string speedUnits = l.GetLocalizedString("coaster_editor_view__km_speed_label");
            // Each measure is rounded to a whole number except air time, which keeps at most one
            // decimal: 3.0 shows as "3" and 2.5 as "2.5". Max height is multiplied by
            // Train.potentialEnergyGain before rounding. Seconds use a fixed "s" rather than a
            // localized label.
            runTestStatsText.text =
                l.GetLocalizedString("view__stats__name__coaster_result__length") + ": " + Mathf.RoundToInt(parameters.length) + " " + units + "\n" +
                l.GetLocalizedString("view__stats__name__coaster_result__duration") + ": " + Mathf.RoundToInt(parameters.duration) + " s\n" +
                l.GetLocalizedString("view__stats__name__coaster_result__max_speed") + ": " + Mathf.RoundToInt(parameters.maxSpeed) + " " + speedUnits + "\n" +
                l.GetLocalizedString("view__stats__name__coaster_result__average_speed") + ": " + Mathf.RoundToInt(parameters.averageSpeed) + " " + speedUnits + "\n" +
                l.GetLocalizedString("view__stats__name__coaster_result__max_height") + ": " + Mathf.RoundToInt(parameters.maxHeight * Train.potentialEnergyGain) + " " + units + "\n" +
                l.GetLocalizedString("view__stats__name__coaster_result__drop_count") + ": " + parameters.drops + "\n" +
                l.GetLocalizedString("view__stats__name__coaster_result__air_time_count") + ": " + parameters.airTime.ToString("0.#");

            einResultsView.ShowEINResults(true);
        }

        #region Elements

        /// <summary>
        /// Makes the HUD's objects, named and tagged as the tutorial looks them up, when the view
        /// is first opened.
        /// </summary>
        private void BuildHUD()
        {
            // An existing editHUD means the HUD is already built. Both UpdateView and TransitionIn
            // call this, so whichever runs first does the building.
            if (editHUD != null)
            {
                return;
            }
            Transform hudElements = MakeObject(transform, "HUDElements").transform;

            editHUD = MakeObject(hudElements, "CoasterEditHUD");
            buttonsPanel = MakeObject(editHUD.transform, "Buttons Panel");
            Transform buttons = MakeObject(buttonsPanel.transform, "Buttons").transform;
            exitButton = MakeButton(buttons, "ExitModeButton", TAG_EXIT_BUTTON, UI_ExitButton);
            validateButton = MakeButton(buttons, "ValidateButton", TAG_VALIDATE_BUTTON, UI_ValidateButton);
            testButton = MakeButton(buttons, "TestButton", TAG_TEST_BUTTON, UI_TestButton);
            // The remove-last-node and remove-node buttons share one handler.
            removeLastNodeButton = MakeButton(buttons, "RemoveLastNodeButton", TAG_REMOVE_LAST_NODE_BUTTON, UI_RemoveNodeButton);
            removeNodeButton = MakeButton(buttons, "RemoveNodeButton", TAG_REMOVE_NODE_BUTTON, UI_RemoveNodeButton);
            addSpecialInsertButton = MakeButton(buttons, "AddSpecialInsertButton", TAG_ADD_SPECIAL_INSERT_BUTTON, UI_AddSpecialInsertButton);
            removeSpecialInsertButton = MakeButton(buttons, "RemoveSpecialInsertButton", TAG_REMOVE_SPECIAL_INSERT_BUTTON, UI_RemoveSpecialInsertButton);
            mirrorButton = MakeButton(buttons, "MirrorSpecialInsertButton", null, UI_MirrorSpecialInsertButton);
            stationModifierButton = MakeButton(buttons, "StationModifierButton", null, UI_StationModifierButton);
            trainModifierButton = MakeButton(buttons, "TrainModifierButton", null, UI_TrainModifierButton);
            influenceButton = MakeButton(buttons, "InfluenceTypeButton", null, UI_InfluenceTypeButton);
            // The influence label is a child of its button, so it shows and hides with the button.
            influenceText = MakeText(influenceButton.transform, "InfluenceText", null);
            deselectButton = MakeButton(buttons, "DeselectButton", null, UI_DeselectButton);
            selectLastNodeButton = MakeButton(buttons, "SelectLastNodeButton", null, UI_SelectLastNodeButton);
            blockMeshesButton = MakeButton(buttons, "BlockMeshesButton", null, UI_BlockMeshesButton);

            Transform completionInfo = MakeObject(editHUD.transform, "TrackCompletionInfo").transform;
            Transform textBar = MakeObject(completionInfo, "TextBar").transform;
            // The length text is tagged so the tutorial can find it.
            completionText = MakeText(textBar, "CompletionText", TAG_COASTER_LENGTH);

            suggestedActionText = MakeText(editHUD.transform, "SuggestedActionText", null);
            // Localized once, when the HUD is built.
            suggestedActionText.text = Localization.Instance.GetLocalizedString("view__coaster_builder__suggested_action");
            infoPanel = MakeObject(editHUD.transform, "InfoPanel");
            infoText = MakeText(infoPanel.transform, "InfoText", null);
            selectedInsertText = MakeText(editHUD.transform, "SelectedInsertText", null);

            runTestHUD = MakeObject(hudElements, "RunTestHUD");
            runTestStatsText = MakeText(runTestHUD.transform, "StatsText", null);
            // The results view gets its own object under the run-test HUD, so it hides together
            // with that HUD.
            einResultsView = MakeObject(runTestHUD.transform, "EINResults").AddComponent<CoasterEditEINResultsView>();
            // The run-test HUD's two buttons are not kept in fields; they are reached only through
            // their click listeners.
            MakeButton(runTestHUD.transform, "BackToEditButton", null, UI_BackToEditButton);
            MakeButton(runTestHUD.transform, "ExitButton", null, UI_ExitRunTestButton);

            // The edit HUD starts visible; the run-test HUD and the info panel start hidden.
            runTestHUD.SetActive(false);
            infoPanel.SetActive(false);
        }

        private static GameObject MakeObject(Transform parent, string name)
        {
            // Made with a RectTransform so it can be laid out under the UI canvas. Passing false
            // to SetParent keeps the object's local position, rotation and scale rather than its
            // world placement.
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }

        private static Button MakeButton(Transform parent, string name, string tag, UnityAction onClick)
        {
            GameObject go = MakeObject(parent, name);
            if (tag != null)
            {
                // Unity throws when an object is given a tag that is not in the project's tag
                // list, so every tag passed here must be defined there.
                go.tag = tag;
            }
            // The Image is the graphic that receives the click; without a graphic the button
            // cannot be hit by UI raycasts.
            go.AddComponent<Image>();
            Button button = go.AddComponent<Button>();
            button.onClick.AddListener(onClick);
            return button;
        }

        private static Text MakeText(Transform parent, string name, string tag)
        {
            GameObject go = MakeObject(parent, name);
            if (tag != null)
            {
                go.tag = tag;
            }
            // Returned with its text empty; callers set it later, as UpdateLength and ShowInfo do.
            return go.AddComponent<Text>();
        }

        #endregion
    }
}
