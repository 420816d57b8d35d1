/*
 * Sets the Text on the same object to the localized string for a key.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalText : MonoBehaviour
{
    //按多语言键设置文本
    public void updateTextByKey(string key)
    {
        Text text = transform.GetComponent<Text>();
        if (text != null)
        {
            text.text = LocalUtil.getText(key);
        }
    }
}
