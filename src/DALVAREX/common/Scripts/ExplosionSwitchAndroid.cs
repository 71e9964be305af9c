/*
 * Uses the same one-visible-child cycling as the keyboard version, but each left mouse button
 * press shakes the camera and steps forward only, wrapping from the last child back to the first.
 */
using UnityEngine;

namespace Elbevo.DALVAREX.common.Scripts
{
public class ExplosionSwitchAndroid : MonoBehaviour 
{
	public int selectedExplosion =  0;
    public CameraShake cameraShake;
	// Use this for initialization
	void Start ()
	{
		SelectExplosion();
	}

	// Update is called once per frame
	void Update ()
	{
        if (Input.GetMouseButtonDown(0))
        {
            StartCoroutine(cameraShake.Shake(.1f, .2f));
        }
      


        int prevSelectedExplosion = selectedExplosion;
		
		if(Input.GetMouseButtonDown(0))
		{
			if (selectedExplosion >= transform.childCount - 1)
			    selectedExplosion = 0;
			else
				selectedExplosion++;
		}
		
		if (prevSelectedExplosion != selectedExplosion)
		{
			SelectExplosion();
		}
	}

	void SelectExplosion()
	{
		int i = 0;
		foreach(Transform explosion in transform)
		{
			// Activates only the child whose hierarchy position matches the index; an index past
			// the last child leaves every child hidden.
			if(i == selectedExplosion)
				explosion.gameObject.SetActive(true);
			else
				explosion.gameObject.SetActive(false);
			i++;
		}
	}
}
}
