/*
 * One entry in the map-choice list. updateInfo takes the scene ID and name and loads the map's
 * icon. A click raises seletedEvent with this item. selected and unselected toggle the highlight.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 选择地图列表中的一项; 点击时发出 seletedEvent.
/// </summary>
public class MapItem : MonoBehaviour
{
    public event Action<MapItem> seletedEvent;

    public int id;      //场景ID, 0 为随机地图

    private Image iconImage;
    private Text nameText;
    private GameObject selectFlag;

    void Awake()
    {
        iconImage = TransformUtil.findChild<Image>(transform, "img_mapicon");
        nameText = TransformUtil.findChild<Text>(transform, "txt_mapname");
        selectFlag = transform.FindChild("img_select").gameObject;
        GetComponent<Button>().onClick.AddListener(() =>
        {
            if (seletedEvent != null)
            {
                // The item passes itself, so a listener can read id and call selected or
                // unselected.
                seletedEvent(this);
            }
        });
    }

    public void updateInfo(SceneDataInfo info)
    {
        id = info.sceneID;
        nameText.text = info.name;
        // If the icon name is empty, the previous sprite stays on the image.
        if (string.IsNullOrEmpty(info.icon))
        {
            return;
        }
        // 随机地图的图片是 Art/UI/ 下的多语言图片, 其他地图的在 Art/UI/Icons/
        if (id == 0)
        {
            // The path is built as "Art/UI/<icon>.png". The loaded object is cast with as, so
            // anything that is not a Sprite leaves the image without a sprite.
            ResourceLoader.loadResource("Art/UI/" + info.icon + ".png", typeof(Sprite), (object go) =>
            {
                iconImage.sprite = go as Sprite;
            });
        }
        else
        {
            ResourceHelper.instance.getSceneIcon(info.icon, (Sprite sprite) =>
            {
                iconImage.sprite = sprite;
            });
        }
    }

    public void selected()
    {
        selectFlag.SetActive(true);
    }

    public void unselected()
    {
        selectFlag.SetActive(false);
    }
}
