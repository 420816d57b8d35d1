using UnityEngine;
using gamelogic;

/// <summary>
/// Placeholder trigger; every handler is empty.
/// </summary>
public class BulletFirePillarTrigger : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
    }

    void OnTriggerEnter2D(Collider2D other)
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
