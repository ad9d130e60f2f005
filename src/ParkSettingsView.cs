/*
 * Declares a park settings screen as a BaseView, with inspector-assigned input fields for object
 * counts and for grid, tile and zoom values, toggles for shadows, kept object counts and a debug
 * presim option, and a load park button; its public handlers have empty bodies.
 */
using UnityEngine;
using Evrivik.RCTM.GeneratedEnums;
using UnityEngine.UI;
using Evrivik.RCTM;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.Views;

public class ParkSettingsView : BaseView
{
    [SerializeField] private InputField totalObjectsText;
    [SerializeField] private GameObject objectCountInputPrefab;
    [SerializeField] private GameObject listObjectSizeCount;
    [SerializeField] private GameObject listObjectViewport;
    [SerializeField] private InputField gridSizeInputField;
    [SerializeField] private InputField tileSizeInputField;
    [SerializeField] private InputField zoomOutInputField;
    [SerializeField] private InputField zoomInInputField;
    [SerializeField] private Toggle shadowsSetting;
    [SerializeField] private Toggle keepObjectCounts;
    [SerializeField] private Button loadParkButton;
    [SerializeField] private Toggle debugPresimSetting;

    private UserSettingsData userSettings;

    //Grid Methods
    public void GridSizeInputChange() {}
    /// <summary>
    /// Data passed to this view is ignored, since the override does nothing.
    /// </summary>
    public override void UpdateView(object data) {}

    //UI Method for debug
    public void UI_GeneratePark() {}
    public void UI_LoadPark() {}
    public void UI_LoadCoasterBuilder() {}
    public void UI_ChangePlayerLevel() {}
}
