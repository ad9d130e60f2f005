namespace Evrivik.RCTM.Views
{
	/// <summary>
	/// The park's own view (UIParkEditorView), the bottom layer under the HUD while the park is
	/// played; full-screen views take it away and put it back when they close. It holds nothing:
	/// the park behind it is the scene.
	/// </summary>
	public class UIParkEditorView : BaseView
	{
	}
}
