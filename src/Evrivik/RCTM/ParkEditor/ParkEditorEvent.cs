/*
 * Park editor events travel through EventSystem.Dispatch, which delivers them only to observers
 * registered for this enum type.
 */
namespace Evrivik.RCTM.ParkEditor
{
    /// <summary>
    /// What happens while the park is edited: building, moving, painting, selecting and
    /// changing entities.
    /// </summary>
    public enum ParkEditorEvent
    {
        /// <summary>
        /// No member sets its number, so values count up from 0 in declared order, and inserting or
        /// reordering a member shifts every later value.
        /// </summary>
        BuildingNewParkEntity,
        DragBuildingNewParkEntity,
        BeginConstructionOnParkEntity,
        ConfirmButtonPressed,
        CancelButtonPressed,
        RotateButtonPressed,
        DeleteButtonPressed,
        SwapEntity,
        ParkEntitySelected,
        ParkChanged,
        CardUpgraded,
        CoasterBuilderEnter,
        BuildingCoasterStart,
        BuildingCoasterEnded,
        CoasterDeleted,
        MovingParkEntityStart,
        MovingParkEntityEnded,
        PaintingPathStart,
        PaintingPathEnded,
        PaintingFenceStarted,
        PaintingFenceEnded,
        ExpansionSlotPurchased,
        SimulationCalculationFinished,
    }
}
