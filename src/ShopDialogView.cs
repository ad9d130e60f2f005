/*
 * Shows a popup for one shop card. UpdateView takes a ShopDialog, keeps it, and gives the embedded
 * card view the pack of the dialog's button before refreshing it. The open and close transitions
 * play the popup sounds.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Sound;
using UnityEngine;


public class ShopDialogView : GameDialogView {
    [SerializeField] private ShopButton cardView;
    private ShopDialog dialog;

    public ShopDialogView() {
        viewId = Constants.ViewIDs.SHOP_DIALOG_VIEW;
    }

    public override void UpdateView(object data) {
        base.UpdateView(data);

        var dial = data as ShopDialog;

        // Data that is not a ShopDialog, null included, leaves the previous dialog and card
        // unchanged after the base update.
        if (dial == null) {
            return;
        }

        dialog = dial;
        cardView.shopPack = dialog.shopButton.shopPack;
        cardView.Refresh();
    }

	public override void TransitionIn (ViewTransitionComplete onInComplete)
	{
		Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX (Evrivik.RCTM.Sound.SoundManager.Instance.SoundBank.PopupOpen);
		base.TransitionIn (onInComplete);
	}

	public override void TransitionOut (ViewTransitionComplete onOutComplete)
	{
		Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX (Evrivik.RCTM.Sound.SoundManager.Instance.SoundBank.PopupClose);
		base.TransitionOut (onOutComplete);
	}
}


public class ShopDialog : GameDialog {
    public ShopButton shopButton;

    public ShopDialog(string message, ShopButton shopButton) : base(message) {
        this.shopButton = shopButton;
    }
}
