/*
 * Destroys its own GameObject destroyTime seconds after Start, by waiting in a coroutine.
 */
using UnityEngine;
using System.Collections;

public class AutoDestroy : MonoBehaviour
{
    public float destroyTime = 5;

    void Start()
	{
		StartCoroutine(delayDestroy());
    }

    private IEnumerator delayDestroy()
    {
        yield return new WaitForSeconds(destroyTime);
		Destroy(gameObject);
	}
}
