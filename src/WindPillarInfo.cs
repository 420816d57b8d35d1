using UnityEngine;

/// <summary>
/// Tuning values for a wind pillar, set in the inspector; this class has no behaviour of its own.
/// </summary>
public class WindPillarInfo : MonoBehaviour {
    public float radius = 1f;
    public float angleSpeed = 10f;
    public float riseSpeed = 1f;

    public float flyOutPower = 5f;
    public float duration = 2f;

	// Use this for initialization
	void Start () {
	
	}

    
    // Update is called once per frame
    void Update () {
	
	}
}
