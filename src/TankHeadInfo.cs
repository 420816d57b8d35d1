/*
 * Shows a name label and a health bar above a tank, using a UI prefab that is loaded and attached
 * under the tank. Update waits for the prefab, then spends one frame reading the name and health
 * bar sprite. After that it refreshes the name colour, facing and health every 0.1 seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using KBEngine;

public class TankHeadInfo : MonoBehaviour
{
    Player player;
    Text nameTxt;
    Slider bloodSlider;
    RectTransform headInfoTrans;
    string nameStr;
    bool isInit = false;
    float lastUpdateTime = 0f;
    // Use this for initialization
    void Start()
    {
        player = GetComponent<Player>();
        // Loading is asynchronous, so headInfoTrans stays null, and Update does nothing, until
        // this callback runs.
        ResourceLoader.loadUIResource("Fight/TankHeadInfo", (GameObject go) =>
        {
            if (go != null)
            {
                headInfoTrans = go.GetComponent<RectTransform>();
                headInfoTrans.SetParent(transform);
                headInfoTrans.localPosition = Vector3.zero;

                nameTxt = TransformUtil.findChild<Text>(headInfoTrans, "txt_name");
                bloodSlider = TransformUtil.findChild<Slider>(headInfoTrans, "sl_blood");
                bloodSlider.interactable = false;
            }

        });
    }

    void initName()
    {
        Entity entity = KBEngineApp.app.findEntity(player.playerID);
        if (entity != null)
        {
            // The name is read once; if the entity is not found yet, nameStr stays null.
            nameStr = (string)entity.getDefinedProperty("nameC");
            nameTxt.text = string.Format(RoomManager.instance.getNameColor(player.playerID, false), nameStr);
        }
    }
    void initHPbar()
    {
        ResourceHelper.instance.getFightImg(RoomManager.instance.getHPbarNameForGame(player.playerID), (Sprite sprite) =>
        {
            bloodSlider.fillRect.GetComponent<Image>().sprite = sprite;
        });
    }
    // Update is called once per frame
    void Update()
    {
        if (headInfoTrans == null)
        {
            return;
        }
        // The first ready frame only initialises and returns; periodic refreshes begin on the next
        // frame.
        if (!isInit)
        {
            initName();
            initHPbar();
            isInit = true;
            return;
        }

        // The refresh runs at most about ten times per second instead of every frame.
        if (Time.time - lastUpdateTime < 0.1)
        {
            return;
        }
        lastUpdateTime = Time.time;
        updateName();
        updateRota();
        updateBlood();
    }

    void updateRota()
    {
        // When the tank is turned past 90 degrees of yaw, the label gets the opposite 180-degree
        // turn, so its net facing stays the same.
        if(transform.rotation.eulerAngles.y > 90f)
        {
            headInfoTrans.localRotation = Quaternion.Euler(0f, 180f, 0f);
        }
        else
        {
            headInfoTrans.localRotation = Quaternion.Euler(0f, 0f, 0f);
        }
    }
    void updateName()
    {
        if (!nameTxt)
        {
            return;
        }
        // The colour format is requested every refresh because it depends on whether the player is
        // currently hidden.
        nameTxt.text = string.Format(RoomManager.instance.getNameColor(player.playerID, player.isHide()), nameStr);
    }
    void updateBlood()
    {
        if (!bloodSlider)
        {
            return;
        }
        Entity entity = KBEngineApp.app.findEntity(player.playerID);
        if (entity != null && entity.getDefinedProperty("hp") != null)
        {
            float hp = (float)entity.getDefinedProperty("hp");
            float maxHP = (float)entity.getDefinedProperty("maxHP");
            // A maximum of 0 would divide by zero, so the bar keeps its last value.
            if (maxHP == 0f)
            {
                return;
            }
            // The ratio is clamped to the slider range: 30/120 gives 0.25, and 130/120 is capped
            // at 1.
            float ratio = hp / maxHP;
            if (ratio > 1)
            {
                ratio = 1;
            }
            if (ratio < 0)
            {
                ratio = 0;
            }
            bloodSlider.value = ratio;
        }
    }
}
