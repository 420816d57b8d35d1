/*
 * Shows floating damage numbers over the tank this component sits on and forwards hit calculations
 * to its TankController. Start resolves the anchor transform and the Player, then loads the number
 * prefab asynchronously into hurtObj. Each "onRefresHurtFlutter" event reaches every Hurter; only
 * the one whose Player ID matches the sufferer spawns a copy of hurtObj. OnDestroy deregisters
 * from the event system and destroys the loaded template.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// 受伤的人物 
public class Hurter : MonoBehaviour {
    [HideInInspector]
    public Transform hurtTrans;

    private Player player;

    [HideInInspector]
    public GameObject hurtObj;

    void Awake()
    {
        // Binds the event to the method of the same name on this instance; OnDestroy must call
        // deregisterOut so a destroyed object is not invoked.
        KBEngine.Event.registerOut("onRefresHurtFlutter", this, "onRefresHurtFlutter");
    }

    void Start()
    {
        hurtTrans = transform.FindChild("body/hurtcenter");
        if (hurtTrans == null)
        {
            hurtTrans = transform;
        }
        player = GetComponent<Player>();

        // Until this load finishes hurtObj is null, and any damage event arriving earlier is
        // dropped by the check in onRefresHurtFlutter.
        StartCoroutine(loadHurtObj());
     }

    IEnumerator loadHurtObj()
    {
        string prefabName = "Prefabs/Tanks/hit_tip.prefab";
        ResourceLoader res = new ResourceLoader(prefabName, typeof(GameObject));
        yield return res;
        // hurtObj stays null if the loaded resource is not a GameObject.
        hurtObj = res.resource as GameObject;
    }

    void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
        if(hurtObj != null)
        {
            Destroy(hurtObj);
        }
    }

   	// Update is called once per frame
	void Update () {
	}

    public void onCalHurt(BulletAction bullet, uint skillID, List<object> hurtLengthList, List<object> sufferList)
    {
        // The attacker ID comes from the tank that cast the bullet, so that object must carry a
        // TankController.
        int playerID = bullet.tankCastSkill.GetComponent<TankController>().playerID;
        TankController controller = GetComponent<TankController>();
        // An empty sufferList means nobody was hit, so calHurt is not called.
        if (controller != null && sufferList.Count > 0) {
            controller.calHurt(playerID, skillID, hurtLengthList, sufferList);
        }
    }

    // 开始执行发伤害
    public void onRefresHurtFlutter(bool sub, int hp, bool critical, uint attackID, uint sufferID)
    { 
        // The event is broadcast to every Hurter, so each one filters by comparing its own
        // playerID against sufferID widened to long.
        if (player == null || (player.playerID != (long)sufferID))
        {
            return;
        }

        TankController pcontroller = player.GetComponent<TankController>();
        if (!pcontroller || pcontroller.isDie)
        {
            return;
        }

        if (!hurtObj || !hurtTrans)
        {
            return;
        }

        // hurtObj is kept as a template, and each hit gets its own copy.
        GameObject flutterObj = Instantiate(hurtObj, hurtTrans.position, Quaternion.Euler(0f, 0f, 0f)) as GameObject;
        if(flutterObj == null)
        {
            return;
        }

        flutterObj.SetActive(true);

        HurtFlutter hurtFlutter = flutterObj.AddComponent<HurtFlutter>();
        hurtFlutter.showFlutter(sub, hp, critical, attackID, sufferID);
        flutterObj.AddComponent<AutoDestroy>();
    }
}
