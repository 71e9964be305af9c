using UnityEngine;

namespace Elbevo.WelriRia.packs.WebDemoAssets.scripts
{
public class ECCameraShake : MonoBehaviour {
	public Transform camTransform;

	/// <summary>
	/// Static, so any caller sets the shake for every ECCameraShake at once.
	/// </summary>
	public static float shakeDuration = 0f;
	public static float shakeAmount = 0.7f;
	public float decreaseFactor = 1;
	
	Vector3 originalPos;
	
	void Awake()
	{
		if (camTransform == null)
		{
			camTransform = GetComponent(typeof(Transform)) as Transform;
		}
	}
	
	void OnEnable()
	{
		// The rest position is captured on every enable, and shakes are offsets from it.
		originalPos = camTransform.localPosition;
	}
	
	void Update()
	{
		if (shakeDuration > 0)
		{
			camTransform.localPosition = originalPos + Random.insideUnitSphere * shakeAmount;
			
			shakeDuration -= Time.deltaTime * decreaseFactor;
		}
		// Amount decays by decreaseFactor per second. At zero both values reset and the camera
		// returns to rest, so 0.1 with factor 1 ends after about 0.1 s.
		if(shakeAmount > 0)
		{
			shakeAmount -= Time.deltaTime * decreaseFactor;
		}
		else
		{
			shakeAmount = 0f;
			shakeDuration = 0f;
			camTransform.localPosition = originalPos;
		}
	}

}
}
