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

	/// <summary>
	/// The frame in which the shared values last fell, so they fall once a frame however many
	/// instances run.
	/// </summary>
	static int s_decreasedFrame = -1;
	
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
		// Only the first instance to update in a frame lowers the shared values.
		float decrease = s_decreasedFrame != Time.frameCount ? Time.deltaTime * decreaseFactor : 0f;
		s_decreasedFrame = Time.frameCount;
		if (shakeDuration > 0)
		{
			camTransform.localPosition = originalPos + Random.insideUnitSphere * shakeAmount;
			
			shakeDuration -= decrease;
		}
		// Amount decays by decreaseFactor per second. At zero both values reset and the camera
		// returns to rest, so 0.1 with factor 1 ends after about 0.1 s.
		if(shakeAmount > 0)
		{
			shakeAmount -= decrease;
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
