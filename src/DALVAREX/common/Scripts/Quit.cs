using UnityEngine;

namespace Elbevo.DALVAREX.common.Scripts
{
public class Quit : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
	
	}
	
	/// <summary>
	/// Application.Quit is ignored in the editor, so Escape only closes a built player.
	/// </summary>
	public void Update()
    {
        //quit if Esc pressed
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }
}
}
