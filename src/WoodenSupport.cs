/*
 * Builds one vertical post under a track point as a stack of copies of a support mesh. Only the
 * copies that fit between the post's own height and the ground, or whatever occupies the park
 * block beneath, are shown. The stack size comes from the wooden coaster's height limit divided by
 * one copy's mesh height. Awake or FastGenerate creates the copies once, SpecificUpdate
 * repositions and toggles them, and Update calls it whenever the post has moved since the last
 * layout. CanPlacePost classifies the block below, so path blocks keep one tile of headroom and
 * entity blocks hide copies below the entity's top.
 */
using UnityEngine;
using Evrivik.RCTM;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Database;
using System.Collections.Generic;

public class WoodenSupport : MonoBehaviour
{
    /// <summary>
    /// Ordered so that a test of less than OnPath selects NoPark and OnEntity together.
    /// </summary>
    protected enum CanPlaceTest
    {
        NoPark = -2,
        OnEntity = -1,
        OnPath = 0,
        Free = +1
    }

    private const int MAX_UNITS = 20;
    private const float TILES_TO_START_OVER_PATHS = 1f;

    /// <summary>
    /// Template for one stack unit; its renderer's bounds height is the spacing between units.
    /// </summary>
    [SerializeField] private GameObject support;
    protected float supportHeight;

    private Dreamteck.Splines.SplineComputer computer;
    private bool init = false;
    protected bool active = true;
    private Vector3 currentPosition = Vector3.zero;

    protected List<GameObject> units = new List<GameObject>();
    protected int maxUnits;

    public List<GameObject> Units { get { return units; } }

    public void Awake()
    {
        if (init == true) return;

        // If the limit times Tile.height gives 24 and one unit is 2 high, 12 units are created.
        float maxHeight = CoasterDatabase.CoasterLimitationsDatabase[CoasterTypeEnum.Wooden].maxHeight * Tile.height;

        supportHeight = support.GetComponentInChildren<Renderer>().bounds.size.y;
        maxUnits = (int)(maxHeight / supportHeight);

        for (int i = 1; i <= maxUnits; ++i)
        {
            GameObject newUnit = Instantiate(support);
            newUnit.name = "unit" + i;

            // Units created here are hidden and parked one unit below the post; SpecificUpdate
            // places them properly later.
            newUnit.transform.position = transform.position + supportHeight * Vector3.down;
            newUnit.transform.rotation = transform.rotation;
            newUnit.transform.parent = transform;

            units.Add(newUnit);
            newUnit.SetActive(false);
        }

        init = true;
    }

    /// <summary>
    /// Creates and lays out the units in one pass when Awake has not already done so; otherwise it
    /// defers to SpecificUpdate.
    /// </summary>
    public void FastGenerate()
    {
        if(init == true)
        {
            SpecificUpdate();
            return;
        }

        float maxHeight = CoasterDatabase.CoasterLimitationsDatabase[CoasterTypeEnum.Wooden].maxHeight * Tile.height;

        supportHeight = support.GetComponentInChildren<Renderer>().bounds.size.y;
        maxUnits = (int)(maxHeight / supportHeight);

        Vector3 position = transform.position;
        currentPosition = position;

        // Number of units that fit below the post. At height 10 with units of 2 this is 5, and
        // here only units numbered 1 to 4 pass the i < 5 test.
        int activeUnitsCount = (int)(currentPosition.y / supportHeight);

        CanPlaceTest canPlacePostTest = CanPlacePost(position);
        float minHeight = float.MinValue;

        // minHeight is the floor below which units stay hidden: the entity's height, or the
        // coaster station's height, times Tile.height. Entity data of any other type leaves no
        // floor.
        if (canPlacePostTest == CanPlaceTest.OnEntity)
        {
            World world = ParkManager.currentParkManager.GetWorld();
            WorldBlock block = world.GetBlockAtPosition(position);

            if (block.ParkEntity.parkEntityData is BaseParkEntityData)
            {
                minHeight = ((BaseParkEntityData)(block.ParkEntity.parkEntityData)).height * Tile.height;
            }
            else if (block.ParkEntity.parkEntityData is BYOCoasterData)
            {
                if(block.ParkEntity.construction.GetBrick<CoasterBrick>() != null)
                {
                    minHeight = block.ParkEntity.construction.GetBrick<CoasterBrick>().GetCoasterStationData().height * Tile.height;
                }
            }
        }
        else if(canPlacePostTest == CanPlaceTest.NoPark)
        {
            // With no park block under the post, every unit is hidden.
            minHeight = float.MaxValue;
        }

        for (int i = 1; i <= maxUnits; ++i)
        {
            GameObject newUnit = Instantiate(support);
            newUnit.name = "unit" + i;

            newUnit.transform.parent = transform;

            units.Add(newUnit);

            position.y = 0;
            // Height is measured from the ground: unit i sits at i times the unit height, directly
            // below the post.
            newUnit.transform.position = position + supportHeight * i * Vector3.up;
            newUnit.transform.rotation = transform.rotation;

            if(canPlacePostTest < CanPlaceTest.OnPath)
            {
                if(i * supportHeight < minHeight)
                {
                    newUnit.SetActive(false);
                    continue;
                }
            }
            else if(canPlacePostTest == CanPlaceTest.OnPath)
            {
                // On a path, units lower than one tile are hidden to leave the path clear. With
                // Tile.height 2 and units of 1, only unit 1 is hidden.
                if(i * supportHeight < Tile.height)
                {
                    newUnit.SetActive(false);
                    continue;
                }
            }

            if (i < activeUnitsCount)
            {
                newUnit.SetActive(true);
            }
            else
            {
                newUnit.SetActive(false);
            }

        }

        init = true;
    }

    /// <summary>
    /// Re-lays the existing units for the post's current position. The units must already exist,
    /// since the loop reads units[0] to units[maxUnits - 1]. A post at a height of exactly 0 keeps
    /// its previous layout.
    /// </summary>
    public void SpecificUpdate()
    {
        if (support == null) return;

        Vector3 position = transform.position;

        currentPosition = position;

        if (currentPosition.y == 0) return;

        float currentSupportHeight = support.GetComponentInChildren<Renderer>().bounds.size.y;

        // Counting from unit 0 here, a post at height 10 with units of 2 shows units 0 to 4.
        int activeUnitsCount = (int)(currentPosition.y / currentSupportHeight);

        CanPlaceTest canPlacePostTest = CanPlacePost(position);
        float minHeight = float.MinValue;

        if(canPlacePostTest == CanPlaceTest.OnEntity)
        {
            World world = ParkManager.currentParkManager.GetWorld();
            WorldBlock block = world.GetBlockAtPosition(position);

            if (block.ParkEntity.parkEntityData is BaseParkEntityData)
            {
                minHeight = ((BaseParkEntityData)(block.ParkEntity.parkEntityData)).height * Tile.height;
            }
            else if (block.ParkEntity.parkEntityData is BYOCoasterData)
            {
                if (block.ParkEntity.construction.GetBrick<CoasterBrick>() != null)
                {
                    minHeight = block.ParkEntity.construction.GetBrick<CoasterBrick>().GetCoasterStationData().height * Tile.height;
                }
            }
        }
        else if(canPlacePostTest == CanPlaceTest.NoPark)
        {
            minHeight = float.MaxValue;
        }

        for (int i = 0; i < maxUnits; ++i)
        {
            GameObject currentUnit = units[i];
            position.y = 0;
            currentUnit.transform.position = position + currentSupportHeight * i * Vector3.up;
            currentUnit.transform.rotation = transform.rotation;

            if(canPlacePostTest < CanPlaceTest.OnPath)
            {
                if(i * currentSupportHeight < minHeight)
                {
                    units[i].SetActive(false);
                    continue;
                }
            }
            else if(canPlacePostTest == CanPlaceTest.OnPath)
            {
                if (i * currentSupportHeight < Tile.height)
                {
                    units[i].SetActive(false);
                    continue;
                }
            }

            if (i < activeUnitsCount)
            {
                currentUnit.SetActive(true);
            }
            else
            {
                currentUnit.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Recomputes only when the position differs from the one cached by the last layout, so the
    /// work is not repeated every frame.
    /// </summary>
    public void Update()
    {
        if(transform.position != currentPosition)
        {
            SpecificUpdate();
        }
    }

    public void Show(bool show)
    {
        active = show;
        gameObject.SetActive(show);
    }

    /// <summary>
    /// Counts units that are active in the hierarchy, so a hidden post reports 0.
    /// </summary>
    public int MeshesCount()
    {
        int count = 0;
        for (int i = 0, units_count = units.Count; i < units_count; ++i)
        {
            if (units[i].activeInHierarchy == true)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Checked in order: no block, path, occupied by an entity, otherwise free.
    /// </summary>
    protected CanPlaceTest CanPlacePost(Vector3 position)
    {
        World world = ParkManager.currentParkManager.GetWorld();
        WorldBlock block = world.GetBlockAtPosition(position);

        if (block == null)
        {
            return CanPlaceTest.NoPark;
        }

        if (block.Status == WorldBlockStatus.Path)
        {
            return CanPlaceTest.OnPath;
        }

        if (block.ParkEntity != null)
        {
            return CanPlaceTest.OnEntity;
        }

        return CanPlaceTest.Free;
    }
}
