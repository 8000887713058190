using UnityEngine;

[ExecuteInEditMode]
public class GMRLineal : MonoBehaviour {

	public Vector3 m_rotationSpeed;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		// Unscaled time keeps it spinning while the time scale is zero. Speeds are in degrees per
		// second.
		float dt = Time.unscaledDeltaTime;
		gameObject.transform.Rotate( m_rotationSpeed.x * dt, m_rotationSpeed.y * dt, m_rotationSpeed.z * dt );

	}
}
