using System;
using UnityEngine;

/// <summary>
/// A pose of the doll: each part's local position and angle, by part name. Parts that the doll lacks are skipped.
/// </summary>
[Serializable]
public class DollPose
{
	#region Fields

	public string[] PartNames;
	public Vector3[] Positions;
	public float[] Angles;

	#endregion

	#region Methods

	public void Set(Doll doll)
	{
		for (var i = 0; i < PartNames.Length; i++)
		{
			var part = doll.transform.Find(PartNames[i]);
			if (part == null)
			{
				continue;
			}

			part.localPosition = Positions[i];
			part.localEulerAngles = new Vector3(0, 0, Angles[i]);
		}
	}

	#endregion
}
