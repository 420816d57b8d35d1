/*
 * Sets a Text on Awake to the Chinese or English string for the current language.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalLable : MonoBehaviour
{
    public string lableEN;
    public string lableCN;
    
    void Awake()
    {
        setLocalText();
    }
    
    //设置多语言文本
    void setLocalText()
    {
        string str = GlobalConfig.instance.Language == LanguageType.zh_CN ? lableCN : lableEN;
        Text text = transform.GetComponent<Text>();
        if(text != null)
        {
            // Literal backslash-n sequences typed in the field become real line breaks.
            text.text = str.Replace("\\n", "\n");
        }
    }
}
