namespace Evrivik.RCTM.GameState
{
    /// <summary>
    /// Changes of the game's state: loading, entering and leaving the park, and the editing
    /// modes.
    /// </summary>
    public enum GameStateEvent
    {
        ParkLoading,
        ParkBeingEntered,
        ParkEntered,
        ParkExited,
        ReloadParkRequested,
        // The park has been cleared for a reload; the editor reports it as ShouldReloadPark.
        ParkCleared,
        ShouldReloadPark = ParkCleared,
        NormalGameState,
        CleanUIGameState,
        ParkEditorState,
        OpenParkEditorHUDView,
        TerraformEditorState,
        HeatmapsState,
        QuitHeatmapsState,
        CoasterBuildingState,
        QuitCoasterBuildingState,
        CheckParkEntitiesConnections,
        // The game is back to play: the normal state under the name the popups listen for.
        GameStateChangedToPlay = NormalGameState,
    }
}
