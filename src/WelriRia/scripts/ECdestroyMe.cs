using UnityEngine;

namespace Elbevo.WelriRia.scripts
{
public class ECdestroyMe : MonoBehaviour {
	
	float timer;
	public float deathtimer = 10;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		timer += Time.deltaTime;
		
		// Destroys the whole GameObject deathtimer seconds (default 10) after its first update.
		if(timer >=  deathtimer){
			Destroy(this.gameObject);
		}
	}
}
}
