namespace Copper.Module.ViewManagerSystem
{
    /// <summary>
    /// Called when a button of a game dialog is pressed, with the data the dialog carries for it.
    /// </summary>
    public delegate void GameDialogCallback(object data);
}
