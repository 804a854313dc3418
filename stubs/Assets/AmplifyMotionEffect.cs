// Stand-in for the motion-blur store asset: a Behaviour whose only used member is `enabled`.
using UnityEngine;

public class AmplifyMotionEffect : MonoBehaviour {
}
