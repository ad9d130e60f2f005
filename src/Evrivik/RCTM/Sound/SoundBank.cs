/*
 * Holds the game's audio clips, set in the Unity inspector, with no logic of its own.
 * SoundManager's SoundBank property takes the bank on its own object or adds an empty one there.
 * In an added bank every clip is null, and the manager's play methods then return without sound.
 */
using UnityEngine;

namespace Evrivik.RCTM.Sound
{
    /// <summary>
    /// The game's sound effects and music, one clip each.
    /// </summary>
    public class SoundBank : MonoBehaviour
    {
        /// <summary>
        /// The fields are public so that Unity serializes them and the inspector can assign them. A
        /// clip left unassigned stays null.
        /// </summary>
        public AudioClip Broken3D;
        public AudioClip ButtonClick;
        public AudioClip CardSlide;
        public AudioClip CardUpgrade;
        public AudioClip CardUpgradeFireworks;
        public AudioClip ChaChing3D;
        public AudioClip ChainLift;
        public AudioClip ClaimReward;
        public AudioClip CoasterSnap;
        public AudioClip CoinsCollect;
        public AudioClip Delete;
        public AudioClip Drop;
        public AudioClip LevelUp;
        public AudioClip LevelUpFireworks;
        public AudioClip Lift;
        public AudioClip MenuClose;
        public AudioClip MenuOpen;
        public AudioClip MetallicFriction;
        public AudioClip MissionNotif;
        public AudioClip Negation;
        public AudioClip NewLand;
        public AudioClip NodeDrag;
        public AudioClip NodeRemove;
        public AudioClip NodeSelect;
        public AudioClip NumberIncrement;
        public AudioClip Opening;
        public AudioClip ParkBGM;
        public AudioClip PopupClose;
        public AudioClip PopupOpen;
        public AudioClip ProgressBar;
        public AudioClip Repair;
        public AudioClip Rotate;
        public AudioClip Scream;
        public AudioClip StatsPopIn;
        public AudioClip TabSelect;
        public AudioClip TicketCollect;
        public AudioClip ToiletFlush3D;
        public AudioClip WoodenFriction;
        public AudioClip XpCollect;
    }
}
