using UnityEngine;

namespace Evrivik.RCTM.ParkEditor
{
	/// <summary>
	/// A card dragged from the build menu into the park: the card, and where the finger is on the
	/// screen.
	/// </summary>
	public struct DragBuildingNewParkEntityCommandStruct
	{
		public Vector2 pos;
		public BaseCardData parkEntityData;
	}
}
