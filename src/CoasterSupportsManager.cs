/*
 * Keeps the support posts of one coaster track, each tied to the spline point index it stands on.
 * For wooden coasters it also loads a separate builder object and passes calls on to it.
 * SetCoasterType fixes the type once, and AddPost returns null until it is set. For the wooden
 * type, isReady stays false until the builder prefab has loaded. The node insert and remove
 * helpers call InsertPost and RemovePostAndReIndex so that post indexes keep matching point
 * indexes after the spline's points shift.
 */
using System.Collections.Generic;
using Dreamteck.Splines;
using Evrivik.RCTM.Events;
using UnityEngine;
using UnityEngine.Assertions;
using Copper;
using Copper.Utils;
using Evrivik.RCTM.GeneratedEnums;

public class CoasterSupportsManager : MonoBehaviour
{
	/// <summary>
	/// Set only when the wooden prefab has loaded, so it stays null for other coaster types or when
	/// loading fails.
	/// </summary>
	private WoodenSupportBuilder woodenSupportBuilder;

	protected CoasterTypeEnum coasterType;
	/// <summary>
	/// False only between requesting the wooden builder prefab and its load callback.
	/// </summary>
	public bool isReady = true;
	private List<Post> postList = new List<Post>();
	private static readonly string WoodenSupportPrefab = "WoodenSupportBuilder";
	private static readonly string WoodenSupportsObjectName = "WoodenSupports";

	public CoasterSupportsManager AttachToParent(GameObject parent)
	{
		transform.parent = parent.transform;
		return this;
	}

	public CoasterTypeEnum CoasterType
	{
		get { return coasterType; }
	}


	public void SetCoasterType(CoasterTypeEnum type)
	{
		// Once coasterType holds anything but None, later calls are ignored.
		if (coasterType != CoasterTypeEnum.None)
		{
			return;
		}
		coasterType = type;
		if (coasterType == CoasterTypeEnum.Wooden)
		{
            isReady = false;
            // Resources is tried first, with the asset-bundle loader as the fallback. Both routes
            // end in the same handler, and the synchronous route passes a null callback parameter.
            GameObject prefab = Resources.Load<GameObject>(CoasterEditor.CoasterResourcesFolder + WoodenSupportPrefab);
            if (prefab == null)
            {
                ResourceLoader.GetPrefabFromAsset(WoodenSupportPrefab, null,OnCoasterSupportLoaded);
            }
            else
            {
                OnCoasterSupportLoaded(null, prefab);
            }
        }
    }

    void OnCoasterSupportLoaded(object callbackParameter,GameObject prefab)
    {
        // Set even when the prefab is null, so a failed load does not leave the manager waiting;
        // the builder then stays null.
        isReady = true;
        if (prefab != null)
        {
            GameObject woodenSupports = GameObject.Instantiate(prefab);
            woodenSupports.name = WoodenSupportsObjectName;
            // The builder is a sibling of this object rather than a child, which is why OnDestroy
            // destroys it explicitly.
            woodenSupports.transform.parent = transform.parent;
            woodenSupportBuilder = woodenSupports.GetComponent<WoodenSupportBuilder>();

            ResourceLoader.UnloadAssetBundle(prefab.name);
        }
    }

	/// <summary>
	/// A type that differs from the stored one trips the assertion. The post is kept in the list
	/// even where it cannot stand, so every point index still has its post.
	/// </summary>
	public Post AddPost(CoasterTypeEnum coasterType, SplinePoint point, int pointIndex, Post.PostType type = Post.PostType.Center)
	{
		if (this.coasterType != CoasterTypeEnum.None)
		{
			if (coasterType != this.coasterType)
			{
				Assert.IsTrue(false, "Coaster supports can't be mixed (different types).");
			}
		}
		else
		{
			return null;
		}
		Post post = new Post(coasterType, point, pointIndex, this.gameObject);
		postList.Add(post);
		if (!CanPlacePost(point.position))
		{
			// Hidden rather than dropped, so index lookups and remapping still find it.
			CoroutineRunner.RunCoroutine(post.SetActive(false));
		}
		return post;
	}

	public void DestroyAllPosts()
	{
		foreach (Post p in postList)
		{
			p.Dispose();
		}
		postList.Clear();
	}

	public void OnDestroy()
	{
		DestroyAllPosts();
		if (woodenSupportBuilder != null)
		{
			Destroy(woodenSupportBuilder.gameObject);
			woodenSupportBuilder = null;
		}
	}

	public Post FindPostByPointIndex(int index)
	{
		// Returns the first post with that point index, or null when none has it.
		return postList.Find((entry) => { return entry.pointIndex == index; });
	}

	public void ShadowsEnabled(bool enabled)
	{
		int count = postList.Count;
		for (int i = 0; i < count; i++)
		{
			postList[i].ShadowsEnabled(enabled);
		}
	}

	/// <summary>
	/// A post may stand only where the world block exists, has status Blocked and holds no park
	/// entity.
	/// </summary>
	public bool CanPlacePost(Vector3 position)
	{
		World world = ParkManager.currentParkManager.GetWorld();
		WorldBlock block = world.GetBlockAtPosition(position);
		return block != null && 
				block.Status == NodeStatus.Blocked && 
				block.ParkEntity == null;
	}

	public void RemovePostByIndex(int index)
	{
		Post post = FindPostByPointIndex(index);
		if (post != null)
		{
			postList.Remove(post);
			post.Dispose();
		}
	}

	public void RemovePost(Post post)
	{
		postList.Remove(post);
		post.Dispose();
	}

	/// <summary>
	/// Pairs posts with nodes by position, starting at StartIndex. The counts must match exactly,
	/// otherwise it returns false and changes nothing. For example, 5 nodes and StartIndex 2 need 3
	/// posts, and post 0 takes the point index of nodes[2]. A node without a connection leaves its
	/// post's index unchanged.
	/// </summary>
	public bool RemapPostIndexes(ref Node[] nodes, int StartIndex)
	{
		if (postList.Count != nodes.Length - StartIndex)
		{
			return false;
		}
		int index;
		for (int i = 0; i < postList.Count; i++)
		{
			if( CoasterTools.GetPointIndexFromNode(nodes[i + StartIndex],out index))
			{
				postList[i].pointIndex = index;
			}
		}
		return true;
	}

	/// <summary>
	/// A negative places shifts posts down instead of up.
	/// </summary>
	public void MovePostIndexesFromIndex(int index, int places = 1)
	{
		int count = postList.Count;;
		for (int i = 0; i < count; i++)
		{
			if (postList[i].pointIndex >= index)
			{
				postList[i].pointIndex += places;
			}
		}
	}

	/// <summary>
	/// Shifts first so the new post does not share its index; posts at 3 and 4 become 4 and 5 when
	/// inserting at 3. It passes the stored type, so AddPost's type check always matches.
	/// </summary>
	public Post InsertPost(int index, SplinePoint point, Post.PostType type = Post.PostType.Center)
	{
		int count = postList.Count;;
		for (int i = 0; i < count; i++)
		{
			if (postList[i].pointIndex >= index)
			{
				postList[i].pointIndex += 1;
			}
		}
		return AddPost(coasterType, point, index,type);
	}

	/// <summary>
	/// For example, posts at 2, 3 and 5 become 2 and 4 after removing index 3.
	/// </summary>
	public void RemovePostAndReIndex(int index)
	{
		Post post = FindPostByPointIndex(index);
		if (post != null)
		{
			postList.Remove(post);
			post.Dispose();
		}
		// Later posts shift down whether or not a post stood at index, as the points do.
		int count = postList.Count;;
		for (int i = 0; i < count; i++)
		{
			if (postList[i].pointIndex >= index)
			{
				postList[i].pointIndex -= 1;
			}
		}
	}

	public int PostCount
	{
		get { return postList.Count; }
	}

	/// <summary>
	/// Non-wooden coasters count three meshes per active post. Wooden coasters ask the builder,
	/// which must already be loaded.
	/// </summary>
	public int MeshCount
	{
		get
		{
			if (coasterType != CoasterTypeEnum.Wooden)
			{
				int count = 0;
				int totalCount = postList.Count;
				for (int i = 0; i < totalCount; i++)
				{
					if (postList[i].IsActive)
					{
						count += 1;
					}
				}
				return count * 3;
			}
			else
			{
				return woodenSupportBuilder.MeshesCount();
			}
		}
	}

	public List<Post> Posts
	{
		// Callers get the manager's own list, so any changes they make show up here.
		get{ return postList; }
	}

	#region wooden supports
    /// <summary>
    /// Each method in this region does nothing, or returns null, unless the type is wooden and the
    /// builder has loaded.
    /// </summary>
    public void SetEditionModeForWoodenCoaster(bool edit)
    {

        if (coasterType == CoasterTypeEnum.Wooden&& woodenSupportBuilder!= null)
        {

            woodenSupportBuilder.Editing = edit;

        }

    }
    public void SetComputerOnWoodenCoasterBuilder(SplineComputer computer)
    {

        if (coasterType == CoasterTypeEnum.Wooden && woodenSupportBuilder != null)
        {

            woodenSupportBuilder.SetComputer(computer);

        }

    }
    public void FastGenerateWoodenSupports()
    {

        if (coasterType == CoasterTypeEnum.Wooden && woodenSupportBuilder != null)
        {

            woodenSupportBuilder.BuildInitialSupports();

        }

    }
    public List<GameObject> GetWoodenSupportUnits()
    {

        if (coasterType == CoasterTypeEnum.Wooden && woodenSupportBuilder != null)
        {

          return woodenSupportBuilder.GetWoodenSupportUnits();

        }
        return null;
    }
    public void ForceUpdate() {
        if (coasterType == CoasterTypeEnum.Wooden && woodenSupportBuilder != null)
        {

            woodenSupportBuilder.ForceUpdate();

        }
    }

	#endregion
}
