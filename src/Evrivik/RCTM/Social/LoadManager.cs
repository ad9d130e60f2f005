/*
 * Unity component that, on Start, shows the loading view and then opens the park.
 */
using Copper.Module.ViewManagerSystem;
using UnityEngine;
using Evrivik.RCTM.AI;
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
