/*
 * Names the coaster builder's commands as enum values, numbered by the language from 0 in
 * declaration order, so inserting or reordering members shifts the number of every later one.
 */
namespace Evrivik.RCTM.ParkEditor
{
    /// <summary>
    /// The coaster builder's commands.
    /// </summary>
    public enum CoasterBuildingEvent
    {
        /// <summary>
        /// As value 0, this is also the default of any unset CoasterBuildingEvent.
        /// </summary>
        ExitCoasterBuilder,
        ExitCoasterBuilderFromRunTestMode,
        CoasterBuildingToggleOn,
        CameraToggleOn,
        SwitchCoasterBuilderModeEditToRunTestMode,
        SwitchCoasterBuilderModeRunTestToEditMode,
        RemoveNode,
        UnselectNode,
        DeselectSuperNode,
        SelectLastSuperNode,
        ToggleInfluenceType,
        ToggleBlockMeshes,
        OpenSpecialInsertSelectionView,
        OpenStationModifierSelectionView,
        OpenTrainModifierSelectionSelectionView,
        AddSpecialInsert,
        RemoveSpecialInsert,
        MirrorSpecialPiece,
        ChangeStationModifier,
        ChangeTrainModifier,
    }
}
