/*
 * Drops a bullet straight down from half the terrain height at 15 units per second, reporting its
 * position every frame through a satellitePos event. playSatellite starts the sequence: it lifts
 * the bullet to spawn height and may load an effect named by the skill's "perfab" track parameter,
 * adding LaserSatellite and a 7-second AutoDestroy to it. One second later the bullet's visual
 * child is shown and movement begins. Until then Update does nothing, not even the base off-screen
 * check. A destroyObj event fires when the bullet is destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BulletVerticalDownPath : BulletPath
{
    bool startUpdate = false;
    /// <summary>
    /// Replaced in playSatellite by half of SceneInfo's terrain height.
    /// </summary>
    float spawnHeight = 5f;
    float speed = 15;
    string bulletPerfabName;

    public BulletVerticalDownPath()
    { }

    // Use this for initialization
    protected override void Start()
    {
        base.Start();
        flyDir = new Vector2(0, -1);
    }

    public void playSatellite(SkillData skillData)
    {
        bulletPerfabName = skillData.perfabName;
        List<string> trackParams;

        // An empty name means no effect; playSiteEffect tests for exactly that.
        string perfabName = string.Empty;

        if (skillData.trackParam.TryGetValue("perfab", out trackParams))
        {
            perfabName = trackParams.Count > 0 ? trackParams[0] : string.Empty;
        }

        // Only y changes; x and z keep the bullet's current values.
        spawnHeight = SceneInfo.instance.terrainHeight / 2f;
        Vector3 viewPos = transform.position;
        viewPos.y = spawnHeight;
        transform.position = viewPos;

        StartCoroutine(playSiteEffect(perfabName));
    }

    IEnumerator playSiteEffect(string prefabName)
    {
        if (prefabName == string.Empty)
        {
            // With no "perfab" parameter there is no effect to play; the bullet still shows and
            // falls from its spawn height.
            StartCoroutine(delayShowBullet());
            yield break;
        }
        prefabName = "Prefabs/Effect/SkillEffect/" + prefabName + ".prefab";
        // The effect is loaded far away at x = 10000, and the yield waits for the load before it
        // is moved to the bullet.
        ResourceLoader res = new ResourceLoader(prefabName, typeof(GameObject),new Vector2(){x=10000},Quaternion.identity);
        yield return res;
        GameObject obj = res.resource as GameObject;
        Vector3 position = transform.position;
        obj.transform.position = position;
        obj.transform.rotation = transform.rotation;
        obj.AddComponent<LaserSatellite>();

        AutoDestroy auto = obj.AddComponent<AutoDestroy>();
        auto.destroyTime = 7f;

        // After the effect is placed at the spawn point, the bullet moves 2 units below it and
        // falls from there.
        position.y -= 2;
        transform.position = position;

        StartCoroutine(delayShowBullet());
    }

    IEnumerator delayShowBullet()
    {
        yield return new WaitForSeconds(1f);
        setBulletEffectActive(true);
        startUpdate = true;
    }

    public void setBulletEffectActive(bool active)
    {
        // Expects the visual to be a direct child named after the prefab plus "(Clone)", the name
        // Unity gives instantiated copies; if none is found, nothing happens.
        string bulletEffectName=bulletPerfabName+"(Clone)";
        Transform obj = transform.FindChild(bulletEffectName);
        if (obj != null)
        { 
           obj.gameObject.SetActive(active);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        KBEngine.Event.fireOut("destroyObj", new object[] { });
    }

    void updatePos()
    {
        Vector3 dir = new Vector2(0, -1);
        // The bullet faces up while it moves down.
        transform.up = new Vector2(0, 1);
        transform.position += dir * Time.deltaTime * speed;
        // The reported position is 0.2 units below the bullet's actual position.
        KBEngine.Event.fireOut("satellitePos", new object[] { transform.position + new Vector3() { y = -0.2f } });
    }

    // Update is called once per frame
    protected override void Update()
    {
        if (!startUpdate)
            return;
        base.Update();
        updatePos();
    }
}
