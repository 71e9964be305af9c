using UnityEngine;

namespace Elbevo.DALVAREX.common.Scripts
{
public class Rotator : MonoBehaviour {

	public float rotationSpeed;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

		// rotationSpeed is in degrees per second around the local down axis.
		transform.Rotate(Vector3.down,rotationSpeed * Time.deltaTime);
	
	}
}
}
