using UnityEngine;

namespace Elbevo.WelriRia.packs.WebDemoAssets.scripts
{
public class ECCameraShakeProjectile : MonoBehaviour {
	public Animator CamerShakeAnimator;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void ShakeCamera()
	{
		// The trigger name must match a parameter in the animator's controller.
		CamerShakeAnimator.SetTrigger("CameraShakeTrigger");
	}
}
}
