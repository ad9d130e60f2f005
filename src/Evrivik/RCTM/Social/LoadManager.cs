using CarbonCore.Utils.Unity.Runtime.Core;
using Copper.Module.ViewManagerSystem;
using Evrivik.Utils;
using UnityEngine;
using Evrivik.CopperGame;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.Audio;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Utils;

namespace Evrivik.RCTM.Social
{
	public class LoadManager : MonoBehaviour
	{
		public void Start ()
		{
			ViewManager.Instance.AddView (ViewIDS.Loading, null);

			ParkManager.OpenPark ();
		}
	}
}
