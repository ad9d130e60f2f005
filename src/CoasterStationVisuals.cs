using Evrivik.RCTM;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;
using System.Collections.Generic;
using UnityEngine;
using Resources = UnityEngine.Resources;

/// <summary>
/// Component used to control the visuals of a ride station
/// </summary>
public class CoasterStationVisuals : MonoBehaviour 
{
    /// <summary>
    /// Stays None until InitializeValues runs, which is how HasBeenInitialized tells a set-up
    /// component from a fresh one.
    /// </summary>
    private CoasterTypeEnum coasterType;
    private GameObject stationModel;
    /// <summary>
    /// Set while a modifier model is loading, so a late standard-model callback cannot replace it.
    /// </summary>
    private bool hasModifierLoadBeenRequested;


    /// <summary>
    /// Initializes the componentes.
    /// </summary>
    protected void Awake()
    {
        coasterType = CoasterTypeEnum.None;
        stationModel = null;
    }

    /// <summary>
    /// Determines whether this instance has been initialized.
    /// </summary>
    public bool HasBeenInitialized()
    {
        return coasterType != CoasterTypeEnum.None;
    }

    /// <summary>
    /// Initializes all the values.
    /// </summary>
    /// <param name="coasterType">Identification name.</param>
    public void InitializeValues(CoasterTypeEnum coasterType)
    {
        // Only the first call takes effect, so the coaster type cannot change later on the same
        // component.
        if (HasBeenInitialized())
        {
            return;
        }

        this.coasterType = coasterType;

        // Takes over the model that came with the prefab, so the next step destroys it and does
        // not leave two models.
        FindAndAssignCurrentModel();

        ChangeToBasicStationVisuals();
    }

    /// <summary>
    /// Changes to the standard ride visuals.
    /// </summary>
    public void ChangeToBasicStationVisuals()
    {
        // Runs before any load starts, so a model that arrives later is the only one attached.
        DestroyCurrentModel();

        int totalStationDataInDatabase = CardDatabase.CoasterStationDatabase.Count;
        for (int i = 0; i < totalStationDataInDatabase; i++)
        {
            // Every database entry with this coaster type starts a load; with more than one match,
            // each loaded model replaces the one before it.
            if (CardDatabase.CoasterStationDatabase[i].coasterType == coasterType)
            {
                CoasterStationData coasterStationData = CardDatabase.CoasterStationDatabase[i];
                // Checks if the station visual resource prefab loaded successfully
                var stationPrefab = Resources.Load<GameObject>(CoasterEditor.CoasterResourcesFolder + CoasterEditor.CoasterStationResourcesFolder + coasterStationData.identificationName);

                // A local Resources prefab is used directly; the bundle download is the fallback,
                // and its callback may arrive later.
                if (stationPrefab == null)
                {
                    // Download the station prefab from the asset bundle
					ResourceLoader.GetPrefabFromAsset(coasterStationData.identificationName, false, OnStationPrefabLoaded);
                }
                else
                {
                    // Instantiate the prefab
                    OnStationPrefabLoaded(false, stationPrefab);
                }
            }
        }
    }

    /// <summary>
    /// Called when the station prefab is loaded.
    /// </summary>
    /// <param name="prefab">Loaded prefab.</param>
	void OnStationPrefabLoaded (object callbackParameter, GameObject prefab)
	{
        // The callback parameter is a boxed bool: true for a modifier load, false for the standard
        // model.
        bool isModifier = (bool)callbackParameter;
        // This fix is necessary because the asset bundle is always downloaded one last time when exiting the ride
        if (hasModifierLoadBeenRequested && !isModifier)
        {
            // A standard-model load that finishes while a modifier is pending is dropped, so the
            // modifier model wins.
            return;
        }

            // A null prefab (a failed load) leaves the component with no model, because the old
            // one has already been destroyed.
            if (prefab != null)
            {
                // Instantiate the original model to be used in this visual component
                DestroyCurrentModel();
                stationModel = Object.Instantiate(prefab);

                // Set the parent
                stationModel.transform.SetParent(this.transform, false);

                // Unload the resources
                ResourceLoader.UnloadAssetBundle(prefab.name);
            }

        // Reset flag
        if (isModifier)
        {
            // Cleared only after the modifier load finishes, so standard loads are blocked for the
            // whole time the modifier is pending.
            hasModifierLoadBeenRequested = false;
        }
    }

    /// <summary>
    /// Changes to the ride visuals using a modifier identification name.
    /// </summary>
    /// <param name="stationIdentificationName">The modifier identification name.</param>
    public void ChangeStationVisuals(string stationIdentificationName)
    {
        // Modifier visuals need a known coaster type, so calls made before InitializeValues are
        // ignored.
        if (!this.HasBeenInitialized())
        {
            return;
        }

        DestroyCurrentModel();

        // Sets the flag
        hasModifierLoadBeenRequested = true;

        // Checks if the station modifier prefab loaded successfully
        var stationModifierPrefab = Resources.Load<GameObject>(CoasterEditor.CoasterResourcesFolder + CoasterEditor.CoasterStationResourcesFolder + stationIdentificationName);

        if (stationModifierPrefab == null)
        {
            ResourceLoader.GetPrefabFromAsset(stationIdentificationName, true, OnStationPrefabLoaded);
        }
        else
        {
            OnStationPrefabLoaded(true, stationModifierPrefab);
        }
    }

    /// <summary>
    /// Finds the model spawned by the original prefab and assigns it.
    /// </summary>
    private void FindAndAssignCurrentModel()
    {
        // Search for the first child with a mesh renderer
        List<Transform> childTransforms = new List<Transform>();
        // Inactive children are included, and the root transform itself is in the list, so a
        // renderer on this object counts too.
        gameObject.transform.GetComponentsInChildren(true, childTransforms);
        if (childTransforms.Count > 0)
        {
            for (int i = 0; i < childTransforms.Count; i++)
            {
                if (childTransforms[i].GetComponent<MeshRenderer>() != null)
                {
                    // The first transform with a MeshRenderer, in hierarchy order, is taken as the
                    // model; any others stay untouched.
                    stationModel = childTransforms[i].gameObject;
                    return;
                }
            }
        }
    }

    // Destroys the current active model attached to this visual
    private void DestroyCurrentModel()
    {
        // Destroy the current one if already exists
        if (stationModel != null)
        {
            // Destroy is deferred to the end of the frame, so clearing the reference stops a
            // second destroy of the same object.
            Destroy(stationModel);
            stationModel = null;
        }
    }
}
