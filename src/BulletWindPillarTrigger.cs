/*
 * Holds flying bullets that touch this wind pillar, lifts them for a set time, then throws them
 * out sideways along a fresh path. OnTriggerEnter2D stops a bullet's normal path, starts a
 * circling path on the bullet and records its parent object in objDict under the bullet's serial
 * id, and each Update lifts every held parent. Once an entry is older than duration, updatePos
 * copies it into delObjDict and throws it out in that same frame with initVelocity. After more
 * than one further second the key is removed from both dictionaries. push sets the throw direction
 * and copies tuning values from a WindPillarInfo on the same object.
 */
using UnityEngine;
using System.Collections.Generic;

public class BulletWindPillarTrigger : MonoBehaviour
{
    /// <summary>
    /// flyDir scaled by flyOutPower; flyOut hands it to the bullet's parabola or change path as the
    /// start velocity.
    /// </summary>
    Vector2 initVelocity = new Vector2();
    /// <summary>
    /// Bullets currently held, keyed by skill serial id. A key stays here until it is removed
    /// together with its delObjDict entry, so the same bullet entering again in that window is
    /// ignored.
    /// </summary>
    Dictionary<ulong, stBullet> objDict = new Dictionary<ulong, stBullet>();
    /// <summary>
    /// Entries past duration. Their startTime is reset to the moment they expired, and hasFlyOut
    /// marks those already thrown out.
    /// </summary>
    Dictionary<ulong, stBullet> delObjDict = new Dictionary<ulong, stBullet>();

    float duration = 2;
    Vector2 flyDir = Vector2.left;//飞出的弹道，左右方向
    // 圆周运动参数
    float angleSpeed = 10;
    float radius = 1;

    float riseSpeed = 1;

    float flyOutPower = 5;
    // Use this for initialization
    void Start()
    {
        // With the defaults this gives (-5, 0); push replaces it.
        initVelocity = flyDir * flyOutPower;
    }

    //在风柱左右，使用这个函数推动子弹
    public void push(bool forward)
    {
        // The direction and its velocity are set before the info lookup, so they are kept even when
        // the defaults are used.
        flyDir = forward ? Vector2.right : Vector2.left;
        initVelocity = flyDir * flyOutPower;

        WindPillarInfo wpi = GetComponent<WindPillarInfo>();
        if (wpi == null)
        {
            Debug.LogError("风柱上没有挂载信息脚本，使用默认值");
            return;
        }

        // flyOutPower is copied as well because flyOut passes it on with the velocity. Example:
        // push(true) with an info value of 8 gives initVelocity (8, 0).
        flyOutPower = wpi.flyOutPower;
        initVelocity = flyDir * wpi.flyOutPower;
        angleSpeed = wpi.angleSpeed;
        radius = wpi.radius;
        riseSpeed = wpi.riseSpeed;
        duration = wpi.duration;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if(!isFlyBullet(other))
        {
            return;
        }

        // Colliders without a BulletAction all map to key 0, so only one of them can be held at a
        // time.
        ulong ssid = getBulletSSID(other);
        if (objDict.ContainsKey(ssid))
        {
            return;
        }

        Transform t = other.gameObject.transform;
        // The parent is the path object that carries the bullet; it is what gets lifted and later
        // handed to flyOut.
        GameObject go = t.parent.gameObject;

        //子弹轨迹停止
        BulletPath bp = go.GetComponent<BulletPath>();
        if (bp != null)
        {
            bp.enabled = false;
        }

        // BulletPath is turned off on both the parent and the bullet, because either one may carry
        // it.
        GameObject bulletObj = t.gameObject;
        //子弹轨迹停止
        bp = bulletObj.GetComponent<BulletPath>();
        if (bp != null)
        {
            bp.enabled = false;
        }

        // The circling runs on a new component on the bullet itself, so the bullet turns while the
        // parent rises; flyOut later finds and disables it.
        BulletCirclePath cp = t.gameObject.AddComponent<BulletCirclePath>();
        cp.push(radius, angleSpeed);

        //子弹图标向上
        t.parent.up = Vector3.up;

        //自动消失
        stBullet tbullet = new stBullet();
        tbullet.obj = go;
        // Start of the hold, which updatePos measures against duration.
        tbullet.startTime = Time.time;
        objDict.Add(ssid, tbullet);
    }

    //判断是否为飞行中的子弹
    bool isFlyBullet(Collider2D other)
    {
        BulletPath bp = other.GetComponentInParent<BulletPath>();
        if (bp == null)
        {
            return false;
        }

        // GetComponentInParent looks at the collider's object and its ancestors. Bullets whose
        // skill data sets ignoreWindPillar pass through the pillar.
        return !bp.skillData.ignoreWindPillar;
    }

    ulong getBulletSSID(Collider2D other)
    {
        BulletAction ba = other.GetComponent<BulletAction>();
        if (ba == null)
        {
            return 0;
        }

        return ba.skillSerialID;
    }

    //更新坐标，同时也是计时
    void updatePos()
    {
        //loop添加修改属性会报错，所以用下面的方法处理
        foreach (KeyValuePair<ulong, stBullet> kv in objDict)
        {
            stBullet bullet = kv.Value;
            // Example: with duration 2 and a bullet caught at time 10, it rises until 12, is
            // thrown out at 12, and its keys are dropped once time passes 13.
            if (Time.time - bullet.startTime >= duration)
            {
                if (!delObjDict.ContainsKey(kv.Key))
                {
                    stBullet t = new stBullet();
                    t.obj = bullet.obj;
                    t.hasFlyOut = false;
                    t.startTime = Time.time;
                    delObjDict.Add(kv.Key, t);
                }
                // Expired entries stop rising here even though they stay in objDict.
                continue;
            }

            if (bullet.obj == null)
            {
                continue;
            }
            bullet.obj.transform.position += Vector3.up * riseSpeed * Time.deltaTime;
        }

        // hasFlyOut keeps each entry from being thrown out twice; the updated copies are written
        // back after the loop.
        Dictionary<ulong, stBullet> flyOutObjDict = new Dictionary<ulong, stBullet>();
        foreach (KeyValuePair<ulong, stBullet> kv in delObjDict)
        {
            if (kv.Value.hasFlyOut)
            {
                continue;
            }

            stBullet bullet = kv.Value;
            flyOut(bullet.obj);
            stBullet flyOutBullet = kv.Value;
            flyOutBullet.hasFlyOut = true;
            flyOutObjDict.Add(kv.Key, flyOutBullet);
        }

        foreach (KeyValuePair<ulong, stBullet> kv in flyOutObjDict)
        {
            if (delObjDict.ContainsKey(kv.Key))
            {
                delObjDict.Remove(kv.Key);
                delObjDict.Add(kv.Key, kv.Value);
            }
        }

        // Both keys are dropped together once an expired entry is more than one second old, and
        // from then on the same serial id can be captured again.
        List<ulong> delKeyList = new List<ulong>();
        foreach (KeyValuePair<ulong, stBullet> kv in delObjDict)
        {
            if (Time.time - delObjDict[kv.Key].startTime > 1f)
            {
                delKeyList.Add(kv.Key);
            }
        }

        foreach(ulong key in delKeyList)
        {
            if (delObjDict.ContainsKey(key))
            {
                delObjDict.Remove(key);
            }

            if (objDict.ContainsKey(key))
            {
                objDict.Remove(key);
			}
        }
    }

    // Update is called once per frame
    void Update()
    {
        updatePos();
    }

    void OnDestroy()
    {
        //防止突然销毁导致子弹消失
        foreach(KeyValuePair<ulong, stBullet> kv in objDict)
        {
            // Bullets that are still held are released when the pillar goes away; otherwise they
            // would stay frozen with their normal path turned off. Those already thrown out fly on.
            if (delObjDict.ContainsKey(kv.Key) && delObjDict[kv.Key].hasFlyOut)
            {
                continue;
            }
            flyOut(kv.Value.obj);
        }
    }

	//让子弹飞出去
    void flyOut(GameObject go)
    {
        // Unity's bool test on an object is also false for objects that have already been
        // destroyed.
        if (!go)
        {
            return;
        }

        //恢复到平常状态，当申请变换 横着时--》竖的时候--》一直很奇怪转身的问题时，就需要强制改过来
        BulletCirclePath cp = go.GetComponentInChildren<BulletCirclePath>();
        if (cp != null)
        {
            // The rotation is reset to identity before the circling path is disabled, so the
            // bullet does not keep the spin angle it had.
            cp.transform.rotation = Quaternion.Euler(Vector3.zero);
            cp.enabled = false;
        }

        BulletParabolaPath pp = go.GetComponent<BulletParabolaPath>();
        if (pp != null)
        {
            //传入初始状态值
            pp.pushPathData(initVelocity, pp.tankCastSkill, pp.skillData, flyOutPower);
            pp.enabled = true;
        }

        BulletChangePath chp = go.GetComponent<BulletChangePath>();
        if (chp != null)
        {
            //传入初始状态值
            chp.pushPathData(initVelocity, chp.tankCastSkill, chp.skillData, flyOutPower);
            chp.enabled = true;
        }
    }
}
