/*
 * Creates and removes fire and wind pillars in response to three KBEngine out-events. Each enable
 * flag makes repeated toggles with the same value no-ops. Enabling starts an asynchronous prefab
 * load whose callback attaches the trigger component and fires "onGeneratePillar" with randomPos.
 * Disabling destroys the instance. "onRefreshWindPillarFlyDir" pushes a new direction into the
 * wind pillar that already exists.
 */
using UnityEngine;

public class PillarGenerator : MonoBehaviour {

    bool enableFire;
    bool enableWind;
    GameObject fireObj;
    GameObject windObj;

    void Awake()
    {
        KBEngine.Event.registerOut("onGeneratorFire", this, "onGeneratorFire");
        KBEngine.Event.registerOut("onGeneratorWindPillar", this, "onGeneratorWindPillar");
        KBEngine.Event.registerOut("onRefreshWindPillarFlyDir", this, "onRefreshWindPillarFlyDir");
    }

    void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
    }

    // 生成预烈火柱
    public void onGeneratorFire(bool enable, Vector3 randomPos)
    {
        // A second enable while one is already active is ignored, so only one fire pillar is ever
        // loaded at a time.
        if (enableFire == enable)
        {
            return;
        }

        // The flag changes before the load completes, so the callback can see a later disable and
        // discard what it loaded.
        enableFire = enable;

        if (enable)
        {
            ResourceManager.instance.loadResource("Prefabs/Scenes/Common/weather_1.prefab", typeof(GameObject), delegate(object go)
            {
                if (go == null)
                {
                    return;
                }
                // A disable that came while loading leaves no pillar.
                if (!enableFire)
                {
                    Destroy(go as GameObject);
                    return;
                }
                fireObj = go as GameObject;
                fireObj.AddComponent<BulletFirePillarTrigger>();

                // 发送生成烈火柱事件 显示预警柱子
                KBEngine.Event.fireOut("onGeneratePillar", randomPos);
            }, new Vector3() { x = randomPos.x, z = 10f}, Quaternion.Euler(new Vector3(0f, 0f, 90f)));

            
            
        }
        else
        {
            if (fireObj)
            {
                // fireObj keeps pointing at the destroyed object, and Unity's overloaded bool
                // check reads that as false.
                Destroy(fireObj);
            }
        }
    }

    // 生成旋风柱
    public void onGeneratorWindPillar(bool enable, Vector3 randomPos, bool forward)
    {
        if (enableWind == enable)
        {
            return;
        }

        enableWind = enable;

        if (enableWind)
        {
            ResourceManager.instance.loadResource("Prefabs/Scenes/Common/weather_2.prefab", typeof(GameObject), delegate(object go)
            {
                if (go == null)
                {
                    return;
                }
                // A disable that came while loading leaves no pillar.
                if (!enableWind)
                {
                    Destroy(go as GameObject);
                    return;
                }
                windObj = go as GameObject;
                BulletWindPillarTrigger trigger = windObj.AddComponent<BulletWindPillarTrigger>();
                // The trigger takes its initial push direction from the enabling event.
                // onRefreshWindPillarFlyDir can change it later.
                trigger.push(forward);

                // 发送生成烈火柱事件 显示预警柱子
                KBEngine.Event.fireOut("onGeneratePillar", randomPos);
            }, new Vector3() { x = randomPos.x, y = -15f, z = 10f}, new Quaternion());
        }
        else
        {
            // A disable that arrives before the async load finishes finds windObj unset; the load
            // then drops the pillar.
            Destroy(windObj);
        }
    }

    public void onRefreshWindPillarFlyDir(bool forward)
    {
        // Direction updates that arrive before the wind pillar has loaded, or after it is gone,
        // are ignored.
        if (windObj == null)
        {
            return;
        }

        BulletWindPillarTrigger trigger = windObj.GetComponent<BulletWindPillarTrigger>();
        // This relies on the BulletWindPillarTrigger that was added when the pillar loaded.
        trigger.push(forward);
    }
    
}
