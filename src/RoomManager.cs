/*
 * Keeps the client's battle room in step with server entities. After enterGaming resets state and
 * registers the KBEngine event handlers, server events drive the spawning, moving, turning and
 * removal of tank objects. Tanks are spawned only after the scene reports it has loaded. Each is
 * built asynchronously from a prefab chosen by the entity's tank ID, stored in players under the
 * entity id, and set as the entity's renderObj so that position and direction events can reach it.
 * leftPlayerNum counts entities still to appear, and the spawn that brings it to zero starts a
 * one-time start-up coroutine. A reconnect flag makes spawning rebind existing tanks instead of
 * creating new ones.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using KBEngine;
using Event = KBEngine.Event;

/// <summary>
/// 房间管理类
/// </summary>
public class RoomManager : MonoBehaviour
{
    /// <summary>
    /// 单例
    /// </summary>
    public static RoomManager instance;

    /// <summary>
    /// 复活点
    /// </summary>
    public SpawnSpot spawnSpot;

    /// <summary>
    /// 风力
    /// </summary>
    [HideInInspector] public float wind;

    /// <summary>
    /// 雪情
    /// </summary>
    [HideInInspector] public float snow;

    /// <summary>
    /// 开启雪
    /// </summary>
    [HideInInspector] public bool enableSnow;

    /// <summary>
    /// 开启雾
    /// </summary>
    [HideInInspector] public bool enableFog;

    /// <summary>
    /// 观察者模式
    /// </summary>
    [HideInInspector]
    public bool IsWatcher { get; private set; }

    /// <summary>
    /// 玩家信息
    /// </summary>
    [HideInInspector] public Dictionary<int, TankController> players = new Dictionary<int, TankController>();

    /// <summary>
    /// 每帧处理回调
    /// </summary>
    public List<System.Action> updateBackGround = new List<System.Action>();

    /// <summary>
    /// 是否AI房间
    /// </summary>
    [HideInInspector] public bool isAiRoom = false;

    /// <summary>
    /// 游戏结束
    /// </summary>
    public bool isGameOver { get; private set; }

    /// <summary>
    /// 已生成坦克列表
    /// </summary>
    private List<int> spawnedTankList = new List<int>();

    /// <summary>
    /// 已加载场景
    /// </summary>
    private bool isSceneLoaded = false;

    /// <summary>
    /// 已开始场景启动
    /// </summary>
    private bool isSceneStarted = false;

    /// <summary>
    /// 未进入场景的玩家数量
    /// </summary>
    public int leftPlayerNum = 0;

    /// <summary>
    /// 单回合时间
    /// </summary>
    public int turnTime = 0;

    /// <summary>
    /// Unity calls Awake before any Start, so instance is set before other scripts' Start methods
    /// read it; if a second RoomManager wakes, it replaces the first.
    /// </summary>
    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// 安装事件
    /// </summary>
    private void installEvent()
    {
        // Each call binds an event name to the method named by the third argument on this object;
        // enterGaming runs this after reset, and leaveGameing or OnDestroy remove the bindings
        // again.
        Event.registerOut("onRefreshWind", this, "onRefreshWind");
        Event.registerOut("onRefreshSnow", this, "onRefreshSnow");
        Event.registerOut("onRefreshEnableSnow", this, "onRefreshEnableSnow");
        Event.registerOut("onRefreshEnableFog", this, "onRefreshEnableFog");
        Event.registerOut("onEnterWorld", this, "onEnterWorld");
        Event.registerOut("onLeaveWorld", this, "onLeaveWorld");

        Event.registerOut("set_position", this, "set_position");
        Event.registerOut("set_direction", this, "set_direction");
        Event.registerOut("updatePosition", this, "updatePosition");
        Event.registerOut("onSceneLoaded", this, "onSceneLoaded");
        // The battle result event is bound to onGameOver, so the handler name differs from the
        // event name.
        Event.registerOut("onBalanceResult", this, "onGameOver");
        Event.registerOut("onIsAiRoom", this, "onIsAiRoom");
        Event.registerOut("onExitGame", this, "onExitGame");
    }

    private void OnDestroy()
    {
        // Callbacks are cleared and this object is deregistered so that no event handler is left
        // pointing at a destroyed instance.
        updateBackGround.Clear();
        Event.deregisterOut(this);
    }

    private void reset()
    {
        // Wind is zeroed here, but snow, the snow and fog flags, leftPlayerNum and turnTime keep
        // whatever values they had.
        players.Clear();
        wind = 0;
        isGameOver = false;
        spawnedTankList.Clear();
        isSceneLoaded = false;
        isSceneStarted = false;
        // Clearing the reconnect flag makes a new battle start by spawning fresh tanks rather than
        // rebinding old ones.
        isReconnectSucceed = false;
        isAiRoom = false;
        IsWatcher = false;
        PlayerInfoMgr.Instance.onWatchersChange(0);
    }

    /// <summary>
    /// 获取坦克预制件名称
    /// </summary>
    /// <param name="tankID"></param>
    /// <returns></returns>
    public string getTankPerfabName(uint tankID)
    {
        // Looks the ID up in the tank table; a tank whose tankPerfab is "A" gives
        // "Prefabs/tanks/A.prefab".
        string dataTableName = "TankDataInfoTable";
        Dictionary<int, object> tankDataInfoDict = TableDataManager.instance.getTableData(dataTableName);
        // For an unknown ID, the method logs the error and then every table key so the bad ID can
        // be compared against them, and returns null.
        if (!tankDataInfoDict.ContainsKey((int) tankID))
        {
            Debug.LogError("错误的坦克编号 " + tankID);

            foreach (KeyValuePair<int, object> item in tankDataInfoDict)
            {
                Debug.Log("tankDataInfoDict item.key : " + item.Key);
            }

            return null;
        }

        object datainfo;
        string tankName = string.Empty;
        if (tankDataInfoDict.TryGetValue((int) tankID, out datainfo))
        {
            TankDataInfo tankDataInfo = (TankDataInfo) datainfo;
            tankName = "Prefabs/tanks/" + tankDataInfo.tankPerfab + ".prefab";
        }

        return tankName;
    }

    /// <summary>
    /// 场景加载完成
    /// </summary>
    public void onSceneLoaded()
    {
        // The flag is set before spawning, so onEnterWorld events that arrive from now on spawn
        // tanks directly instead of being ignored.
        isSceneLoaded = true;

        // In guide mode no tanks are spawned here, although the flag above is still set.
        if (!isGuideMode())
        {

            // Watchers are handled first. A watcher's spawnTankAsync runs synchronously up to its
            // yield break, so IsWatcher for the local entity and the watcher decrements of
            // leftPlayerNum are in place before any tank coroutine starts.
            foreach (Entity entity in KBEngine.KBEngineApp.app.entities.Values)
            {
                // The cast unboxes the property, so isWatchC must be stored as a uint.
                if ((uint)entity.getDefinedProperty("isWatchC") == 1)
                {
                    spawnTank(entity);
                }
            }

            foreach (Entity entity in KBEngine.KBEngineApp.app.entities.Values)
            {
                if ((uint)entity.getDefinedProperty("isWatchC") != 1)
                {
                    spawnTank(entity);
                }
            }
        }
    }

    /// <summary>
    /// 进入世界
    /// </summary>
    /// <param name="entity"></param>
    public void onEnterWorld(KBEngine.Entity entity)
    {
        // Entities that entered before the scene loaded are not lost, because onSceneLoaded walks
        // every entity in the app.
        if (!isSceneLoaded)
            return;

        spawnTank(entity);
    }

    /// <summary>
    /// 创建坦克
    /// </summary>
    /// <param name="entity"></param>
    private void spawnTank(Entity entity)
    {
        if (entity == null)
            return;

        // There are three cases: during a reconnect a watcher only counts down, another entity
        // rebinds its kept tank, and outside a reconnect a new tank is spawned at most once per
        // entity id.
        if (isReconnectSucceed && (uint) entity.getDefinedProperty("isWatchC") == 1)
        {
            // A watcher has no tank to rebind; it only takes its pending slot.
            if (--leftPlayerNum <= 0)
                isReconnectSucceed = false;
        }
        else if (isReconnectSucceed)
        {
            // This expects the tank that onLeaveWorld kept during the reconnect to still be in
            // players; the dictionary indexer throws if the id is absent.
            TankController player = players[entity.id];
            // AI positions are used as they are, while player positions map server (x, y, z) to
            // (x, z, 0); for example, (4, 2, 9) becomes (4, 9, 0).
            bool bAi = (uint) entity.getDefinedProperty("isCellAI") != 0 ? true : false;
            if (bAi)
            {
                player.transform.position = entity.position;
            }
            else
            {
                player.transform.position = new Vector3(entity.position.x, entity.position.z, 0);
            }

            player.GetComponent<Movable>().setRotation(entity.direction);

            // After reconnecting, the entity is a new object, so tankEntity and renderObj are
            // pointed at it; later position and direction events then reach the kept tank.
            player.tankEntity = (SceneEntity)entity;

            entity.renderObj = player;

            // When the last pending entity rebinds, reconnect mode ends. For example, with
            // leftPlayerNum at 2, two rebinds bring it to 0 and normal spawning resumes.
            if (--leftPlayerNum <= 0)
                isReconnectSucceed = false;
        }
        else
        {
            // This guards against a second spawn when both onSceneLoaded and onEnterWorld see the
            // same entity; removePlayer drops the id so that a later re-entry spawns again.
            if (spawnedTankList.Contains(entity.id))
            {
                return;
            }
            spawnedTankList.Add(entity.id);

            StartCoroutine(spawnTankAsync(entity));
        }
    }

    private IEnumerator spawnTankAsync(Entity entity)
    {
        bool bWatcher = (uint) entity.getDefinedProperty("isWatchC") == 1 ? true : false;
        // Only the local entity's own record decides whether this client is in watcher mode.
        if (entity.id == KBEngineApp.app.entity_id)
        {
            IsWatcher = bWatcher;
        }

        //若是观察者，则不创建坦克
        if (bWatcher)
        {
            leftPlayerNum--;
            //leftPlayerNum++,在LeftWorld中实现
            yield break;
        }

        // Side, order and seed come from the entity and are passed to SpawnSpot.getSpot; the
        // result is null when no spawnSpot is assigned.
        Transform spot = getSpawnSpot((int) entity.getDefinedProperty("spawnSide"),
            (int) entity.getDefinedProperty("spawnOrder"),
            (int) entity.getDefinedProperty("spawnSeed"));

        if (spot == null)
        {
            Debug.Log("无效的出生点");
            yield break;
        }

        uint tankID = (uint) entity.getDefinedProperty("tankIDC");
        string resName = getTankPerfabName(tankID);
        ResourceLoader res = new ResourceLoader(resName, typeof(GameObject), spot.position, spot.rotation);

        // The loader is yielded once while its resource is not yet set, and the check below runs
        // after the coroutine resumes.
        if (res == null || res.resource == null)
        {
            yield return res;
        }

        if (res.resource == null)
        {
            Debug.LogError("res.resource is null");
            yield break;
        }

        GameObject go = (GameObject) res.resource;

        // These components are added at runtime to the loaded instance, so the prefab itself does
        // not need them.
        go.AddComponent<Movable>();
        go.AddComponent<Hurter>();
        go.AddComponent<ManualPlayer>();
        go.AddComponent<TankArrow>();
        go.AddComponent<TankHeadInfo>();
        go.AddComponent<CastSkill>();
        go.AddComponent<TankPointer>();

        /** 坦克控制器如果是玩家则添加PlayerController，否则添加AiTankController */
        TankController player = null;
        // Any nonzero isCellAI value makes the tank AI-controlled.
        bool isAiTank = (uint) entity.getDefinedProperty("isCellAI") == 0 ? false : true;

        if (isAiTank)
        {
            player = go.AddComponent<AiTankController>();
        }
        else
        {
            player = go.AddComponent<PlayerController>();
        }

        player.playerID = entity.id;

        player.camp = (byte) entity.getDefinedProperty("camp");

        player.tankEntity = (SceneEntity) entity;

        go.GetComponent<Player>().playerID = entity.id;

        // This renderObj link is how set_position, set_direction and updatePosition find the
        // controller.
        entity.renderObj = player;

        addPlayer(player);

        // For example, with leftPlayerNum at 3 and one watcher, the watcher and two tanks bring it
        // to 0, and the second tank starts sceneLoaded.
        leftPlayerNum--;

        // The first spawn that drops the pending count to zero or below starts scene start-up, once
        // a battle: a tank that leaves and enters again later does not start it anew.
        if (leftPlayerNum <= 0 && !isSceneStarted)
        {
            isSceneStarted = true;
            StartCoroutine(sceneLoaded());
        }

        //观察者相关
        if (PlayerInfoMgr.Instance.playerEnterType == PlayerEnterGaming.PlayerEnterGaming_watch)
        {
            // In watch mode the tank is placed from the server state. AI tanks take
            // entity.position, and players take the "position" property with y and z swapped, so
            // (1, 2, 3) becomes (1, 3, 2).
            if (isAiTank)
            {
                player.position = entity.position;
                player.destPosition = entity.position;
            }
            else
            {
                Vector3 vecPos = (Vector3) entity.getDefinedProperty("position");
                player.position = new Vector3(vecPos.x, vecPos.z, vecPos.y);
                player.destPosition = new Vector3(vecPos.x, vecPos.z, vecPos.y);
            }
        }
        else
        {
            // In a normal game, the local player's tank reports its spawn spot and rotation
            // through updateTank, an AI tank has its spawn sent through refreshPos, and other
            // players' tanks send nothing.
            if (entity.isPlayer())
            {
                Event.fireIn("updateTank", new object[]
                {
                    spot.position,
                    go.transform.rotation.eulerAngles
                });
            }
            else if (isAiTank)
            {
                //非玩家的Ai,坐标由服务器控制
                Event.fireIn("refreshPos", new object[] {player.playerID, spot.position, go.transform.rotation.eulerAngles});
            }
        }
    }

    /// <summary>
    /// Set by reconnectSucceed; cleared by reset or when rebinding in spawnTank counts
    /// leftPlayerNum down to zero.
    /// </summary>
    private bool isReconnectSucceed = false;

    /// <summary>
    /// 离开世界
    /// </summary>
    /// <param name="entity"></param>
    public void onLeaveWorld(KBEngine.Entity entity)
    {
        // Each leaving entity is counted as pending again, so its re-entry must count down again
        // before the count reaches zero.
        leftPlayerNum++;

        // During a reconnect the tank and renderObj are kept so that spawnTank can rebind them
        // when the entity returns.
        if (!isReconnectSucceed && entity != null)
        {
            entity.renderObj = null;
            removePlayer(entity.id);
        }
    }

    public void onExitGame(uint id)
    {
        // The game returns to the Start state whatever id is passed.
        GameStateManager.instance.changeState(GameState.Start);
    }

    /// <summary>
    /// 设置坐标
    /// </summary>
    /// <param name="entity"></param>
    public void set_position(KBEngine.Entity entity)
    {
        if (entity.renderObj == null)
            return;

        // The exact type check matches only AiTankController. AI tanks take server positions only
        // when this client is a watcher; otherwise the event is ignored for them.
        if (entity.renderObj.GetType() == typeof(AiTankController))
        {
            if (!IsWatcher)
            {
                return;
            }

            //观察者模式下特殊处理Ai
            AiTankController aiCtrl = (AiTankController) entity.renderObj;
            if (aiCtrl == null)
            {
                return;
            }

            aiCtrl.destPosition = entity.position;
            // For AI tanks only the destination is set, and then updateEnterWorldPos is called on
            // the controller.
            aiCtrl.updateEnterWorldPos();
            return;
        }

        TankController ctrl = (TankController) entity.renderObj;

        if (ctrl == null)
        {
            return;
        }

        // Server (x, y, z) maps to (x, z, y), so (3, 1, 7) becomes (3, 7, 1). Setting both
        // position and destPosition places the tank at once.
        ctrl.position = new Vector3(entity.position.x, entity.position.z, entity.position.y);
        ctrl.destPosition = new Vector3(entity.position.x, entity.position.z, entity.position.y);
    }

    /// <summary>
    /// 设置朝向
    /// </summary>
    /// <param name="entity"></param>
    public void set_direction(KBEngine.Entity entity)
    {
        if (entity.renderObj == null)
            return;

        // The same AI and watcher rule as set_position applies here.
        if (entity.renderObj.GetType() == typeof(AiTankController))
        {
            if (!IsWatcher)
            {
                return;
            }

            //观察者模式下特殊处理Ai
            AiTankController aiCtrl = (AiTankController) entity.renderObj;
            if (aiCtrl == null)
            {
                return;
            }

            aiCtrl.direction = entity.direction;

            return;
        }

        TankController ctrl = (TankController) entity.renderObj;

        if (ctrl == null)
        {
            return;
        }

        ctrl.direction = entity.direction;
    }

    /// <summary>
    /// 更新坐标
    /// </summary>
    /// <param name="entity"></param>
    public void updatePosition(KBEngine.Entity entity)
    {
        if (entity.renderObj == null)
            return;

        // The same AI and watcher rule as set_position applies here.
        if (entity.renderObj.GetType() == typeof(AiTankController))
        {
            if (!IsWatcher)
            {
                return;
            }

            //观察者模式下特殊处理Ai
            AiTankController aiCtrl = (AiTankController) entity.renderObj;
            if (aiCtrl == null)
            {
                return;
            }

            aiCtrl.destPosition = entity.position;

            return;
        }

        TankController ctrl = (TankController) entity.renderObj;

        if (ctrl == null)
        {
            return;
        }

        // Unlike set_position, only the destination changes here, and position is left to the
        // controller.
        ctrl.destPosition = new Vector3(entity.position.x, entity.position.z, entity.position.y);
    }

    /// <summary>
    /// 是敌方
    /// </summary>
    public bool isEnemy(uint playerID)
    {
        TankController mainRole;
        // If the local tank or the other tank is not in players, the other player is treated as an
        // enemy. Otherwise the result is true only when the two camps differ.
        if (!players.TryGetValue(KBEngine.KBEngineApp.app.entity_id, out mainRole))
        {
            return true;
        }

        TankController other;
        if (!players.TryGetValue((int) playerID, out other))
        {
            return true;
        }

        return !(mainRole.camp == other.camp);
    }

    public GameObject getMainRole()
    {
        TankController mainRole;
        // Returns null until the local entity has a tank, which a watcher never gets.
        if (players.TryGetValue(KBEngine.KBEngineApp.app.entity_id, out mainRole))
        {
            return mainRole.gameObject;
        }

        return null;
    }

    /// <summary>
    /// 获取出生点
    /// </summary>
    /// <param name="side"></param>
    /// <param name="order"></param>
    /// <param name="seed"></param>
    /// <returns></returns>
    public Transform getSpawnSpot(int side, int order, int seed)
    {
        if (spawnSpot == null)
            return null;

        return spawnSpot.getSpot(side, order, seed);
    }

    /// <summary>
    /// 添加玩家
    /// </summary>
    /// <param name="player"></param>
    public void addPlayer(TankController player)
    {
        // Unity's bool conversion rejects destroyed controllers as well as null ones. A duplicate
        // id replaces the earlier entry instead of throwing.
        if (!player)
            return;

        if (players == null)
            return;

        if (players.ContainsKey(player.playerID))
        {
            players[player.playerID] = player;
        }
        else
        {
            players.Add(player.playerID, player);
        }
    }

    public TankController getPlayer(int id)
    {
        TankController value;
        // Returns null for an unknown id.
        players.TryGetValue(id, out value);
        return value;
    }

    public void removePlayer(int playerID)
    {
        TankController value;
        if (!players.TryGetValue(playerID, out value))
        {
            return;
        }
        // The entry is removed and its GameObject destroyed. The id is also taken out of
        // spawnedTankList so the entity can be spawned again later.
        players.Remove(playerID);
        if (value != null)
            Destroy(value.gameObject);

        if (spawnedTankList.Contains(playerID))
            spawnedTankList.Remove(playerID);
    }

    /// <summary>
    /// 刷新风力
    /// </summary>
    /// <param name="wind"></param>
    public void onRefreshWind(float wind)
    {
        // These refresh handlers only store the server value; other code reads the public fields.
        this.wind = wind;
    }

    /// <summary>
    /// 刷新雪情
    /// </summary>
    /// <param name="snow"></param>
    public void onRefreshSnow(float snow)
    {
        this.snow = snow;
    }

    /// <summary>
    /// 刷新是否开启雪情
    /// </summary>
    /// <param name="enable"></param>
    public void onRefreshEnableSnow(bool enable)
    {
        enableSnow = enable;
    }

    /// <summary>
    /// 刷新是否开启雾
    /// </summary>
    /// <param name="enable"></param>
    public void onRefreshEnableFog(bool enable)
    {
        enableFog = enable;
    }

    IEnumerator sceneLoaded()
    {
        // Waits for the skill prefab preload coroutine to finish before the timed steps.
        yield return StartCoroutine(SkillCache.instance.preLoadSkillPrefab());

        // After 1.2 s a watcher requests watch info, after 0.7 s more it opens its panels, and
        // then every client fires sceneHaveLoaded.
        yield return new WaitForSeconds(1.2f);

        if (IsWatcher) //给观察者发送初始化消息
        {
            Event.fireIn("requestWatchInfo");
        }

        yield return new WaitForSeconds(0.7f);

        if (IsWatcher) //通知观察者面板信息初始化
        {
            Event.fireOut("eventWatcherInfo");

            Event.fireOut("onGameStart");
        }

        Event.fireIn("sceneHaveLoaded");

        updateWatcherCamera();
    }

    /// <summary>
    /// 更新观察者相机
    /// </summary>
    void updateWatcherCamera()
    {
        // Picks the first tank in players whose entity has isInTurn set to 1. The camera moves
        // only when such a tank exists with an id above 0 and a CameraController instance is
        // present.
        if (IsWatcher)
        {
            int tankID = 0;
            bool existInTurnTank = false;

            //取出在当前回合坦克
            foreach (int id in players.Keys)
            {
                Entity entity = KBEngine.KBEngineApp.app.findEntity(id);
                if (entity == null)
                    continue;

                if ((byte) entity.getDefinedProperty("isInTurn") == 1)
                {
                    existInTurnTank = true;
                    tankID = id;
                    break;
                }
            }

            if (tankID > 0 && CameraController.instance != null)
            {
                CameraController.instance.inTurn(tankID, existInTurnTank);
            }
        }
    }

    /// <summary>
    /// 是否是新手引导
    /// </summary>
    /// <returns></returns>
    public bool isGuideMode()
    {
        // Returns false when there is no app, no player or no hasFinishGuide value; any value
        // other than 1 means guide mode. The value is unboxed as a byte.
        if (KBEngineApp.app == null || KBEngineApp.app.player() == null)
        {
            return false;
        }

        object hasFinishGuide = KBEngineApp.app.player().getDefinedProperty("hasFinishGuide");

        if (hasFinishGuide == null)
        {
            return false;
        }

        return (byte) hasFinishGuide == 1 ? false : true;
    }

    /// <summary>
    /// 获取名字颜色
    /// </summary>
    /// <param name="id"></param>
    /// <param name="isHide"></param>
    /// <returns></returns>
    public string getNameColor(int id, bool isHide = false)
    {
        string color;
        
        // Self is checked before team, so the local player gets the self string even though it
        // shares its own camp. Each result is a rich-text format string whose {0} takes the name,
        // and isHide selects a separate string.
        if (isSelf(id))
        {
            if (isHide)
            {
                color = "<color=#8CD8FF80>{0}</color>";
            }
            else
            {
                color = "<color=#8CD8FF>{0}</color>";
            }
        }
        else if (isTeamMember(id))
        {
            if (isHide)
            {
                color = "<color=#AEFF4680>{0}</color>";
            }
            else
            {
                color = "<color=#AEFF46>{0}</color>";
            }
        }
        else
        {
            if (isHide)
            {
                color = "<color=#F8515100>{0}</color>";
            }
            else
            {
                color = "<color=#F85151>{0}</color>";
            }
        }

        return color;
    }

    /// <summary>
    /// 获取血条,UI界面使用
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public string getHPbarNameForUI(int id)
    {
        string barName = null;

        // The same self, then team, then other order picks the bar sprite name.
        if (isSelf(id))
        {
            barName = "bar_map_blue_blood";
        }
        else if (isTeamMember(id))
        {
            barName = "bar_map_green_blood";
        }
        else
        {
            barName = "bar_map_red_blood";
        }

        return barName;
    }

    /// <summary>
    /// 获取血条,游戏界面使用
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public string getHPbarNameForGame(int id)
    {
        string barName = null;

        if (isSelf(id))
        {
            barName = "bar_blue_blood";
        }
        else if (isTeamMember(id))
        {
            barName = "bar_green_blood";
        }
        else
        {
            barName = "bar_red_blood";
        }

        return barName;
    }

    private byte getCamp(int id)
    {
        // Returns 0 when the id has no tank, and isTeamMember treats 0 as no camp.
        TankController tank = getPlayer(id);
        if (tank != null)
        {
            return tank.camp;
        }

        return 0;
    }

    /// <summary>
    /// Stays null unless the battle ends before a round panel exists.
    /// </summary>
    public System.Nullable<BalanceResultInfo> cacheResult { get; set; }

    public void onGameOver(bool isWin, List<object> result)
    {
        // isGameOver is set whether or not the result is cached.
        isGameOver = true;

        RoundPanelCtrl roundPanel = UIManager.instance.getPanelInBase<RoundPanelCtrl>();
        // Without a round panel the result would have no place to be shown, so it is kept in
        // cacheResult.
        if (roundPanel == null)
        {
            //缓存数据
            Debug.Log("战斗还没开始就结束。");
            cacheResult = new BalanceResultInfo()
            {
                isWin = isWin,
                result = result
            };
        }
    }

    public void reconnectSucceed()
    {
        // The flag is set before the event fires, so spawnTank and onLeaveWorld run in reconnect
        // mode from here on.
        isReconnectSucceed = true;
        Event.fireIn("reloginBattle");
    }

    public bool isSelf(int id)
    {
        return id == KBEngineApp.app.entity_id;
    }

    public bool isTeamMember(int id)
    {
        // An id with no known tank is never a team member. If the local camp is 2 and the id's
        // camp is 2, the result is true.
        if (getCamp(id) == 0)
        {
            return false;
        }

        return getCamp(KBEngineApp.app.entity_id) == getCamp(id);
    }

    public void enterGaming()
    {
        // reset runs first, so handlers are registered on a cleared room.
        reset();
        installEvent();
    }

    public void leaveGameing()
    {
        // This undoes installEvent like OnDestroy does, but keeps the object for the next
        // enterGaming.
        updateBackGround.Clear();
        Event.deregisterOut(this);
    }

    public void onIsAiRoom()
    {
        // Set by server event; only reset clears it.
        isAiRoom = true;
    }
}
