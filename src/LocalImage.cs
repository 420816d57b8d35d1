/*
 * On Awake, replaces an Image's sprite with the one named for the current language, loaded from
 * under "Art/UI/" with a ".png" suffix.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalImage : MonoBehaviour
{
    public string imgEN;
    public string imgCN;

    void Awake()
    {
        setLocalImg();
    }

    //设置多语言文本
    void setLocalImg()
    {
        Image img = transform.GetComponent<Image>();
        if(img == null)
        {
            return;
        }
        string fileName;
        if(GlobalConfig.instance.Language == LanguageType.zh_CN)
        {
            fileName = imgCN;
        }
        else
        {
            fileName = imgEN;
        }
        // Names whose first folder is not Common, Fight or Main get "Main/" prepended, so "btn/ok"
        // becomes "Main/btn/ok" and loads "Art/UI/Main/btn/ok.png".
        string[] tempNames = fileName.Split('/');
        if(tempNames.Length > 0)
        {
            string tempType = tempNames[0];
            if(!tempType.Equals("Common") && !tempType.Equals("Fight") && !tempType.Equals("Main"))
            {
                fileName = "Main/" + fileName;
            }
        }
        string[] names = fileName.Split('/');
        // The load is skipped when the current sprite already has the name's last segment.
        if(names.Length > 1 && names[names.Length - 1].Length > 0 &&
                                img.sprite != null && img.sprite.name == names[names.Length - 1])
        {
            return;
        }
        string path = "Art/UI/" + fileName + ".png";
        ResourceLoader.loadResource(path, typeof(Sprite), (object go) => {
            // The load completes later, so the Image may have been destroyed by then.
            if(go != null && img)
            {
                img.sprite = go as Sprite;
            }
        });
    }
}
