/*
 * Places wooden posts along a spline so that consecutive posts are at least width apart on the
 * horizontal plane, and keeps them in step with the track while it is being edited.
 * MoveFollowerUntilReachingPostSeparation walks the follower forward in small steps from the
 * previous post's distance and returns the spot for the next post. BuildInitialSupports creates
 * and fills posts at each such spot. SpecificUpdate runs from LateUpdate while editing, or once
 * after ForceUpdate, and moves, adds or hides posts to match.
 */
using UnityEngine;
using Dreamteck.Splines;
using System.Collections.Generic;
using Evrivik.RCTM;
public class WoodenSupportBuilder : MonoBehaviour
{
    public bool Editing
    {
        get { return editing;}
        set { editing = value;  }
    }

    /// <summary>
    /// Used as a measuring probe; every walk resets and moves it.
    /// </summary>
    [SerializeField] protected SplineFollower follower;

    /// <summary>
    /// Minimum horizontal gap between posts.
    /// </summary>
    [SerializeField] private float width = 2.5f;
    [SerializeField] private GameObject supportPrefab;

    /// <summary>
    /// Posts owned by this builder, reused by index on each rebuild; surplus posts are hidden
    /// rather than destroyed.
    /// </summary>
    protected List<GameObject> woodenSupports = new List<GameObject>();

    protected bool editing;

    /// <summary>
    /// Set by ForceUpdate and consumed by the next SpecificUpdate.
    /// </summary>
    protected bool forceUpdate;

    /// <summary>
    /// Fills the track with new posts from percent 0 until the walk reaches 0.99. The list is
    /// cleared first, and each post is built with FastGenerate.
    /// </summary>
    public void BuildInitialSupports()
    {
        if (follower == null || supportPrefab == null) return;

        if (follower.computer == null) return;

        SplineComputer computer = follower.computer;

        double totalLength =computer.CalculateLength(0, 1, 1, null);

        follower.SetPercent(0);
        follower.Restart();
        SplineResult evaluation = computer.Evaluate(0, null);
        float lastDistance = 0;
        Vector3 startDirection = evaluation.direction;
        int index = 0;

        float currentPercent = 0;
        SplineResult nextResult = evaluation;
        woodenSupports.Clear();
        while (currentPercent < 0.99)
        {
            GameObject newSupport = GameObject.Instantiate(supportPrefab);
            newSupport.name = "post" + woodenSupports.Count;
            newSupport.transform.position = nextResult.position;
            // Flattening the direction keeps each post upright and faces it along the track's
            // course in plan view.
            Vector3 tempStartDirection = nextResult.direction;
            tempStartDirection.y = 0;
            newSupport.transform.rotation = Quaternion.LookRotation(tempStartDirection);
            newSupport.transform.SetParent(transform, true);
            newSupport.GetComponent<WoodenSupport>().Show(true);
            newSupport.GetComponent<WoodenSupport>().FastGenerate();
            woodenSupports.Add(newSupport);

            // The returned result is the next post's spot; lastDistance and startDirection advance
            // through the ref parameters.
            nextResult = MoveFollowerUntilReachingPostSeparation(ref lastDistance, ref startDirection);
            currentPercent = (float)nextResult.percent;
        }
    }

    /// <summary>
    /// LateUpdate runs after every Update in the frame, so spline changes made there are already in
    /// place.
    /// </summary>
    public void LateUpdate()
    {
        SpecificUpdate();
    }

    public void SpecificUpdate()
    {
        // Skipped unless editing or a forced refresh is pending. The flag is cleared before the
        // null checks, so a forced refresh with no follower or prefab is dropped.
        if (!editing && !forceUpdate) return;

        if (forceUpdate == true)
        {
            forceUpdate = false;
        }

        if (follower == null || supportPrefab == null) return;

        if (follower.computer == null) return;

        SplineComputer computer = follower.computer;

        float totalDistance = computer.CalculateLength(0, 1, 1, null);
        int postCount = (int)(totalDistance / width);

        follower.SetPercent(0);
        follower.Restart();
        SplineResult evaluation = computer.Evaluate(0, null);
        float lastDistance = 0;
        Vector3 startDirection = evaluation.direction;
        int index = 0;

        float currentPercent = 0;
        SplineResult nextResult = evaluation;
        while (currentPercent < 0.99)
        {
            // Existing posts are moved and shown; a new post is instantiated only when the list
            // runs out.
            if (index < woodenSupports.Count)
            {
                woodenSupports[index].transform.position = nextResult.position;

                Vector3 tempStartDirection = nextResult.direction;
                tempStartDirection.y = 0;
                woodenSupports[index].transform.rotation = Quaternion.LookRotation(tempStartDirection);
                woodenSupports[index].GetComponent<WoodenSupport>().Show(true);
            }
            else
            {
                GameObject newSupport = GameObject.Instantiate(supportPrefab);
                newSupport.name = "post" + woodenSupports.Count;
                newSupport.transform.position = nextResult.position;
                Vector3 tempStartDirection = nextResult.direction;
                tempStartDirection.y = 0;
                newSupport.transform.rotation = Quaternion.LookRotation(tempStartDirection);
                newSupport.transform.SetParent(transform, true);
                newSupport.GetComponent<WoodenSupport>().Show(true);
                woodenSupports.Add(newSupport);
            }
            index++;

            nextResult = MoveFollowerUntilReachingPostSeparation(ref lastDistance, ref startDirection);
            currentPercent = (float)nextResult.percent;
        }

        // Posts beyond the last spot used, left over from a longer track, are hidden.
        if (index < woodenSupports.Count)
        {
            for (; index < woodenSupports.Count; ++index)
            {
                woodenSupports[index].GetComponent<WoodenSupport>().Show(false);
            }
        }
    }


    /// <summary>
    /// Changes the spline only; call ForceUpdate or BuildInitialSupports for the posts to follow
    /// it.
    /// </summary>
    public void SetComputer(SplineComputer computer)
    {
        if (follower == null) return;

        follower.computer = computer;
    }

    public void ForceUpdate()
    {
        forceUpdate = true;
    }

    /// <summary>
    /// Steps by Tile.width / 6 from lastDistance and returns the first point whose horizontal
    /// distance from the point at lastDistance is at least width, or the point where the percent
    /// reaches 0.99. On a flat straight track with steps of 0.5 and a width of 2.5, five steps are
    /// taken. On steep sections the horizontal gap grows more slowly, so posts end up further apart
    /// along the track.
    /// </summary>
    protected SplineResult MoveFollowerUntilReachingPostSeparation(ref float lastDistance, ref Vector3 startDirection)
    {
        float incrementVariable = (float)Tile.width / 6;

        float currentDistance = lastDistance;

        // Resetting before SetDistance makes each call start the follower from the beginning of
        // the spline.
        follower.SetPercent(0);
        follower.Restart();
        follower.SetDistance(lastDistance);

        Vector3 currentPlanePos = follower.followResult.position;
        currentPlanePos.y = 0;

        Vector3 nextPlanePos = Vector3.zero;
        Vector3 vDistance;

        do
        {
            currentDistance += incrementVariable;
            follower.SetDistance(currentDistance);

            nextPlanePos = follower.followResult.position;
            nextPlanePos.y = 0;

            vDistance = currentPlanePos - nextPlanePos;

        } while (vDistance.magnitude < width && follower.followResult.percent < 0.99);

        lastDistance = currentDistance;
        startDirection = follower.followResult.direction;

        return follower.followResult;
    }

    /// <summary>
    /// Only the list is cleared; the posts are children of this object and are destroyed with it.
    /// </summary>
    public void OnDestroy()
    {
        woodenSupports.Clear();
    }

    /// <summary>
    /// Sums the active units of the active posts found under this object.
    /// </summary>
    public int MeshesCount()
    {
        int count = 0;

        WoodenSupport[] supports = transform.GetComponentsInChildren<WoodenSupport>();

        for (int i = 0, supports_length = supports.Length; i < supports_length; ++i)
        {
            if (supports[i].gameObject.activeInHierarchy == true)
            {
                count += supports[i].MeshesCount();

            }
        }

        return count;
    }

    /// <summary>
    /// The capacity comes from MeshesCount, which applies the same filters, so the list does not
    /// need to grow.
    /// </summary>
    public List<GameObject> GetWoodenSupportUnits()
    {
        int count = MeshesCount();
        List<GameObject> woodenSupportsUnits = new List<GameObject>(count);

        WoodenSupport[] supports = transform.GetComponentsInChildren<WoodenSupport>();

        int supports_length = supports.Length;
        for (int i = 0; i < supports_length; ++i)
        {
            if (supports[i].gameObject.activeInHierarchy == true)
            {
                List<GameObject> supportUnits = supports[i].Units;

                int supportUnitsCount = supportUnits.Count;
                for (int j = 0; j < supportUnitsCount; ++j)
                {
                    if (supportUnits[j].activeInHierarchy == true)
                    {
                        woodenSupportsUnits.Add(supportUnits[j]);
                    }
                }
            }
        }

        return woodenSupportsUnits;
    }
}
