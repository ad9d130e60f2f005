/*
 * Fills one UI row with a player's name, level, park value and profile picture. The row becomes
 * either a friend row with a gift icon, or a leaderboard row with a rank, a rank sprite and a
 * trophy or medal background. SetIsLeaderboardData destroys the parts the chosen mode does not
 * use, so it fixes the mode for good and belongs once per row.
 */
using UnityEngine;

public class SocialFriendData : MonoBehaviour
{
    public UnityEngine.UI.Button SocialFriendButton
    {
        get
        {
            return socialFriendButton;
        }
    }

    /// <summary>
    /// Ranks up to this value each get their own sprite and the trophy background; every lower rank
    /// shares the sprite at this index.
    /// </summary>
    const int ThirdPosition = 3;

    [Header("Global Data")]
    [SerializeField]
    UnityEngine.UI.Text nameText;
    [SerializeField]
    UnityEngine.UI.Text levelNumberText;
    [SerializeField]
    UnityEngine.UI.Text parkValueText;
    [SerializeField]
    UnityEngine.UI.Image profileImage;
    [SerializeField]
    UnityEngine.UI.Button socialFriendButton;

    [Header("Rank Data")]
    [SerializeField]
    UnityEngine.UI.Text rankText;
    [SerializeField]
    UnityEngine.UI.Image[] rankImages;
    [SerializeField]
    UnityEngine.GameObject rankGameObject;
    [SerializeField]
    UnityEngine.UI.Image trophyBackgroundImage;
    [SerializeField]
    UnityEngine.UI.Image medalBackgroundImage;
    [SerializeField]
    UnityEngine.GameObject rankData;


    [Header("Friend Data")]
    [SerializeField]
    UnityEngine.GameObject giftFriendGameObject;
    [SerializeField]
    UnityEngine.GameObject friendData;

    /// <summary>
    /// Set by SetFilter and read back through Filter.
    /// </summary>
    string filter;
    public string Filter
    {
        get
        {
            return filter;
        }
    }

    public void SetFriendBasicInfo(string name, string level, string parkValue)
    {
        nameText.text = name;
        levelNumberText.text = level;
        parkValueText.text = parkValue;
    }

    public void SetFilter(string filter)
    {
        this.filter = filter;
    }

    /// <summary>
    /// Null-checked because leaderboard mode destroys the gift icon; calls after that do nothing.
    /// </summary>
    public void DisplayGiftIcon(bool enable)
    {
        if (giftFriendGameObject != null)
        {
            giftFriendGameObject.SetActive(enable);
        }
    }

    /// <summary>
    /// Destroys the unused objects rather than hiding them, so a later call with the other mode
    /// cannot bring them back.
    /// </summary>
    public void SetIsLeaderboardData(bool isLeaderboard, int rank)
    {
        if (!isLeaderboard)
        {
            if (rankGameObject != null)
            {
                GameObject.Destroy(rankGameObject);
            }
            if (rankData != null)
            {
                GameObject.Destroy(rankData);
            }
            if (friendData != null)
            {
                friendData.SetActive(true);
            }
        }
        else
        {
            if (friendData != null)
            {
                GameObject.Destroy(friendData);
            }
            if (giftFriendGameObject != null)
            {
                GameObject.Destroy(giftFriendGameObject);
            }
            if (rankData != null)
            {
                rankData.SetActive(true);
            }
            if (rankGameObject != null)
            {
                rankGameObject.SetActive(true);
            }
            if (rankText != null)
            {
                rankText.text = rank.ToString();
            }
            // Ranks 1 to 3 map to sprite indexes 0 to 2, and every later rank maps to 3. Example:
            // rank 2 selects index 1 and rank 7 selects index 3, while rank 0 gives -1 and shows
            // no sprite. rankImages is used without a null check, so it must be assigned.
            int spriteValueToUse = rank <= ThirdPosition ? rank - 1 : ThirdPosition;
            for (int i = 0, length = rankImages.Length; i < length; i++)
            {
                rankImages[i].gameObject.SetActive(i == spriteValueToUse);
            }
            // The top three show the trophy background and destroy the medal one; other ranks do
            // the opposite.
            if (rank <= ThirdPosition)
            {
                if (trophyBackgroundImage != null)
                {
                    trophyBackgroundImage.gameObject.SetActive(true);
                }
                if (medalBackgroundImage != null)
                {
                    GameObject.Destroy(medalBackgroundImage.gameObject);
                }
            }
            else
            {
                if (medalBackgroundImage != null)
                {
                    medalBackgroundImage.gameObject.SetActive(true);
                }
                if (trophyBackgroundImage != null)
                {
                    GameObject.Destroy(trophyBackgroundImage.gameObject);
                }
            }
        }
    }

    public void SetProfilePictureSprite(Sprite sprite)
    {
        if (profileImage != null)
        {
            profileImage.sprite = sprite;
        }
    }
}
