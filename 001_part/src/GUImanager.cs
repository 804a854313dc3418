using UnityEngine;

/// <summary>
/// In-flight GUI manager. Scripts raise canvasalpha on user activity.
/// </summary>
public class GUImanager : MonoBehaviour {
	public static float canvasalpha = 1f;
}
