using UnityEngine;

/// <summary>
/// Damage value, 100 by default, set per object in the Inspector.
/// </summary>
public class GuideHurt : MonoBehaviour {

    public int hurt = 100;

	// Use this for initialization
	void Start () {
        
    }
	
	// Update is called once per frame
	void Update () {
		
	}
}
