/*
 * Registers itself with the room manager on Awake and picks a spawn transform from up to three
 * child levels (side, then order, then seed), each chosen by index modulo that level's child
 * count. A level with no children returns itself, so with two side children side 3 picks child 1.
 */
using KBEngine;
using UnityEngine;

public class SpawnSpot : MonoBehaviour {


	void Awake()
	{
		if(RoomManager.instance == null)
		{
			return;
		}
		RoomManager.instance.spawnSpot = this;
	}

	public Transform getSpot(int side, int order, int seed)
	{
		if(transform.childCount == 0){
			return transform;
		}
		Transform sideSpot = transform.GetChild(side % transform.childCount);
		if(sideSpot.childCount == 0){
			return sideSpot;
		}
		Transform sideOrderSpot = sideSpot.GetChild(order % sideSpot.childCount);
		if(sideOrderSpot.childCount == 0){
			return sideOrderSpot;
		}
		return sideOrderSpot.GetChild(seed % sideOrderSpot.childCount);
	}
}
