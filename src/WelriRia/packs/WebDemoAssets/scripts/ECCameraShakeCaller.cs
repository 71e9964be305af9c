using UnityEngine;

namespace Elbevo.WelriRia.packs.WebDemoAssets.scripts
{
public class ECCameraShakeCaller : MonoBehaviour {


	public float ProjectileShakeDuration = 0.08f;
	public float ProjectileShakeAmount = 0.1f;

	// Use this for initialization
	void Start () {

		// Sets the shared static values once at Start, which shakes every ECCameraShake.
		ECCameraShake.shakeDuration = ProjectileShakeDuration;
		ECCameraShake.shakeAmount = ProjectileShakeAmount;

	}
	// Update is called once per frame
	void Update () {
	
	}
}
}
