// Stand-in for the touch-joystick store asset: GetAxis("Horizontal"/"Vertical") is the finger's
// offset from the stick's centre over its radius, clamped to the unit circle. The host sets the finger.
using UnityEngine;

public class CNAbstractController : MonoBehaviour {
    public Vector3 centre;
    public float radius = 100f;
    Vector3 finger;
    bool touching;

    public void Touch(Vector3 position) { finger = position; touching = true; }
    public void Release() { touching = false; }

    public float GetAxis(string axisName) {
        if (!touching) return 0f;
        Vector3 offset = (finger - centre) * (1f / radius);
        if (offset.magnitude > 1f) offset = offset.normalized;
        return axisName == "Horizontal" ? offset.x : axisName == "Vertical" ? offset.y : 0f;
    }
}
