/*
 * Holds what the game knows about one friend (name, level, park value, network origin, PlayFab
 * record, profile picture) and fills it in asynchronously. GetPlayfabUserData reads one compressed
 * save entry from the friend's PlayFab user data, unpacks it into PlayerBasicInfoSaveData and
 * copies the level and park value. LoadProfileImage fetches the friend's Facebook picture. Both
 * paths report completion by raising SocialEventManager.DispatchUserDataRetrieved with this
 * instance, so listeners must check which field changed.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using PlayFab.ClientModels;
using SA_Common;
using PlayFab;

namespace Evrivik.RCTM.Social
{

	public class FriendInfo
	{
		public string Name {get;set;}
		public int Level {get;set;}
		public float ParkValue {get;set;}
		public SocialNetworkType SocialNetworkOrigin { get; set; }
		public PlayFab.ClientModels.FriendInfo PlayfabInfo { get; set; }

		public FB_UserInfo fbUserInfo;

		/// <summary>
		/// Holds a single key; the request asks only for that entry, and the success path reads it
		/// back through index 0.
		/// </summary>
		private List<string> basicInfoKey = new List<string>();

		public Texture2D profilePicture;
		public string friendID = string.Empty;

		/// <summary>
		/// Level and ParkValue stay at -1 until a successful GetPlayfabUserData copies the server
		/// values.
		/// </summary>
		public FriendInfo()
		{
			this.Name = "Unknown";
			this.Level = -1;
			this.ParkValue = -1;
			this.basicInfoKey.Add("PlayerBasicInfoSaveData.gd0");
			this.SocialNetworkOrigin = SocialNetworkType.GamingNetwork;
		}

		public Texture2D GetProfilePicture()
		{
			return profilePicture;
		}

		/// <summary>
		/// The friendID parameter hides the public field of the same name. When it is null, the id
		/// comes from PlayfabInfo, which must then be set. Each failure retries with one try fewer,
		/// so the default of 3 allows the first attempt plus three retries.
		/// </summary>
		public void GetPlayfabUserData(string friendID = null, int numberOfTries = 3)
		{
			string playfabID = (friendID != null) ? friendID : PlayfabInfo.FriendPlayFabId;

			GetUserDataRequest request;
		    request = new GetUserDataRequest()
		    {
		        PlayFabId = playfabID,
		        Keys = this.basicInfoKey
		    };

			try
			{
				PlayFabClientAPI.GetUserData(request, result =>
				{

					// An empty result is only logged and is not retried, unlike a parse failure or
					// an API error.
					if (result.Data == null || result.Data.Count == 0)
					{
						Log("No basic Friend info available");
					}
					else
					{
						try
						{
							Log("Succeeded retrieve Basic player info " + playfabID);
							PlayerBasicInfoSaveData serverData = new PlayerBasicInfoSaveData();

							// The stored value carries one leading character ahead of the
							// compressed payload, and the next step removes it.
							string jsonData = result.Data[this.basicInfoKey[0]].Value;
							// Drops the first character before decompression.
							jsonData = jsonData.Substring(1, jsonData.Length -1);

							jsonData = Utils.SaveFileUtils.DecompressSaveFileString(jsonData);

	                		// FromJsonOverwrite fills the fresh object in place, so fields missing
	                		// from the JSON keep their defaults.
	                		JsonUtility.FromJsonOverwrite(jsonData, serverData);

		                    this.Level = serverData.playerLevel;
							this.ParkValue = serverData.parkValue;

							SocialEventManager.DispatchUserDataRetrieved(this);
		        			
			        	}
						catch (Exception)
						{
							Log("Failed to retrieve Basic player info, invalid format on playfab for playerID: " + playfabID);
							// Retries pass the original friendID, which may be null, so each retry
							// resolves the id from PlayfabInfo again.
							if (numberOfTries > 0)
							{
								GetPlayfabUserData(friendID, --numberOfTries);
							}
						}
						
					}					
					
					
				},
				error =>
				{
					Log("PlayFab: error retrieving GetPlayfabUserData: " + error.ErrorMessage);
					SocialPlatformsUtil.displayPlayfabErrorMessage(error);
					if (numberOfTries > 0)
					{
						GetPlayfabUserData(friendID, --numberOfTries);
					}
				});
			}
			catch (Exception)
			{
				Log("Playfab exception");
				// This catches exceptions thrown synchronously while the request is being issued;
				// callback failures are handled by the branches above.
				if (numberOfTries > 0)
				{
					GetPlayfabUserData(friendID, --numberOfTries);
				}
			}
		}

		/// <summary>
		/// Needs PlayfabInfo.FacebookInfo to be set. The loaded texture arrives later through
		/// OnProfileImageLoaded.
		/// </summary>
		public void LoadProfileImage()
		{
				SA_WWWTextureLoader loader =  SA_WWWTextureLoader.Create();
				loader.OnLoad += OnProfileImageLoaded;
				loader.LoadTexture( GetProfileUrl( this.PlayfabInfo.FacebookInfo.FacebookId ) );
		}
			
		/// <summary>
		/// Builds the Graph picture address from the user id, with the large size enum name as the
		/// type parameter.
		/// </summary>
		private string GetProfileUrl(string userID) {
			return "https://graph.facebook.com/" + userID + "/picture?type=" + FB_ProfileImageSize.large.ToString();
		}

		/// <summary>
		/// Raises the same event as the user-data path, so listeners receive it once per completed
		/// load of either kind.
		/// </summary>
		private void OnProfileImageLoaded(Texture2D image) {
			profilePicture = image;
			SocialEventManager.DispatchUserDataRetrieved(this);
		}

		private void Log(object message)
		{
		}
	}
}
