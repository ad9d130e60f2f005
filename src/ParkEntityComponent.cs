/*
 * Builds and drives the scene object of one park entity. A static loader creates an empty
 * GameObject with this component, loads the model prefab from Resources or through ResourceLoader,
 * parents an instance and reports back through the stored callback; InitializeParkEntity then
 * links the ParkEntity, moves the model under a visual parent and may build area-of-influence
 * tiles. While placing, it lays out direction arrows and a green/red tile grid. Effects are found
 * by walking the child hierarchy by tag, with looping 3D sounds kept by id so they can be stopped,
 * and coroutines on CoroutineRunner pulse highlights, end upgrade effects and spread night-light
 * changes over frames.
 */
using Copper.Utils;
using DG.Tweening;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Utils;
using System.Collections;
using System.IO;
using UnityEngine;

public class ParkEntityComponent : MonoBehaviour
{
	/// <summary>
	/// Prefix under Resources where a model prefab named by the card's identification name is
	/// looked for first.
	/// </summary>
	private const string RESOURCE_ASSET_PATH = "Items/";
	private const string TAG_PARK_ENTITY_EXTRA = "ParkEntityExtra";
	private const string TAG_PARK_ENTITY_BROKEN_VFX = "BrokenVFX";
	private const string TAG_PARK_ENTITY_COLLECT_VFX = "SoftCollectVFX";
	private const string TAG_PARK_ENTITY_UPGRADE_VFX = "CardUpgradeVFX";
	private const string TAG_PARK_ENTITY_PLACED_VFX = "EntityPlacedVFX";
	private const string TAG_PARK_COASTER_CLOSE_TRACK_VFX = "CloseTrackVFX";
	private const string TAG_PROP_LIGHT_VFX = "PropLightVFX";
	/// <summary>
	/// Substring, not an exact tag: SetTintColorAndLevel skips any renderer whose tag contains it,
	/// which covers every VFX tag above.
	/// </summary>
	private const string TAG_VFX_MARKER = "VFX";

	private const string ANIMATION_PARAMETER_PAUSED = "Paused";

  
    private readonly string AOI_GAMEOBJECT_NAME = "AreaOfInfluenceTiles";
	private readonly string MAIN_TEXTURE_PROPERTY_NAME = "_MainTex"; 
	/// <summary>
	/// Half-alpha tint given to broken particles when they start; the fade color below keeps the
	/// RGB and only drops alpha to zero.
	/// </summary>
	private readonly Color BROKEN_VFX_DEFAULT_COLOR = new Color(0.5f, 0.5f, 0.5f, 0.5f);
	private readonly Color BROKEN_VFX_FADE_COLOR = new Color(0.5f, 0.5f, 0.5f, 0f);

	/// <summary>
	/// Used both as the audible range passed to the 3D sound calls and as the camera-to-entity
	/// distance within which peep sounds play.
	/// </summary>
	private const int DISTANCE_FOR_PEEPS_SOUND = 75;
	private const float ZOOM_RATIO_FOR_SOUND = 0.5f;

	/// <summary>
	/// Seconds between AddCash calls in Update, not a rate per second.
	/// </summary>
	private const float CashUpdateFrequency = 3;
	/// <summary>
	/// Seconds an upgrade effect runs before the coroutines stop its particles or hide its object
	/// and stop the fireworks loop.
	/// </summary>
	private const float VFX_UPGRADE_LENGHT_IN_SECONDS = 20f;

	public GameObject areaOfInfluenceTiles;

	/// <summary>
	/// Id of the looping broken sound; SetBrokenVFX and OnDestroy stop it, so it must hold the
	/// latest loop started.
	/// </summary>
	private int brokenSoundId;
	/// <summary>
	/// Only one id is kept, so every timed stop acts on the most recent fireworks loop.
	/// </summary>
	private int upgradeSoundId;

	/// <summary>
	/// Makes the first Update pay out at once instead of waiting a full period.
	/// </summary>
	private bool firstUpdate = true;

    protected const string PARK_ENTITY_PREFABS_PATH = "Environment/ParkEntity_Editing";
    protected const string PARK_ENTITY_MOVING_ARROWS_NAME = "ParkEntity_MovingArrow";
    protected const string PARK_ENTITY_MOVING_TILES_GREEN_NAME = "ParkEntity_GreenTile";
    protected const string PARK_ENTITY_MOVING_TILES_RED_NAME = "ParkEntity_RedTile";
    protected const string PARK_ENTITY_MOVING_TILES_CYAN_NAME = "ParkEntity_CyanTile";

    /// <summary>
    /// Set by the static loader to the ParkEntity's callback; called once the prefab has loaded,
    /// with null if loading failed.
    /// </summary>
    private System.Action<ParkEntityComponent> OnParkEntityComponentCreatedAction;

    protected GameObject[] movingArrows;
	protected GameObject movingTilesParent;
	/// <summary>
	/// Indexed [horizontal][vertical], matching the bool grid passed to CreateOrUpdateMovingTiles;
	/// null until the first grid is built.
	/// </summary>
	protected GameObject[][] movingTiles;
	protected ParkEntity parkEntity;
	/// <summary>
	/// Gives the four arrow slots, one per side, before any arrow is made; DestroyMovingArrows
	/// empties them again.
	/// </summary>
	public ParkEntityComponent()
	{
		movingArrows = new GameObject[4];
	}

    /// <summary>
    /// Returns nothing: the component is handed back only through the callback. A prefab found
    /// under Resources is used synchronously; otherwise ResourceLoader gets OnPrefabLoaded as its
    /// callback with peData as its parameter.
    /// </summary>
    public static void LoadAndGetParkEntityGameObjectFromPrefab(BaseCardData peData, ParkEntity parkEntity)
    {
        string parkEntityIdentificationName = peData.identificationName;
        GameObject parkEntityGameObject = new GameObject(peData.identificationName);
        ParkEntityComponent parkEntityComponent = parkEntityGameObject.AddComponent<ParkEntityComponent>();

        parkEntityComponent.OnParkEntityComponentCreatedAction = parkEntity.OnParkEntityComponentInitialized;

        GameObject prefab = null;
        prefab = (GameObject)Resources.Load(RESOURCE_ASSET_PATH + parkEntityIdentificationName);
        if (prefab == null)
        {
            ResourceLoader.GetPrefabFromAsset(parkEntityIdentificationName, peData, parkEntityComponent.OnPrefabLoaded);
        }
        else
        {
            parkEntityComponent.OnPrefabLoaded(peData, prefab);
        }
    }

	/// <summary>
	/// The callback parameter must be a BaseCardData when park entities are loaded, since it is
	/// cast to read the bundle name. On a null prefab the caller is told with null and the empty
	/// GameObject is left without a model.
	/// </summary>
	private void OnPrefabLoaded(object callbackParameter, GameObject prefab)
	{
        if (prefab == null)
        {
            if(OnParkEntityComponentCreatedAction != null)
            {
                OnParkEntityComponentCreatedAction(null);
            }
            return;
        }

		GameObject modelInstance = Instantiate(prefab);
		modelInstance.transform.SetParent(gameObject.transform);
		// Drops the "(Clone)" suffix so InitializeParkEntity can find the model child by name.
		modelInstance.name = prefab.name;

        if (OnParkEntityComponentCreatedAction != null)
        {
            OnParkEntityComponentCreatedAction(this);
        }

        // The bundle is unloaded only after the park's entities have finished loading, and only
        // after the instance has been made from it.
        if (ParkManager.currentParkManager.LoadedParkEntities)
        {
            ResourceLoader.UnloadAssetBundle(((BaseCardData)callbackParameter).identificationName, false);
        }
	}

    /// <summary>
    /// Needs OnPrefabLoaded to have parented the model first: FindChild looks up a child with this
    /// object's own name, which matches when the prefab's name equals the identification name.
    /// </summary>
    public void InitializeParkEntity(ParkEntity parkEntity)
    {
        this.parkEntity = parkEntity;
        this.parkEntity.gameObject = this.gameObject;

        this.parkEntity.parkEntityModels = this.transform.FindChild(this.name).gameObject;

        this.parkEntity.visualComponentsParent = new GameObject("VisualComponentsParent");
        this.parkEntity.visualComponentsParent.transform.SetParent(this.parkEntity.gameObject.transform);
        // The model now sits under VisualComponentsParent, which also receives the influence
        // tiles, so visuals can be handled as one subtree.
        this.parkEntity.parkEntityModels.transform.SetParent(this.parkEntity.visualComponentsParent.transform);

		if (ParkEntityIdentityHelper.DoesParkEntityDataInfluenceOthers(parkEntity.parkEntityData))
        {
            CreateRadiusOfInfluenceTiles();
        }

		BasicBrick brick = parkEntity.construction.GetBrick<BasicBrick>();
		if(brick != null)
			brick.PlaySoundOnPeep += PlaySoundOnPeeps;

		// Night lights are only switched on at creation; in daytime the materials keep whatever
		// value the prefab has.
		if(ParkManager.currentPark != null && ParkManager.currentPark.IsNightTime() == true)
		{
			CoroutineRunner.RunCoroutine(SetNightLightsState());
		}
    }

    public ParkEntity ParkEntity
    {
        get
        {
            return parkEntity;
        }
    }

    /// <summary>
    /// Assumes InitializeParkEntity ran, as parkEntity is used without a null check. The ParkEntity
    /// is disposed here, so it must not be used once this object is destroyed.
    /// </summary>
    public void OnDestroy()
    {
        BasicBrick brick = parkEntity.construction.GetBrick<BasicBrick>();
        
		if(brick != null)
            brick.PlaySoundOnPeep -= PlaySoundOnPeeps;

		SoundManager.Instance.StopLoopingSound3D(brokenSoundId);

		parkEntity.Dispose();
        parkEntity = null;
    }

	/// <summary>
	/// Only builds when slot 0 is empty, so repeated calls keep the existing arrows. Offsets put
	/// each arrow half a tile beyond the footprint edge: a 3-wide entity gives (1 + 3) / 2 = 2 tile
	/// widths from the center.
	/// </summary>
	public void CreateMovingArrows()
	{
		if (movingArrows[0] == null)
		{
			int ArrowOffsetX = (int)(((1 + parkEntity.GetHorizontalSize()) / 2.0f) * Tile.width);
			int ArrowOffsetZ = (int)(((1 + parkEntity.GetVerticalSize()) / 2.0f) * Tile.width);

			var ArrowPositions = new Vector3[] 
			{
				new Vector3(0f,             2f, ArrowOffsetZ),
				new Vector3(ArrowOffsetX,   2f, 0f),
				new Vector3(0f,             2f, -ArrowOffsetZ),
				new Vector3(-ArrowOffsetX,  2f, 0f),
			};

			var rotation = parkEntity.GetRotation();
			for (int i = 0; i < movingArrows.Length; i++)
			{
                // Each arrow is a new instance under this object, so arrows move with the entity
                // until DestroyMovingArrows removes them.
                movingArrows[i] = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>(Path.Combine(PARK_ENTITY_PREFABS_PATH, PARK_ENTITY_MOVING_ARROWS_NAME)));
				movingArrows[i].transform.SetParent(gameObject.transform);

				movingArrows[i].transform.rotation = Quaternion.Euler(0f, ParkConstants.ConvertRotationAngleMultiplierToAngle(rotation), 0f);
				// Arrow i takes the slot indexed by the current rotation value, which then steps
				// by one and wraps to Rotated_0 once it reaches 4, so the four arrows cover the
				// four sides with yaws matching their order.
				movingArrows[i].transform.localPosition = ArrowPositions[(int)rotation];

				rotation = (ParkConstants.RotationAngleMultiplier)((int)rotation + 1);
				if ((int)rotation >= 4)
					rotation = ParkConstants.RotationAngleMultiplier.Rotated_0;
			}
		}
	}

    /// <summary>
    /// Skips objects not yet initialized; otherwise the pause flag, ride extras and tiled lighting
    /// follow ShouldBeAnimated each time the object is re-enabled.
    /// </summary>
    public void OnEnable()
    {
        if (parkEntity == null)
        {
            return;
        }

        bool animationEnabled = parkEntity.ShouldBeAnimated();

        SetAnimationEnabled(animationEnabled);
        SetExtrasInRideEnabled(animationEnabled);
		SetAnimationEnabled(animationEnabled);
		SetLightingAnimationEnabled(animationEnabled);
    
    }

	public void DestroyMovingArrows()
	{
		if (movingArrows[0] != null)
		{
			for (int i = 0; i < movingArrows.Length; i++)
			{
				Destroy(movingArrows[i]);
				movingArrows[i] = null;
			}
		}
	}

	/// <summary>
	/// Cells are reused between calls and only rebuilt when a cell's name doesn't match its wanted
	/// color. An empty outer or first inner array leaves the current tiles unchanged.
	/// </summary>
	public void CreateOrUpdateMovingTiles(bool[][] availableTiles)
	{	
		if (availableTiles == null || availableTiles.Length == 0 || availableTiles[0].Length == 0)
		{
			return;
		}

		// Both the outer length and every inner length are compared; any change recreates the
		// whole array.
		if (movingTiles != null && availableTiles.Length != movingTiles.Length)
		{
			// The restriction of movement happened in destructive way. Recreate the whole array.
			DestroyMovingTiles();
		}
		for (int i = 0; movingTiles != null && i < movingTiles.Length; i++)
		{
			if (movingTiles[i].Length != availableTiles[i].Length)
			{
				DestroyMovingTiles();
				break;
			}
		}

		if (movingTiles == null)
		{
			movingTiles = new GameObject[availableTiles.Length][];
			for (int i = 0; i < availableTiles.Length; i++)
			{
				movingTiles[i] = new GameObject[availableTiles[i].Length];
			}

			// Built only alongside a new array, so parent and array are created and destroyed
			// together.
			movingTilesParent = new GameObject("MovingTiles");
			movingTilesParent.transform.SetParent(this.transform);

			// World rotation is reset so the grid stays axis-aligned even when the entity is
			// rotated.
			movingTilesParent.transform.rotation = Quaternion.identity;
		}

		string greenTileName = Path.Combine(PARK_ENTITY_PREFABS_PATH, PARK_ENTITY_MOVING_TILES_GREEN_NAME);
		string redTileName = Path.Combine(PARK_ENTITY_PREFABS_PATH, PARK_ENTITY_MOVING_TILES_RED_NAME);

		float TileSize = 5f;
		// Sizes are integers, so the halving truncates before scaling: width 3 gives 10, width 2
		// also gives 10.
		float GameObjectOffsetX = 10f * (parkEntity.GetHorizontalSize() / 2);
		float GameObjectOffsetZ = 10f * (parkEntity.GetVerticalSize() / 2);

		Vector2 PotentialPosition = new Vector2(
            this.transform.position.x - GameObjectOffsetX,
            this.transform.position.z - GameObjectOffsetZ);

		// Centers the grid on the entity: width 3 starts at offset 0, giving tiles at x-10, x,
		// x+10; width 2 starts at 5, giving x-5 and x+5. The tile count comes from the grid passed
		// in.
		float firstPositionOffsetX = (parkEntity.GetHorizontalSize() % 2) != 0 ? 0f : TileSize;

		for (int horizontalIndex = 0; horizontalIndex < availableTiles.Length; horizontalIndex++)
		{
			// Reset for each column so every column starts at the same Z.
			float firstPositionOffsetZ = (parkEntity.GetVerticalSize() % 2) != 0 ? 0f : TileSize;

			for (int verticalIndex = 0; verticalIndex < availableTiles[horizontalIndex].Length; verticalIndex++)
			{
				if (movingTiles[horizontalIndex][verticalIndex] != null)
				{
					if ((availableTiles[horizontalIndex][verticalIndex] == true && movingTiles[horizontalIndex][verticalIndex].name != PARK_ENTITY_MOVING_TILES_GREEN_NAME)
						|| (availableTiles[horizontalIndex][verticalIndex] == false && movingTiles[horizontalIndex][verticalIndex].name != PARK_ENTITY_MOVING_TILES_RED_NAME))
					{
						Destroy(movingTiles[horizontalIndex][verticalIndex]);
						movingTiles[horizontalIndex][verticalIndex] = null;
					}
				}
				if (movingTiles[horizontalIndex][verticalIndex] == null)
				{
					movingTiles[horizontalIndex][verticalIndex] = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>(availableTiles[horizontalIndex][verticalIndex] ? greenTileName : redTileName));
					movingTiles[horizontalIndex][verticalIndex].transform.SetParent(movingTilesParent.transform);
				}

				// Set in world space just above ground (0.1) so tiles don't flicker against the
				// terrain.
				movingTiles[horizontalIndex][verticalIndex].transform.position = new Vector3(PotentialPosition.x + firstPositionOffsetX, 0.1f, PotentialPosition.y + firstPositionOffsetZ);

				firstPositionOffsetZ += TileSize * 2;
			}

			firstPositionOffsetX += TileSize * 2;
		}
	}

	/// <summary>
	/// Leaves movingTiles null so the next CreateOrUpdateMovingTiles rebuilds the array and parent
	/// from scratch.
	/// </summary>
	public void DestroyMovingTiles()
	{
		if (movingTiles != null)
		{
			for (int firstCollumn = 0; firstCollumn < movingTiles.Length; firstCollumn++)
			{
				for (int secondCollumn = 0; secondCollumn < movingTiles[firstCollumn].Length; secondCollumn++)
				{
					Destroy(movingTiles[firstCollumn][secondCollumn]);
					movingTiles[firstCollumn][secondCollumn] = null;
				}
			}

			movingTiles = null;

			Destroy(movingTilesParent);
			movingTilesParent = null;
		}
	}

	public void SetExtrasInRideEnabled(bool enabled = true)
	{
		SetExtrasInRideEnabledRecursive(this.transform, enabled);
	}

	/// <summary>
	/// Search stops at a tagged child: its descendants are not visited, so nested extras follow
	/// their tagged parent.
	/// </summary>
	private void SetExtrasInRideEnabledRecursive(Transform currentTransform, bool enabled = true)
	{
        for (int i = 0; i < currentTransform.childCount; ++i)
        {
            Transform childTransform = currentTransform.GetChild(i);

            if (childTransform.CompareTag(TAG_PARK_ENTITY_EXTRA))
            {
                childTransform.gameObject.SetActive(enabled);
			}
			else
			{
				SetExtrasInRideEnabledRecursive(childTransform, enabled);
			}
		}
	}
	
	public void SetAnimationEnabled(bool animationEnabled = true)
	{
		Animator animator = GetComponentInChildren<Animator>();
		if(animator != null)
		{
			animator.SetBool(ANIMATION_PARAMETER_PAUSED, !animationEnabled);
		}
	}

	/// <summary>
	/// Stops any earlier broken loop first, so repeated calls never stack sounds; turning broken
	/// off only stops it.
	/// </summary>
	public void SetBrokenVFX(bool broken = true)
	{
		SoundManager.Instance.StopLoopingSound3D(brokenSoundId);

		if (broken)
		{
			brokenSoundId = SoundManager.Instance.PlayLoopingSound3D(SoundManager.Instance.SoundBank.Broken3D, this.transform.position, DISTANCE_FOR_PEEPS_SOUND, 1f);
		}

		SetBrokenVFXRecursive(this.transform, broken);
	}

	private void SetBrokenVFXRecursive(Transform currentTransform, bool broken)
	{
		for (int i = 0; i < currentTransform.childCount; ++i)
		{
			Transform childTransform = currentTransform.GetChild(i);
			if (childTransform.CompareTag(TAG_PARK_ENTITY_BROKEN_VFX))
			{
				// A tagged particle object is expected to carry a Renderer as well, since its
				// material tint is set.
				ParticleSystem particleSystem = childTransform.GetComponent<ParticleSystem>();
				Renderer renderer = childTransform.GetComponent<Renderer>();
				if (particleSystem != null)
				{
					if (broken)
					{
						renderer.material.SetColor("_TintColor", BROKEN_VFX_DEFAULT_COLOR);
						particleSystem.Play();
					}
					else
					{
						// Fades the tint to zero alpha over two seconds with DOTween while
						// emission stops, so existing particles vanish instead of popping.
						renderer.material.DOColor(BROKEN_VFX_FADE_COLOR, "_TintColor", 2f);
						particleSystem.Stop();
					}
				}
				else
				{
					// Tagged objects without a particle system are simply shown or hidden to match
					// the broken state.
					childTransform.gameObject.SetActive(broken);
				}
			}
			else
			{
				SetBrokenVFXRecursive(childTransform, broken);
			}
		}
	}

	public void PlayPlacedVFX()
	{
		SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Drop, 1);

		PlayPlacedVFXRecursive(this.transform);
	}

	/// <summary>
	/// Plays every tagged particle system or activates tagged plain objects; nothing here hides
	/// them again.
	/// </summary>
	private void PlayPlacedVFXRecursive(Transform currentTransform)
	{
		for (int i = 0; i < currentTransform.childCount; ++i)
		{
			Transform childTransform = currentTransform.GetChild(i);
			if (childTransform.CompareTag(TAG_PARK_ENTITY_PLACED_VFX))
			{
				ParticleSystem particleSystem = childTransform.GetComponent<ParticleSystem>();
				if (particleSystem != null)
				{
					particleSystem.Play();
				}
				else
				{
					childTransform.gameObject.SetActive(true);
				}
			}
			else
			{
				PlayPlacedVFXRecursive(childTransform);
			}
		}
	}

	public void PlayTrackCloseVFX()
	{
		PlayTrackCloseVFX(this.transform);
	}

	/// <summary>
	/// Overload of the public method; walks the same tag search as the other effect methods.
	/// </summary>
	private void PlayTrackCloseVFX(Transform currentTransform)
	{
		for (int i = 0; i < currentTransform.childCount; ++i)
		{
			Transform childTransform = currentTransform.GetChild(i);
			if (childTransform.CompareTag(TAG_PARK_COASTER_CLOSE_TRACK_VFX))
			{
				ParticleSystem particleSystem = childTransform.GetComponent<ParticleSystem>();
				if (particleSystem != null)
				{
					particleSystem.Play();
				}
				else
				{
					childTransform.gameObject.SetActive(true);
				}
			}
			else
			{
				PlayTrackCloseVFX(childTransform);
			}
		}
	}

	public void PlayCollectVFX()
	{
		SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CoinsCollect, 1);

		PlayCollectVFXRecursive(this.transform);
	}

	private void PlayCollectVFXRecursive(Transform currentTransform)
	{
		for (int i = 0; i < currentTransform.childCount; ++i)
		{
			Transform childTransform = currentTransform.GetChild(i);
			if (childTransform.CompareTag(TAG_PARK_ENTITY_COLLECT_VFX))
			{
				ParticleSystem particleSystem = childTransform.GetComponent<ParticleSystem>();
				if (particleSystem != null)
				{
					particleSystem.Play();
				}
				else
				{
					childTransform.gameObject.SetActive(true);
				}
			}
			else
			{
				PlayCollectVFXRecursive(childTransform);
			}
		}
	}

	public void PlayUpgradeVFX()
	{
		PlayUpgradeVFXRecursive(this.transform);
	}

	/// <summary>
	/// The found flag is local to each recursion level, so the fireworks loop is restarted once for
	/// each level that started a stopped particle system. Plain objects are shown and hidden by
	/// timer but start no sound.
	/// </summary>
	private void PlayUpgradeVFXRecursive(Transform currentTransform)
	{
		bool foundAtLeastOneUpgradeVFX = false;

		for (int i = 0; i < currentTransform.childCount; ++i)
		{
			Transform childTransform = currentTransform.GetChild(i);
			if (childTransform.CompareTag(TAG_PARK_ENTITY_UPGRADE_VFX))
			{
				ParticleSystem upgradeParticleSystem = childTransform.GetComponent<ParticleSystem>();
				if (upgradeParticleSystem != null)
				{
					// Particles already playing are left alone, so a second call within the effect
					// length neither restarts them nor starts another timer.
					if (upgradeParticleSystem.isPlaying == false)
					{
						foundAtLeastOneUpgradeVFX = true;
						upgradeParticleSystem.Play();

						CoroutineRunner.RunCoroutine(StopUpgradeVFX(upgradeParticleSystem));
					}
				}
				else
				{
					childTransform.gameObject.SetActive(true);

					CoroutineRunner.RunCoroutine(DisableUpgradeVFX(childTransform.gameObject));
				}
			}
			else
			{
				PlayUpgradeVFXRecursive(childTransform);
			}
		}

		if(foundAtLeastOneUpgradeVFX == true)
		{
			// Only one sound id is stored, so any earlier loop is stopped before a new one starts,
			// and each timed stop then stops the latest loop.
			SoundManager.Instance.StopLoopingSound3D(upgradeSoundId);
			upgradeSoundId = SoundManager.Instance.PlayLoopingSound3D(SoundManager.Instance.SoundBank.CardUpgradeFireworks, this.transform.position, 100, 1f);
		}
	}

	/// <summary>
	/// Runs on CoroutineRunner, so it waits even if this object is disabled; it stops whichever
	/// loop upgradeSoundId holds by then.
	/// </summary>
	private IEnumerator StopUpgradeVFX(ParticleSystem upgradeParticleSystem)
	{
		yield return new WaitForSeconds(VFX_UPGRADE_LENGHT_IN_SECONDS);

		SoundManager.Instance.StopLoopingSound3D(upgradeSoundId);

		upgradeParticleSystem.Stop();
	}

	private IEnumerator DisableUpgradeVFX(GameObject upgradeGameObject)
	{
		yield return new WaitForSeconds(VFX_UPGRADE_LENGHT_IN_SECONDS);

		SoundManager.Instance.StopLoopingSound3D(upgradeSoundId);

		upgradeGameObject.SetActive(false);
	}

	/// <summary>
	/// Only the first AnimateTiledTexture found in the children is started or stopped.
	/// </summary>
	public void SetLightingAnimationEnabled(bool lightingAnimationEnabled = true)
	{
		AnimateTiledTexture tiledTexture = GetComponentInChildren<AnimateTiledTexture>();

		if (tiledTexture != null)
		{
			if(lightingAnimationEnabled)
			{
				tiledTexture.StartUpdatingTiling();
			}
			else
			{
				tiledTexture.StopUpdatingTiling();
			}
		}
	}

    float nextTime;
	/// <summary>
	/// Pays out on the first frame, then at most once every three seconds while the entity is
	/// linked to the entrance and has a collectable brick.
	/// </summary>
	void Update()
	{
		if (firstUpdate || Time.time >= nextTime)
		{
			if(parkEntity != null && parkEntity.ConnectedToEntrance == true)
			{
				CollectableBrick collectableBrick = parkEntity.construction.GetBrick<CollectableBrick>();
				if (collectableBrick != null)
				{                   
                    collectableBrick.AddCash();
                }
            }
			// The timer advances even when no cash is added, so a newly connected entity waits at
			// most one period.
			nextTime = Time.time + CashUpdateFrequency;
		}
		firstUpdate = false;
	}

    /// <summary>
    /// One cyan tile is stretched over footprint plus range on each side: a 2x2 entity with range 1
    /// gives width and height 4, scale (4, 4, 4) and the texture repeated 4x4 so it reads as
    /// separate tiles. Data that isn't InfluenceablePEData keeps range 0.
    /// </summary>
    public void CreateRadiusOfInfluenceTiles()
    {
        float TileSize = 5f;
        float GameObjectOffsetX = 10f * (parkEntity.GetHorizontalSize() / 2);
        float GameObjectOffsetZ = 10f * (parkEntity.GetVerticalSize() / 2);

        int influenceRange = 0;
		if (parkEntity.parkEntityData is InfluenceablePEData)
		{
        	((InfluenceablePEData)parkEntity.parkEntityData).Range(parkEntity.Level, out influenceRange);
		}

        Vector2 PotentialPosition = new Vector2(
            this.gameObject.transform.position.x - GameObjectOffsetX - influenceRange * Tile.width,
            this.gameObject.transform.position.z - GameObjectOffsetZ - influenceRange * Tile.width);

        float firstPositionOffsetX = (parkEntity.GetHorizontalSize() % 2) != 0 ? 0f : TileSize;

        areaOfInfluenceTiles = new GameObject(AOI_GAMEOBJECT_NAME);
        // worldPositionStays false places it at the local origin of VisualComponentsParent, so it
        // follows the entity's position.
        areaOfInfluenceTiles.transform.SetParent(parkEntity.visualComponentsParent.transform, false);
        areaOfInfluenceTiles.transform.rotation = Quaternion.identity;

        // instantiate and setup area tile
        
        GameObject go = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>(Path.Combine(PARK_ENTITY_PREFABS_PATH, PARK_ENTITY_MOVING_TILES_CYAN_NAME)));
        go.transform.SetParent(areaOfInfluenceTiles.transform, false);

        // multiple tiles as 1 - set the scale and the tile size according to size

        int width = parkEntity.GetHorizontalSize() + 2 * influenceRange;
        int height = parkEntity.GetVerticalSize() + 2 * influenceRange;

        go.transform.localScale = new Vector3(width, width, height);
        go.GetComponentInChildren<Renderer>().material.SetTextureScale(MAIN_TEXTURE_PROPERTY_NAME, new Vector2(width, height));


        // Created hidden; ShowAreaOfInfluenceTiles reveals it.
        HideRadiusOfInfluenceTiles();
    }

	public void ShowAreaOfInfluenceTiles()
	{
		if (areaOfInfluenceTiles != null)
        {
            areaOfInfluenceTiles.SetActive(true);
        }
    }

	public void HideRadiusOfInfluenceTiles()
	{
		if (areaOfInfluenceTiles != null)
	    {
	        areaOfInfluenceTiles.SetActive(false);
	    }
	}

	/// <summary>
	/// Destroy takes effect at frame end, but the field points to the rebuilt, hidden object at
	/// once, so show and hide calls reach the new one.
	/// </summary>
	public void UpdateAreaOfInfluenceVisuals()
	{
		Destroy(areaOfInfluenceTiles);
		CreateRadiusOfInfluenceTiles();
	}


	/// <summary>
	/// Ping-pongs the shader level between 1 and 0.5 with ends swapped every half second: at 0.25 s
	/// the value is 0.75. Runs until StopHighlightAnimation stops it.
	/// </summary>
	private IEnumerator HightlightParkEntity()
	{
		float totalTime = 0.5f;
		float timeElapsed = 0.0f;
		float startValue = 1.0f;
		float endValue = 0.5f;

		while (true)
		{
			timeElapsed += Time.deltaTime;
			if (timeElapsed >= totalTime)
			{
				timeElapsed = 0;

				float temp = startValue;
				startValue = endValue;
				endValue = temp;
			}

			float currentValue = Mathf.Lerp(startValue, endValue, timeElapsed / totalTime);

			SetTintColorAndLevel(Color.white, currentValue);
			yield return null;
		}
	}

	private IEnumerator highlightAnimationCoroutine;
	/// <summary>
	/// Stops any running pulse first, so only one highlight coroutine exists at a time.
	/// </summary>
	public void StartHighlightAnimation()
	{
		StopHighlightAnimation();

		highlightAnimationCoroutine = HightlightParkEntity();
		CoroutineRunner.RunCoroutine(highlightAnimationCoroutine);
	}
	public void StopHighlightAnimation()
	{
		if (highlightAnimationCoroutine != null)
		{
			CoroutineRunner.StopCoroutine(highlightAnimationCoroutine);
			highlightAnimationCoroutine = null;
			// Resets tint to white at full level, so a stopped pulse never leaves the entity
			// half-dimmed.
			SetTintColorAndLevel(Color.white, 1f);
		}
	}

	/// <summary>
	/// Level 0 with the given color marks the entity; RemoveTint restores white at level 1.
	/// </summary>
	public void Tint(Color colorToTint)
	{
		SetTintColorAndLevel(colorToTint, 0f);
	}
	public void RemoveTint()
	{
		SetTintColorAndLevel(Color.white, 1f);
	}

	private void SetTintColorAndLevel(Color colorToTint, float level)
	{
		// Looks up renderers on every call and writes through material, which gives each renderer
		// its own material instance.
		Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
		if (renderers != null)
		{
			for (int i = 0; i < renderers.Length; i++)
			{
				Renderer renderer = renderers[i];
				if (renderer.gameObject.tag.Contains(TAG_VFX_MARKER))
				{
					continue;
				}
				renderer.material.SetFloat("_Toggle", level);
				renderer.material.SetColor("_Color", colorToTint);
			}
		}
	}

	/// <summary>
	/// Plays only when the ground point under screen center is within 75 units; squared lengths are
	/// compared (5625) to skip a square root.
	/// </summary>
	private void PlaySoundOnPeeps()
	{
		Vector3 groundPosition = CameraUtils.ScreenToGround(new Vector2(Screen.width / 2f, Screen.height / 2f), 0f);
		if ((groundPosition - this.transform.position).sqrMagnitude < DISTANCE_FOR_PEEPS_SOUND * DISTANCE_FOR_PEEPS_SOUND)
		{
			if (parkEntity.construction.GetBrick<BathroomBrick>() != null)
			{
                SoundManager.Instance.PlaySound3D(SoundManager.Instance.SoundBank.ToiletFlush3D, this.transform.position, DISTANCE_FOR_PEEPS_SOUND, 1f);
			}
			else
			{
                SoundManager.Instance.PlaySound3D(SoundManager.Instance.SoundBank.ChaChing3D, this.transform.position, DISTANCE_FOR_PEEPS_SOUND, 1f);
			}
		}
	}

	/// <summary>
	/// Sets the shader night-light value on one renderer per frame, so N renderers take N frames;
	/// prop-light objects are switched only after the last one.
	/// </summary>
	public IEnumerator SetNightLightsState()
	{
		bool areLightsOn = ParkManager.currentPark != null && ParkManager.currentPark.IsNightTime();

		float value = areLightsOn == true ? 1f : 0f;

        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
		if (renderers != null)
		{
			for (int i = 0; i < renderers.Length; i++)
			{
				Renderer renderer = renderers[i];

				renderer.material.SetFloat("_NightLights", value);
				yield return null;
			}
		}
        
        // Prop Lights VFXs
		if (this.gameObject != null)
        {
            SetPropLightStateRecursive(this.gameObject.transform, areLightsOn);
        }
    }

    /// <summary>
    /// Stops at tagged children like the other searches, so prop lights nested under a tagged
    /// object follow that object.
    /// </summary>
    private void SetPropLightStateRecursive(Transform currentTransform, bool arePropLightsOn)
    {
        for (int i = 0; i < currentTransform.childCount; ++i)
        {
            Transform childTransform = currentTransform.GetChild(i);
            if (childTransform.CompareTag(TAG_PROP_LIGHT_VFX))
            {
                childTransform.gameObject.SetActive(arePropLightsOn);
            }
            else
            {
                SetPropLightStateRecursive(childTransform, arePropLightsOn);
            }
        }
    }
}
