/*
 * Client-side view of one tank, tied to a server entity by playerID and to sibling components such
 * as TankAnim, CastSkill, TankArrow and TankController. Engine events for added and removed
 * states, fog changes and animations reach handlers registered in Awake, and each handler ignores
 * events whose id is not playerID. State queries such as isHide or isForbidMove look up the
 * entity's tankStateList in the state data table. refreshAlpha combines those queries with the
 * main role's fog gas and the room's fog setting, then shows or hides the tank through setAlpha.
 * An added state loads an effect prefab in a coroutine, then either plays it for a timed span or
 * keeps it under a stateEffect node in stateEffectDict until the state is removed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using KBEngine;
public class Player : MonoBehaviour
{
    [HideInInspector]
    public Movable mover;
    [HideInInspector]
    public Hurter hurter;
    [HideInInspector]
    private TankArrow tankArrow;

    private CastSkill tankCastSkill;

    public int playerID;

    /// <summary>
    /// Persistent state effects keyed by state ID. A state holds at most one entry, because
    /// onAddStateImp drops a second load when the key exists; onRemoveState removes and destroys
    /// the entry.
    /// </summary>
    Dictionary<uint,GameObject> stateEffectDict = new Dictionary<uint, GameObject>();

    [HideInInspector]
    public int guideTankID;//引导坦克ID

    /// <summary>
    /// Found in Awake; setAlpha and onRefreshEnableFog toggle it together with the tank's
    /// visibility.
    /// </summary>
    GameObject       miniMapIcon;

    /// <summary>
    /// Cached in Start from body/tankAnim; setAlpha skips it while it is still null.
    /// </summary>
    MeshRenderer meshRender;

    [HideInInspector]
    private TankAnim _animator;

    /// <summary>
    /// Fetches TankAnim on first read and caches it. The setter stores nothing, so reads always
    /// come from this cached lookup.
    /// </summary>
    public TankAnim animator
    {
        get
        {
            if (_animator != null)
                return _animator;
            _animator = this.GetComponent<TankAnim>();
            return _animator;
        }
        set
        {
        }
    }

    void Awake()
    {
        // Events are registered in Awake rather than Start, so handlers may run before Start has
        // cached meshRender; miniMapIcon, which they set, is found here.
        miniMapIcon = this.transform.FindChild("body/minimap").gameObject;
        // Each event name is dispatched to the method of the same name on this object; OnDestroy
        // removes all of them at once.
        KBEngine.Event.registerOut("onAddState", this, "onAddState");
        KBEngine.Event.registerOut("onRemoveState", this, "onRemoveState");
        KBEngine.Event.registerOut("onRefreshEnableFog", this, "onRefreshEnableFog");
        KBEngine.Event.registerOut("onPlayAnim", this, "onPlayAnim");
    }
    // Use this for initialization
    public void Start()
    {
        // These cached components are null until Start runs; castSkill, SetBulletType,
        // showTankArrow and the state queries depend on them.
        hurter = GetComponent<Hurter>();
        mover = GetComponent<Movable>();
        animator = GetComponent<TankAnim>();
        tankArrow = GetComponent<TankArrow>();
        tankCastSkill = GetComponent<CastSkill>();

        meshRender = transform.FindChild("body/tankAnim").GetComponent<MeshRenderer>();
    }

    void OnDestroy()
    {
        // Removes every engine handler registered for this object, so no event reaches a destroyed
        // tank.
        KBEngine.Event.deregisterOut(this);
    }

    public void OnDie()
    {
        animator.Die();
    }

    public void OnRelive()
    {
        animator.Relive();
    }
    public void OnBeginMove()
    {
        animator.MoveBegin();
    }

    public void OnForbidMove()
    {
        animator.ForbidMove();
    }

    /// <summary>
    /// Reads hp and maxHP from the entity with this playerID; ratio stays 1, so the result is
    /// false, when the entity or either property is missing. Example: hp 25 and maxHP 100 give
    /// 0.25, under 0.3, so true; hp 30 gives exactly 0.3 and false.
    /// </summary>
    public bool isLowBlood()
    {
        float ratio = 1;
        Entity entity = KBEngineApp.app.findEntity(playerID);
        if (entity != null)
        {
            if (entity.getDefinedProperty("hp") != null && entity.getDefinedProperty("maxHP") != null)
            {
                // These casts unbox, so both properties must be held as float values.
                float curHp = (float)entity.getDefinedProperty("hp");
                float maxHp = (float)entity.getDefinedProperty("maxHP");
                ratio = curHp/maxHp;
            }
        }

        if (ratio < 0.3f)
        {
            return true;
        }
        return false;
    }

    public void OnEndMove()
    {
        animator.MoveEnd();
    }

    public void OnHoldPower()
    {
        animator.PlayHold();
    }

    public void OnHit()
    {
        animator.PlayHit();
    }

    public void onAcuteHit()
    {
        animator.PlayAcuteHit();
    }

    public void OnGunAdjustBegin()
    {
    }

    public virtual void OnGunAdjustEnd()
    {
    }

    public void onPlayIdle()
    {
        animator.playIdle();
    }

    public void onPlaySkillAction(int attackType)
    {
        animator.playSkillAction(attackType);
    }

    /// <summary>
    /// Forwards to the CastSkill cached in Start, so it needs Start to have run.
    /// </summary>
    public void castSkill(uint skillID, Vector3 releasePos, Vector3 releaseDir, float releasePower,ulong skillSSID)
    {
        tankCastSkill.castSkill( skillID, releasePos, releaseDir, releasePower ,skillSSID);
    }

    //播放开火动作
    public void FireStart()
    {
        OnHoldPower();
    }

    public bool IsMainRole()
    {
        if (KBEngineApp.app != null)
        {

            // True only when this tank's playerID is the local player's entity ID.
            return playerID == KBEngineApp.app.entity_id;
        }
        return false ;
    }



    public void SetBulletType(int type)
    {
        if (type == 1)
        {

        }  else if (type == 2)
        {
        }
        // Stores the chosen gun type on the CastSkill cached in Start; GetBulletType reads it
        // back.
        tankCastSkill.gunType = type;
    }

    public int GetBulletType()
    {
        // The control panel may ask in the frame the tank appears, before Start has cached tankCastSkill.
        return GetComponent<CastSkill>().gunType;
    }

    /// <summary>
    /// Decides visibility in priority order. If the main role has fog gas, every other tank is
    /// hidden. Otherwise a tank in a hide state is hidden only from its enemies. Otherwise, with
    /// room fog on, enemies are hidden; in any other case the tank is shown. Nothing changes while
    /// there is no main role or it has no Player. Example: fog on, main role without fog gas, this
    /// tank an enemy not in a hide state, gives alpha 0.
    /// </summary>
    void refreshAlpha()
    {
        GameObject mainrole = RoomManager.instance.getMainRole();
        if (mainrole == null)
        {
            return;
        }
        Player player = mainrole.GetComponent<Player>();
        if (player == null)
        {
            return;
        }

        if (player.isFogGas() && !IsMainRole())
        {

            setAlpha(0.0f);
        }
        else if (isHide())
        {

            bool isEnemy = RoomManager.instance.isEnemy((uint)playerID);
            if (isEnemy)
            {
                setAlpha(0.0f);
            }
            else
            {
                setAlpha(1.0f);
            }
        }
        else if (RoomManager.instance.enableFog)
        {
            if (RoomManager.instance.isEnemy((uint)playerID))
            {
                setAlpha(0.0f);
            }else{
                setAlpha(1.0f);
            }
        }
        else
        {
            setAlpha(1.0f);
        }
    }

    public void showTankArrow(bool show)
    {
        // tankArrow is null before Start or when the tank has no TankArrow.
        if (tankArrow == null)
        {
            return;
        }
        tankArrow.showArrow(show);
    }

    public float getMoveSpeed()
    {
        return 0.6f;
    }

    /// <summary>
    /// Returns 0 when there is no TankController or entity, for indices outside 1 to 9, or past the
    /// end of the list, so index 0 is never read. Example: a list of 6 entries and index 7 gives 0;
    /// index 3 returns list[3] unboxed as float.
    /// </summary>
    public float getTankAttribute(EnumTankAttribute attrIndex)
    {
        TankController tc = GetComponent<TankController>();
        if (tc == null || tc.tankEntity == null)
        {
            return 0;
        }
        List<object> attrList = tc.tankEntity.getTankAttrList();
        if ((int)attrIndex <= 0 || (int)attrIndex >= 10)
        {
            return 0;
        }
        if ((int)attrIndex > attrList.Count - 1)
        {
            return 0;
        }
        return (float)(attrList[(int)attrIndex]);
    }

    /// <summary>
    /// Walks the tank's active states from last to first, finds each one's row in StateDataTable by
    /// stateID, and returns true once a row's element map holds the key. Unity's overloaded bool on
    /// this and gameObject returns false for a destroyed component. The result is also false before
    /// Start, while tankCastSkill is not cached.
    /// </summary>
    bool containElement(EnumStateElement elementID)
    {
        if (!this || !this.gameObject)
        {
            return false;
        }

        TankController tc = GetComponent<TankController>();
        if (tc == null || tc.tankEntity == null)
        {
            return false;
        }
        

        if (tankCastSkill == null)
        {
            return false;
        }
        string tableType = "StateDataTable";
        Dictionary<int, object> stateTable = TableDataManager.instance.getTableData(tableType);
        for (int i = tc.tankEntity.tankStateList.Count-1; i >= 0; i--)
        {
            int stateID = (int)tc.tankEntity.tankStateList[i];
            // The whole table is scanned for every active state, since rows are matched on stateID
            // and not on the dictionary key.
            foreach (object item in stateTable.Values)
            {
                StateDataInfo stateItem = (StateDataInfo)item;
                if (stateItem.stateID == stateID)
                {
                    Dictionary<int, List<double>> elementList = stateItem.element;
                    if (elementList.ContainsKey((int)elementID))
                    {
                        return true;
                    }
                }
            }            
        }
        return false;
    }

    /// <summary>
    /// Same search as containElement, but returns the parameter list of the first match, starting
    /// from the last listed state. Returns null when nothing matches or before Start. It needs a
    /// TankController with a tankEntity.
    /// </summary>
    public List<double> getElementParam(int elementID)
    {
        TankController tc = GetComponent<TankController>();
        if (tankCastSkill == null)
        {
            return null;
        }
        string tableType = "StateDataTable";
        Dictionary<int, object> stateTable = TableDataManager.instance.getTableData(tableType);
        for (int i = tc.tankEntity.tankStateList.Count - 1; i >= 0; i--)
        {
            int stateID = (int)tc.tankEntity.tankStateList[i];
            foreach (object item in stateTable.Values)
            {
                StateDataInfo stateItem = (StateDataInfo)item;
                if (stateItem.stateID == stateID)
                {
                  
                    Dictionary<int, List<double>> elementList= stateItem.element ;
                    if (elementList.ContainsKey(elementID))
                    {
                        return  elementList[elementID];
                    }
                }
            }
        }
        return null;
    }

    public bool isForbidMove()
    {

        return containElement(EnumStateElement.EnStateElementForbidMove);

    }

    public  bool isDoubleSkill() {

        return containElement(EnumStateElement.EnStateElementDoubleSkill);

    }

    public    bool isChangeSkill() {

        return containElement(EnumStateElement.EnStateElementChangeSkill);

    }

    public    bool isLockGunAngle() {

        return containElement(EnumStateElement.EnStateElementLockGunAngle);

    }

    public    bool isAddPower() {

        return containElement(EnumStateElement.EnStateElementAddPower);

    }




    /// <summary>
    /// isHide and isFogGas feed the visibility decisions in refreshAlpha and onRefreshEnableFog.
    /// </summary>
    public    bool isHide() {

        return containElement(EnumStateElement.EnStateElementHide);
    }

    public    bool isTrail() {

        return containElement(EnumStateElement.EnStateElementTrail);
    }

    public    bool isFogGas() {

        return containElement(EnumStateElement.EnStateElementFogGas);
    }

    /// <summary>
    /// The effect prefab loads asynchronously, so the work runs in a coroutine.
    /// </summary>
    public void onAddState(uint id, uint stateID)
    {

        if (playerID != id)
        {
            return;
        }

        StartCoroutine(onAddStateImp(stateID));
    }

    IEnumerator onAddStateImp(uint stateID)
    {

        TankController tankController = GetComponent<TankController>();
        // A dead tank gets no state effect, and a state with an empty effect name gets none
        // either.
        if (tankController == null || tankController.isDie)
        {
            yield break;
        }

        string effect = TableDataManager.instance.getStateEffect(stateID);
        if (effect == string.Empty)
        {
            yield break ;
        }
        string prefabName = "Prefabs/Effect/StateEffect/"+effect+".prefab";
        ResourceLoader res = new ResourceLoader(prefabName, typeof(GameObject));

        // After this yield the tank may have died or the state may already be removed; a
        // persistent effect checks that again below.
        yield return res;
        GameObject loadedEffect = (GameObject)res.resource;
        // The loaded object is kept inactive. It is either shown directly by delayDestroyEffect or
        // used as a template and destroyed.
        loadedEffect.SetActive(false);

        // Three cases. A nonzero table duration plays the effect for that many seconds. Play type
        // 1 plays it for 5 seconds. Any other state keeps it until removal. Example: duration 2
        // destroys after 2 seconds; duration 0 with play type 1 destroys after 5.
        float duration = TableDataManager.instance.getStateEffectDuration(stateID);
        if (duration != 0)
        {
            StartCoroutine(delayDestroyEffect(loadedEffect, duration));
        }
        else if (getStateEffectPlayType(stateID) == 1)
        {
            StartCoroutine(delayDestroyEffect(loadedEffect, 5));
        }
        else
        {
            GameObject value;
            if (stateEffectDict.TryGetValue(stateID,out value) || tankController.isDie || !tankController.tankEntity.tankStateList.Contains(stateID))
            {
                // Same state already has a live effect, or the tank died or lost the state while
                // the prefab loaded, so the new load is dropped.
                Destroy(loadedEffect);
                yield break;
            }
            GameObject effectObj = Instantiate(loadedEffect) as GameObject;
            effectObj.SetActive(true);
            Destroy(loadedEffect);

            Transform  parent = null;
            // Rotate flag 1 parents to the root-level stateEffect node rather than the one under
            // body, so the effect does not take body's local rotation.
            int rota = TableDataManager.instance.getStateEffectRotate(stateID);
            if (rota == 1)
            {
                parent = this.transform.FindChild("stateEffect");
            }
            else
            {
                parent = this.transform.FindChild("body/stateEffect");
            }

            if (parent != null)
            {
                effectObj.transform.SetParent(parent, false);
                // Named after the state ID so onRemoveState can find it with FindChild.
                effectObj.transform.name = stateID.ToString();
                stateEffectDict.Add(stateID, effectObj);
            }
        }

        // Runs after the effect is parented, so setAlpha also sets the new effect's node to the
        // tank's current visibility.
        refreshAlpha();
    }

    /// <summary>
    /// Places the effect at the tank's current pose without parenting it, so it stays where the
    /// tank was. It shows the loaded object itself rather than a copy and destroys it after
    /// duration seconds.
    /// </summary>
    private IEnumerator delayDestroyEffect(GameObject effect , float duration)
    {
        effect.transform.position = transform.position;
        effect.transform.rotation = transform.rotation;
        effect.SetActive(true);
        yield return new WaitForSeconds(duration);
        Destroy(effect);
    }

    /// <summary>
    /// Linear scan of StateDataTable; returns 0 when the state has no row.
    /// </summary>
    private int getStateEffectPlayType(uint stateID)
    {
        string tableType = "StateDataTable";
        Dictionary<int, object> stateTable = TableDataManager.instance.getTableData(tableType);

        foreach (object item in stateTable.Values)
        {
            StateDataInfo stateitem = (StateDataInfo)item;
            if (stateitem.stateID == stateID)
            {
                return stateitem.playType;
            }
        }
        return 0;
    }

    public void onRemoveState(uint id, uint stateID)
    {

        if (playerID != id)
        {
            return;
        }

        refreshAlpha();

        // Play type 1 effects only ever run timed, so there is no persistent effect to remove and
        // no removal effect is played.
        if (getStateEffectPlayType(stateID) == 1)
        {
            return;
        }

        // The removal effect starts loading before the persistent effect is detached and
        // destroyed.
        StartCoroutine(playRemoveStateEffect(stateID));
        GameObject effectObj;
        if( stateEffectDict.TryGetValue(stateID,out effectObj))
        {
            Transform parent= null;
            int rota = TableDataManager.instance.getStateEffectRotate(stateID);
            if (rota == 1)
            {
                parent = this.transform.FindChild("stateEffect");
            }
            else
            {
                parent = this.transform.FindChild("body/stateEffect");;
            }
         
            
            if (parent != null)
            {
                Transform effectTrans =  parent.FindChild(stateID.ToString());
                if ( effectTrans!= null)
                {
                    // Destroy takes effect at the end of the frame; detaching first takes the
                    // object out of the stateEffect node right away.
                    effectTrans.SetParent(null);
                }
                stateEffectDict.Remove(stateID);
                Destroy(effectObj);
            }
        }
    }

    IEnumerator playRemoveStateEffect(uint stateID)
    {
        // Other tanks play no removal effect while room fog is on; the main role plays one
        // whenever the table gives an effect name.
        if (RoomManager.instance.enableFog && !IsMainRole())
        {
            yield break;
        }
        string effect =  TableDataManager.instance.getStateEffectImp(stateID);
        if (effect == string.Empty)
        {
            yield break;
        }
        string prefabName = "Prefabs/Effect/StateEffect/" + effect + ".prefab";
        ResourceLoader res = new ResourceLoader(prefabName, typeof(GameObject));

        yield return res;
        GameObject loadedEffect = (GameObject)res.resource;
        loadedEffect.SetActive(false);

        StartCoroutine(delayDestroyEffect(loadedEffect, 5));

    }

    /// <summary>
    /// Unboxes the isInTurn property as a byte; 1 means it is this tank's turn.
    /// </summary>
    public bool isInTurn()
    {
        TankController tankController = GetComponent<TankController>();
        byte isInTurn = (byte)(tankController.tankEntity.getDefinedProperty("isInTurn"));
        return isInTurn== 1? true:false;
    }


    /// <summary>
    /// Only zero versus nonzero matters. 0 hides the mesh, both state-effect nodes, the head info,
    /// the minimap icon and the arrow. Any other value shows them but leaves the arrow as it is.
    /// Example: 0.5 behaves like 1.
    /// </summary>
    public void setAlpha(float alpha)
    {

        Transform bodyState = transform.FindChild("body/stateEffect");
        Transform selfState = transform.FindChild("stateEffect");

        Transform headInfo = transform.FindChild("TankHeadInfo");

        bool enable = true;
        if (alpha == 0)
        {
            enable = false;
            showTankArrow(false);
        }
        if (meshRender != null)
        {
            meshRender.enabled = enable;
        }
             
        if (bodyState != null)
            bodyState.gameObject.SetActive(enable);
        if (selfState != null)
            selfState.gameObject.SetActive(enable);
        if (headInfo != null)
            headInfo.gameObject.SetActive(enable);

        //hide minimap icon
        miniMapIcon.SetActive(alpha == 0 ? false : true);
    }

    /// <summary>
    /// Acts only on enemy tanks other than the main role that are not in a hide state, and only
    /// while the main role has no fog gas; the other cases are left to refreshAlpha. Fog on hides
    /// the enemy and its arrow. Fog off shows the enemy, and shows its arrow only during that
    /// tank's turn.
    /// </summary>
    public void onRefreshEnableFog(bool enable)
    {
        if (!IsMainRole())
        {
            if (isHide())
            {
                return;
            }

            GameObject mainrole = RoomManager.instance.getMainRole();
            if (mainrole == null)
            {
                return;
            }

            if (mainrole.GetComponent<Player>().isFogGas())
            {
                return;
            }

            //其他玩家根据开关决定是否可见
            if (!RoomManager.instance.isEnemy((uint)playerID))
            {
                return;
            }
            
            if(enable)
            {
                showTankArrow(false);
            }
            else if (isInTurn())
            {
                showTankArrow(true);
            }
            setAlpha(enable ? 0 : 1);
            miniMapIcon.SetActive(!enable);
        }
    }

    public void onPlayAnim(string animName)
    {
        animator.playAnim(animName);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
