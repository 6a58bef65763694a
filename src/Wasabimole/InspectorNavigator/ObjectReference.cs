using UnityEngine;

namespace Wasabimole.InspectorNavigator
{
	/// <summary>
	/// One navigation history entry: the selected object plus the scene camera view to restore.
	/// </summary>
	[System.Serializable]
	public class ObjectReference
	{
		[SerializeField]
		public Object OReference;
		[SerializeField]
		public ObjectType OType;
		// Scene view camera reference for back and forth navigation
		[SerializeField]
		public Vector3 CPosition;
		[SerializeField]
		public Quaternion CRotation;
		[SerializeField]
		public float CSize;
		[SerializeField]
		public bool COrtho;
	}
}
