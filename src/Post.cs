/*
 * Builds and maintains the support under one coaster spline point: a vertical post stretched to
 * the point's height, a base at ground level, and a corner piece that is shown only when the track
 * leans far enough. The constructor picks three prefab names by coaster type, then loads each
 * piece from Resources or, failing that, through ResourceLoader with a callback. Each callback
 * instantiates and parents its piece and clears its own loading flag, so isLoading stays true
 * until all three have returned. Callers then drive UpdateTypeOfPost, UpdateHeight and
 * UpdatePosition, and Dispose destroys the instantiated pieces.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Dreamteck;
using Dreamteck.Splines;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;

/// <summary>
/// Support of a coaster track point, made of a post, a base and a corner piece
/// </summary>
public class Post : System.IDisposable
{
    /// <summary>
    /// Post, base and corner prefab name triples, one set per coaster type;
    /// SetPostPrefabsByCoasterType picks one set, and the Steel set is the fallback for any
    /// unlisted type.
    /// </summary>
    public readonly static string PostPrefabMetallic = "prefab_CoasterSupport_Metal01_Post";
    public readonly static string PostBasePrefabMetallic = "prefab_CoasterSupport_Metal01_Base";
    public readonly static string PostCornerPrefabMetallic ="prefab_CoasterSupport_Metal01_Corner";

    public readonly static string PostPrefabWinged = "prefab_CoasterSupport_Wingedl01_Post";
    public readonly static string PostBasePrefabWinged = "prefab_CoasterSupport_Wingedl01_Base";
    public readonly static string PostCornerPrefabWinged = "prefab_CoasterSupport_Winged01_Corner";

    public readonly static string PostPrefabInverted = "Prefab_CoasterSupport_Inverted01_Post";
    public readonly static string PostBasePrefabInverted = "Prefab_CoasterSupport_Inverted01_Base";
    public readonly static string PostCornerPrefabInverted = "Prefab_CoasterSupport_Inverted01_Corner";

    public readonly static string PostPrefabWooden = "prefab_CoasterSupport_Wooden01_Post";
    public readonly static string PostBasePrefabWooden = "prefab_CoasterSupport_Wooden01_Base";
    public readonly static string PostCornerPrefabWooden = "prefab_CoasterSupport_Wooden01_Corner";

    public readonly static string PostPrefabHyper = "prefab_CoasterSupport_Hyper01_Post";
    public readonly static string PostBasePrefabHyper = "prefab_CoasterSupport_Hyper01_Base";
    public readonly static string PostCornerPrefabHyper = "prefab_CoasterSupport_Hyper01_Corner";

    public readonly static string PostPrefabDive = "prefab_CoasterSupport_Dive01_Post";
    public readonly static string PostBasePrefabDive = "prefab_CoasterSupport_Dive01_Base";
    public readonly static string PostCornerPrefabDive = "prefab_CoasterSupport_Dive01_Corner";

    public readonly static string PostPrefabAccelerator = "prefab_CoasterSupport_Accelerator01_Post";
    public readonly static string PostBasePrefabAccelerator = "prefab_CoasterSupport_Accelerator01_Base";
    public readonly static string PostCornerPrefabAccelerator = "prefab_CoasterSupport_Accelerator01_Corner";

    public readonly static string PostPrefabSteel = "prefab_CoasterSupport_Steel01_Post";
    public readonly static string PostBasePrefabSteel = "prefab_CoasterSupport_Steel01_Base";
    public readonly static string PostCornerPrefabSteel = "prefab_CoasterSupport_Steel01_Corner";

    /// <summary>
    /// Threshold in degrees for UpdateTypeOfPost: a lean beyond ±45 selects Left or Right, and
    /// exactly ±45 stays Center.
    /// </summary>
    public const float AngleToChangePost = 45f;
    /// <summary>
    /// When the corner is shown, the post and base are pushed along the corner's forward by its
    /// width times this; for example, a corner 2 units wide gives a 3 unit offset.
    /// </summary>
    protected const float CornerPositionMultiplier = 1.5f;

    /// <summary>
    /// Carries the spline point and parent through the loader callback's object parameter; each
    /// callback unboxes it.
    /// </summary>
    public struct LoadPostParam
    {
        public SplinePoint point;
        public GameObject parent;
    }
    /// <summary>
    /// Center hides the corner piece, while Left and Right show it rotated to face opposite ways.
    /// </summary>
    public enum PostType
    {
        Left = 0,
        Center = 1,
        Right = 2
    }

    #region Private Variables
    //Prefabs (by enum of coaster type)
    private string postPrefab;
    private string postBasePrefab;
    private string postCornerPrefab;
    //constructor parameters
    public Vector3 position;
    public float height;
    public PostType type;
    public int pointIndex;
    /// <summary>
    /// Coaster type's maximum height from the database scaled by Tile.height; set here and only
    /// exposed, not read, by this class.
    /// </summary>
    public float maxHeightAllowed;
    /// <summary>
    /// Set true in the constructor; each is cleared by its own callback, even when that callback
    /// receives a null prefab.
    /// </summary>
    private bool isLoadingPost;
    private bool isLoadingPostBase;
    private bool isLoadingPostCorner;
    protected GameObject localPost;
    protected GameObject localBase;
    protected GameObject localCorner;
    /// <summary>
    /// Unscaled height of the post prefab's renderer bounds, used as the divisor when stretching
    /// the post to a target height.
    /// </summary>
    protected float postHeight;
    protected float localCornerHeight;
    protected float localCornerWidth;
    /// <summary>
    /// Last value given to SetActive; UpdatePostObjects uses it so a Left or Right change does not
    /// reveal the corner of a hidden support.
    /// </summary>
    protected bool active;
    #endregion Private Variables

    #region Methods
    public Post(CoasterTypeEnum coasterType, SplinePoint point, int index, GameObject parent, PostType type = PostType.Center, GameObject post = null, GameObject postBase = null, GameObject corner = null)
	{
        SetPostPrefabsByCoasterType(coasterType);
        this.type           = type;
        this.pointIndex     = index;
        this.position       = point.position;
        this.height         = this.position.y;
        // Height is copied out before y is zeroed, so the pieces stand on the ground and the
        // point's y becomes the post length.
        this.position.y = 0;
        active              = true;
        // The flags are raised before any load, because a Resources hit runs its callback
        // immediately and clears the flag within this constructor.
        isLoadingPost       = true;
        isLoadingPostBase   = true;
        isLoadingPostCorner = true;
        LoadPostParam parameters = new LoadPostParam()
        {
            point   = point,
            parent  = parent
        };
        // Resources is tried first under the coaster resources folder; only on a miss does
        // ResourceLoader load the asset, whose callback may run later. The base and corner below
        // follow the same pattern.
        post = Resources.Load<GameObject>(CoasterEditor.CoasterResourcesFolder + this.postPrefab);
        if (post == null)
            ResourceLoader.GetPrefabFromAsset(this.postPrefab, parameters, OnPostPrefabLoaded);
        else
            OnPostPrefabLoaded(parameters, post);

        postBase = Resources.Load<GameObject>(CoasterEditor.CoasterResourcesFolder + this.postBasePrefab);
        if (postBase == null)
            ResourceLoader.GetPrefabFromAsset(this.postBasePrefab, parameters, OnPostBasePrefabLoaded);
        else
            OnPostBasePrefabLoaded(parameters, postBase);

        corner = Resources.Load<GameObject>(CoasterEditor.CoasterResourcesFolder + this.postCornerPrefab);
        if (corner == null)
            ResourceLoader.GetPrefabFromAsset(this.postCornerPrefab, parameters, OnPostCornerPrefabLoaded);
        else
            OnPostCornerPrefabLoaded(parameters, corner);
    }

    public bool isLoading
    {
        get
        {
            // Stays true until all three callbacks have run, whether or not their prefabs were
            // found.
            return isLoadingPost || isLoadingPostBase || isLoadingPostCorner;
        }
    }

    private void OnPostPrefabLoaded(object callbackParameter, GameObject prefab)
    {
        if (prefab != null)
        {
            LoadPostParam parameters = (LoadPostParam)callbackParameter;
            // Measured on the prefab's first child renderer. For example, a prefab 2 units tall
            // under a point at y 8 gets a y scale of 4.
            postHeight = prefab.GetComponentInChildren<Renderer>().bounds.size.y;
            float scaleMultiplier = this.height / this.postHeight;
            this.localPost                  = GameObject.Instantiate(prefab);
            this.localPost.name             = "post";
            this.localPost.transform.position   = this.position;
            this.localPost.transform.localScale = new Vector3(1.0f, scaleMultiplier, 1.0f);
            this.localPost.transform.parent     = parameters.parent.transform;
            // Shadows are switched off only once all three pieces exist, so whichever callback
            // arrives last does it.
            if ((this.localPost != null) && (this.localBase != null) && (this.localCorner != null))
                this.ShadowsEnabled(false);
        }
        // Cleared even when the prefab is null, so loading can finish with this piece missing.
        isLoadingPost = false;
    }
    
    private void OnPostBasePrefabLoaded(object callbackParameter, GameObject prefab)
    {
        if (prefab != null)
        {
            LoadPostParam parameters = (LoadPostParam)callbackParameter;
            this.localBase                  = GameObject.Instantiate(prefab);
            this.localBase.name             = "base";
            this.localBase.transform.position   = this.position;
            this.localBase.transform.parent     = parameters.parent.transform;
            if ((this.localPost != null) && (this.localBase != null) && (this.localCorner != null))
                this.ShadowsEnabled(false);
        }
        isLoadingPostBase = false;
    }

    private void OnPostCornerPrefabLoaded(object callbackParameter, GameObject prefab)
    {
        if (prefab != null)
        {
            LoadPostParam parameters = (LoadPostParam)callbackParameter;
            this.localCorner                = GameObject.Instantiate(prefab);
            // Corner height and width are read from the instance's first child renderer bounds
            // before it is moved.
            this.localCornerHeight          = this.localCorner.GetComponentInChildren<Renderer>().bounds.size.y;
            this.localCornerWidth           = this.localCorner.GetComponentInChildren<Renderer>().bounds.size.x;
            this.localCorner.name           = "corner";
            // Places the corner so its top sits at the spline point. It starts hidden whatever
            // type was given, until UpdatePostObjects or SetActive shows it.
            this.localCorner.transform.position = parameters.point.position - (Vector3.up * this.localCornerHeight);
            this.localCorner.transform.parent   = parameters.parent.transform;
            this.localCorner.SetActive(false);
            if ((this.localPost != null) && (this.localBase != null) && (this.localCorner != null))
                ShadowsEnabled(false);
        }
        isLoadingPostCorner = false;
    }

    /// <summary>
    /// Keeps the post top meeting the corner bottom. With height 10, a shown corner 2 tall and
    /// postHeight 1, the post scale is 8 and the corner y is 8; with the corner hidden, both are
    /// 10. The full height is stored, not the shortened one. This method does nothing until both
    /// the post and the corner exist.
    /// </summary>
    public void UpdateHeight(float height)
    {
        if ((this.localPost == null) || (this.localCorner == null))
            return;
        // activeInHierarchy is also false while the parent is inactive, so the corner then counts
        // as hidden.
        float localCornerLastHeight = localCorner.activeInHierarchy ? this.localCornerHeight : 0.0f;
        this.height = height;
        float scaleMultiplier   = (height - localCornerLastHeight) / postHeight;
        this.localPost.transform.localScale     = new Vector3(1.0f, scaleMultiplier, 1.0f);
        Vector3 newPosition     = this.localCorner.transform.position;
        newPosition.y           = height - localCornerLastHeight;
        this.localCorner.transform.position     = newPosition;
    }

    /// <summary>
    /// Classifies a lean angle in degrees, such as ComputeAngleOfPoint returns: -50 gives Left, 50
    /// gives Right, and 30 gives Center. Pieces are rebuilt only when the type actually changes.
    /// </summary>
    public void UpdateTypeOfPost(float angle, Vector3 forward)
    {
        PostType newtype;
        // We are fake checking by angle, because as we have 5% of gradient considered inclined we will have problems to check the angle
        // of y and z direction together, so, to spawn correctly the post we will check only the y axis to force the post to the center,
        // but no need to be so exactly what will be skew viewing the side
        if(angle < -Post.AngleToChangePost)
            newtype = PostType.Left;
        else if (angle > Post.AngleToChangePost)
            newtype = PostType.Right;
        else
            newtype = PostType.Center;

        if (newtype != this.type)
        {
            this.type = newtype;
            this.UpdatePostObjects(forward);
        }
    }

    /// <summary>
    /// Shows or hides the corner and turns it to match the track direction. It then reapplies
    /// height and position, because both read the corner's active state, so that state must be set
    /// first.
    /// </summary>
    protected void UpdatePostObjects(Vector3 forward)
    {
        switch (this.type)
        {
            case PostType.Center:
                this.localCorner.SetActive(false);
                break;
            case PostType.Left:
                this.localCorner.SetActive(this.active);
                // Flattening keeps the corner's rotation about the vertical axis only.
                forward.y = 0;
                // The Rotate call is relative, so turning by the signed angle from the corner's
                // current right axis to forward aligns right with forward whatever its earlier
                // rotation was.
                float angle = Vector3.SignedAngle(this.localCorner.transform.right, forward, Vector3.up);
                this.localCorner.transform.Rotate(Vector3.up, angle);
                break;
            case PostType.Right:
                this.localCorner.SetActive(this.active);
                forward.y = 0;
                float angle2 = Vector3.SignedAngle(localCorner.transform.right, forward, Vector3.up);
                // The extra 180 degrees makes the Right corner face opposite to a Left one.
                this.localCorner.transform.Rotate(Vector3.up, angle2 + 180);
                break;
        }
        this.UpdateHeight(this.height);
        this.UpdatePosition(this.position);
    }
    
    /// <summary>
    /// Moves every piece to the new ground position. When the corner is shown, the post and base
    /// shift along its forward, and the corner keeps the y that UpdateHeight gave it while taking
    /// the new x and z plus the same offset. All three pieces must be loaded before calling it.
    /// </summary>
    public void UpdatePosition(Vector3 position)
    {
        Vector3 offsetCorner     = this.localCorner.activeInHierarchy ? this.localCorner.transform.forward * this.localCornerWidth * CornerPositionMultiplier : Vector3.zero;
        this.position            = position;
        this.position.y          = 0.0f;
        this.localPost.transform.position  = this.position + offsetCorner;
        this.localBase.transform.position  = this.position + offsetCorner;
        Vector3 cornerPosition   = this.localCorner.transform.position;
        cornerPosition.x         = position.x;
        cornerPosition.z         = position.z;
        this.localCorner.transform.position = cornerPosition + offsetCorner;
    }

    /// <summary>
    /// Sets receive and cast shadows on the first MeshRenderer of each existing piece, and on each
    /// call asks ResourceLoader to unload that piece's bundle with false.
    /// </summary>
    public void ShadowsEnabled(bool enabled)
    {
        if (this.localPost != null)
        {
            this.localPost.GetComponentInChildren<MeshRenderer>().receiveShadows        = enabled;
            this.localPost.GetComponentInChildren<MeshRenderer>().shadowCastingMode     = enabled ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
            //Resets post bundle so we can reuse when we need new post
            ResourceLoader.UnloadAssetBundle(this.postPrefab, false);
        }
        if (this.localBase != null)
        {
            this.localBase.GetComponentInChildren<MeshRenderer>().receiveShadows        = enabled;
            this.localBase.GetComponentInChildren<MeshRenderer>().shadowCastingMode     = enabled ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
            //Resets post bundle so we can reuse when we need new post
            ResourceLoader.UnloadAssetBundle(this.postBasePrefab, false);
        }
        if (this.localCorner != null)
        {
            this.localCorner.GetComponentInChildren<MeshRenderer>().receiveShadows      = enabled;
            this.localCorner.GetComponentInChildren<MeshRenderer>().shadowCastingMode   = enabled ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
            //Resets post bundle so we can reuse when we need new post
            ResourceLoader.UnloadAssetBundle(this.postCornerPrefab, false);
        }
    }

    /// <summary>
    /// Destroys the three instantiated pieces; the prefabs themselves are left alone.
    /// </summary>
    public void Dispose()
    {
        GameObject.Destroy(this.localBase);
        GameObject.Destroy(this.localPost);
        GameObject.Destroy(this.localCorner);
    }

    public GameObject PostObject { get { return this.localPost; } }

    public GameObject BaseObject    { get { return this.localBase; } }

    public GameObject CornerObject  { get { return this.localCorner; } }

    /// <summary>
    /// Returns the track's roll in degrees. The pitch of forward from horizontal (negated when
    /// climbing) tilts world up about cross(forward, up) into a reference normal, and the signed
    /// angle between it and currentNormal is the result. For example, flat forward (0,0,1) with
    /// normal (0,1,0) gives 0.
    /// </summary>
    public static float ComputeAngleOfPoint(Vector3 currentNormal, Vector3 forward)
    {
        Vector3 flattenForward  = forward;
        flattenForward.y        = 0.0f;
        float angle             = Vector3.Angle(flattenForward, forward);
        // Climbing forwards give a negative pitch, so the rotation about cross(forward, up) tilts
        // up consistently with the direction of travel.
        if (forward.y > 0)
            angle *= -1;
        Vector3 rotationAxis    = Vector3.Cross(forward, Vector3.up);
        rotationAxis.Normalize();
        Quaternion rotation     = Quaternion.AngleAxis(angle, rotationAxis);
        Vector3 rotatedVector   = rotation * Vector3.up;
        float angleofVector     = Vector3.Angle(rotatedVector, currentNormal);
        Vector3 crossAxis       = Vector3.Cross(rotatedVector, currentNormal);
        // The sign of the rotation axis along forward separates leaning one way from the other,
        // which UpdateTypeOfPost maps to Left or Right.
        float forwardAngle      = Vector3.Dot(crossAxis, forward);
        if (forwardAngle < 0.0f)
            angleofVector *= -1;
        return angleofVector;
    }

    /// <summary>
    /// Every post has contains few parts of prefabs, so we need to manage all to active different states
    /// </summary>
    public IEnumerator SetActive(bool active)
    {
        while (isLoading)
        {
            yield return null;
        }
        this.active = active;
        localBase.SetActive(active);
        localPost.SetActive(active);
        if (type != PostType.Center)
        {
            localCorner.SetActive(active);
        }
    }

    public bool IsActive
    {
        get { return active; }
    }

    /// <summary>
    /// Picks the prefab triple for the coaster type, falling back to the Steel set for any other
    /// value, and sets maxHeightAllowed from that type's database limit.
    /// </summary>
    private void SetPostPrefabsByCoasterType(CoasterTypeEnum coasterType)
    {
        switch (coasterType)
        {
            case CoasterTypeEnum.Metallic:
                this.postPrefab = Post.PostPrefabMetallic;
                this.postBasePrefab = Post.PostBasePrefabMetallic;
                this.postCornerPrefab = Post.PostCornerPrefabMetallic;
                break;
            case CoasterTypeEnum.Winged:
                this.postPrefab = Post.PostPrefabWinged;
                this.postBasePrefab = Post.PostBasePrefabWinged;
                this.postCornerPrefab = Post.PostCornerPrefabWinged;
                break;
            case CoasterTypeEnum.Inverted:
                this.postPrefab = Post.PostPrefabInverted;
                this.postBasePrefab = Post.PostBasePrefabInverted;
                this.postCornerPrefab = Post.PostCornerPrefabInverted;
                break;
            case CoasterTypeEnum.Wooden:
                this.postPrefab = Post.PostPrefabWooden;
                this.postBasePrefab = Post.PostBasePrefabWooden;
                this.postCornerPrefab = Post.PostCornerPrefabWooden;
                break;
            case CoasterTypeEnum.Hyper:
                this.postPrefab = Post.PostPrefabHyper;
                this.postBasePrefab = Post.PostBasePrefabHyper;
                this.postCornerPrefab = Post.PostCornerPrefabHyper;
                break;
            case CoasterTypeEnum.Dive:
                this.postPrefab = Post.PostPrefabDive;
                this.postBasePrefab = Post.PostBasePrefabDive;
                this.postCornerPrefab = Post.PostCornerPrefabDive;
                break;
            case CoasterTypeEnum.Accelerator:
                this.postPrefab = Post.PostPrefabAccelerator;
                this.postBasePrefab = Post.PostBasePrefabAccelerator;
                this.postCornerPrefab = Post.PostCornerPrefabAccelerator;
                break;
            default:
                this.postPrefab = Post.PostPrefabSteel;
                this.postBasePrefab = Post.PostBasePrefabSteel;
                this.postCornerPrefab = Post.PostCornerPrefabSteel;
                break;
        }
        maxHeightAllowed = CoasterDatabase.CoasterLimitationsDatabase[coasterType].maxHeight * Tile.height;
    }
    #endregion Methods
}
