namespace Evrivik.RCTM.ParkEditor
{
    /// <summary>
    /// The terraform editor's buttons and the world changes it makes.
    /// </summary>
    public enum TerraformEditorEvent
    {
        CancelButtonPressed,
        CameraToggleOn,
        PaintPathToggleOn,
        PaintGrassToggleOn,
        FenceToggleOn,
        WorldChanged,
    }
}
