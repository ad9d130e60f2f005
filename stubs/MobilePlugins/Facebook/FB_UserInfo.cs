// Stand-in for Stan's Assets FB_UserInfo: the signed-in player's name and profile picture; the picture is a blank texture given on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class FB_UserInfo
{
    // The Graph API's "large" picture is 200 pixels wide.
    private const int LargePictureSize = 200;

    private readonly string id;
    private readonly string firstName;
    private readonly Dictionary<FB_ProfileImageSize, Texture2D> profileImages = new Dictionary<FB_ProfileImageSize, Texture2D>();

    public event Action<FB_UserInfo> OnProfileImageLoaded;

    public FB_UserInfo(string id, string firstName)
    {
        this.id = id;
        this.firstName = firstName;
    }

    public string FirstName
    {
        get { return firstName; }
    }

    public void LoadProfileImage(FB_ProfileImageSize size)
    {
        Debug.Log("FB_UserInfo: load " + size + " picture of " + id + " (blank texture, nothing downloaded)");
        MobilePluginsRunner.Schedule(() =>
        {
            profileImages[size] = new Texture2D(LargePictureSize, LargePictureSize);

            Action<FB_UserInfo> handler = OnProfileImageLoaded;
            if (handler != null)
            {
                handler(this);
            }
        });
    }

    /// <summary>
    /// Null until LoadProfileImage has answered for this size.
    /// </summary>
    public Texture2D GetProfileImage(FB_ProfileImageSize size)
    {
        Texture2D image;
        return profileImages.TryGetValue(size, out image) ? image : null;
    }
}
