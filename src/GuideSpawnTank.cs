/*
 * Guide step that on entering loads, through a coroutine, the prefab RoomManager names for tankID
 * at spawnPos with the given Euler rotation, then turns it into a tank by adding control, health,
 * pointer and head-info components. It registers the tank with RoomManager and fires a guide event
 * telling whether the main tank or an AI tank was summoned. For the main role it also gives the
 * player entity a default name when it has none and ties the tank to the local entity id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using KBEngine;

/**
 * 引导里召唤一个坦克
 */

public class GuideSpawnTank : GuideBase
{
    public bool isMainRole;

    public Vector3 spawnPos;

    public Vector3 rotation;

    public int tankID;

    // Use this for initialization
    void Start()
    {
      
    }

    public override void onEnter()
    {
        base.onEnter();

        StartCoroutine(summonTank());
    }

    IEnumerator summonTank()
    {

        string resName = RoomManager.instance.getTankPerfabName((uint)tankID);
        ResourceLoader res = new ResourceLoader(resName, typeof(GameObject), spawnPos, Quaternion.Euler(rotation));
        // The coroutine resumes once the loader finishes; its resource is then cast to the spawned
        // GameObject.
        yield return res;

        GameObject go = (GameObject)res.resource;
        CastSkill castSkill = go.AddComponent<CastSkill>();
        Movable movable = go.AddComponent<Movable>();
        TankController tankController = go.AddComponent<TankController>();
        Player player = null;
        if (isMainRole)
        {
            //注册id
            // 判断坦克名字是否为空
            string name = (string)KBEngine.KBEngineApp.app.player().getDefinedProperty("name");
            // Only an empty string, not null, triggers the default name, which is sent into
            // KBEngine through setName.
            if (name == string.Empty)
            {
                string newName = "NEW PLAYER";
                if(GlobalConfig.instance != null)
                {
                    if(GlobalConfig.instance.Language == LanguageType.zh_CN)
                    {
                        newName = "新玩家";
                    }
                }
                KBEngine.Event.fireIn("setName", newName);
            }
            player = go.AddComponent<Player>();
            // Player and TankController share the local entity id; GuideHeadInfo uses playerID to
            // pick the HP bar and name colour, while AI tanks keep Player's default.
            player.playerID = tankController.playerID = KBEngineApp.app.entity_id;
        }
        else
        {
            player = go.AddComponent<Player>();
        }
            
        // 设置坦克ID，用于引导
        player.guideTankID = tankID;

        Hurter hurter = go.AddComponent<Hurter>();

        // 添加朝向目标
        TankArrow arrow = go.AddComponent<TankArrow>();

        // GuideHeadInfo reads the Player and Hurter added above when its Start runs.
        GuideHeadInfo headinfo = go.AddComponent<GuideHeadInfo>();
        TankPointer pointer = go.AddComponent<TankPointer>();

        RoomManager.instance.addPlayer(tankController);

        // 发送事件
        string eventName = "guide_event_summon_main_tank_succeed";

        if(!isMainRole)
        {
            eventName = "guide_event_summon_ai_tank_succeed";
        }

        GuideSectionManager.instance.fireOutGuideEvent(eventName);
    }

    public override void onLeave()
    {
        base.onLeave();
    }
    // Update is called once per frame
    void Update()
    {

    }
}
