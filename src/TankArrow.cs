/*
 * Shows or hides a turn arrow above a tank in response to KBEngine turn events, which are
 * registered in Awake and removed in OnDestroy. Start turns the arrow by 180 degrees for a tank
 * facing backward. showArrow decides visibility from turn state, fog and the viewer's role.
 */
using UnityEngine;
using System.Collections.Generic;

public class TankArrow : MonoBehaviour {
    private Player player;
    private Movable movable;

    private GameObject arrowObj;
    
    void Awake () {
        arrowObj = transform.FindChild("turnArrow").gameObject;
        // The arrow starts hidden and appears only when a matching turn event arrives.
        arrowObj.SetActive(false);

        player = GetComponent<Player>();
        movable = GetComponent<Movable>();
        KBEngine.Event.registerOut("turnStartMoveBegin", this, "turnStartMoveBegin");
        KBEngine.Event.registerOut("turnEnd", this, "turnEnd");
        KBEngine.Event.registerOut("turnEndWatch", this, "turnEndWatch");
        KBEngine.Event.registerOut("onBalanceResult", this, "onBalanceResult");
    }

    void Start()
    {
        if (movable.isMoveForward())
        {
            arrowObj.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
        }
        else
        {
            arrowObj.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
        }
    }

    void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);
    }

    /// <summary>
    /// An arrow is shown only for the player in turn. For another player's tank seen by a
    /// non-watcher, it stays hidden under fog, when that tank is hidden, when no main role exists,
    /// or when the main role is in fog gas.
    /// </summary>
    public void showArrow(bool show)
    {
        if(arrowObj == null)
        {
            return;
        }
        if (show)
        {
            if (!player.IsMainRole() && !RoomManager.instance.IsWatcher)
            {
                if(RoomManager.instance.enableFog || player.isHide())
                {
                    return;
                }

                GameObject mainRole = RoomManager.instance.getMainRole();
                if(mainRole == null)
                {
                    return;
                }
                
                if(mainRole.GetComponent<Player>().isFogGas())
                {
                    return;
                }
            }

            if(!player.isInTurn())
            {
                return;
            }
            arrowObj.SetActive(true);
        }
        else
        {
            arrowObj.SetActive(false);
        }
    }
    public void turnStartMoveBegin(int id)
    {        
        // Turn events go to every registered tank, so each one reacts only to its own player ID.
        if (player.playerID == id)
        {
            showArrow(true);
        }
    }

    public void turnEnd(int id)
    { 
        if (player.playerID == id)
        {
            showArrow(false);
        }
    }
    public void turnEndWatch(int id)
    {
        // Turns ended while watching are handled the same as normal turn ends.
        turnEnd(id);
    }
    public void onBalanceResult(bool isWin, List<object> result)
    {
        // Any balance result hides the arrow, whatever isWin is.
        showArrow(false);
    }
}
