/*
 * Shows one child of this object at a time as the selected explosion, stepping forward with E and
 * back with Q, and starts a camera shake on either key. Start activates the initial child, and
 * Update touches the children again only when the index actually changed.
 */
using UnityEngine;

namespace Elbevo.DALVAREX.common.Scripts
{
public class ExplosionSwitch : MonoBehaviour 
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
        if (Input.GetKeyDown(KeyCode.E))
        {
            StartCoroutine(cameraShake.Shake(.1f, .2f));
        }
        if (Input.GetKeyDown(KeyCode.Q))
        {
            StartCoroutine(cameraShake.Shake(.1f, .2f));
        }


        int prevSelectedExplosion = selectedExplosion;
		
		if(Input.GetKeyDown(KeyCode.E)) 
		{
			// Wraps around: with 4 children, E at index 3 gives 0, and Q at index 0 gives 3.
			if (selectedExplosion >= transform.childCount - 1)
			    selectedExplosion = 0;
			else
				selectedExplosion++;
		}
		if(Input.GetKeyDown(KeyCode.Q))
		{
		    if (selectedExplosion <= 0)
		        selectedExplosion = transform.childCount - 1;
		    else
		        selectedExplosion--;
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
			if(i == selectedExplosion)
				explosion.gameObject.SetActive(true);
			else
				explosion.gameObject.SetActive(false);
			i++;
		}
	}
}
}
