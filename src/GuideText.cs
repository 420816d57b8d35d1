/*
 * Guide step that, on entry, copies a language-specific text dialog under the UI object named
 * uiName, places it at pos and fills its infoTips text. It uses the Chinese text for zh_CN and the
 * English text otherwise. Leaving the step destroys the copy; with show off, entering only removes
 * an existing copy.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuideText : GuideBase 
{
    public string uiName = string.Empty;
    public string text_EN = string.Empty;
	public string text_CN = string.Empty;
	public Vector3 pos;
    public bool show = true;
	GameObject cloneObj;
	
	void Start () {	
	
	}
	
	public override void onEnter () 
	{
		base.onEnter();
        showTextPanel();
	}

	public override void onLeave()
	{
		base.onLeave();
		if(cloneObj != null)
		{
			Destroy(cloneObj);
		}
	}

	/// <summary>
	/// Returns without showing anything when the template or the parent cannot be found. Literal
	/// backslash-n pairs in the configured text become real line breaks.
	/// </summary>
	void showTextPanel()
	{
        if(!show)
        {
            if (cloneObj != null)
            {
                Destroy(cloneObj);
            }
            return;
        }
		GameObject srcObj = getTextDialogObj();
		if(srcObj == null)
		{
			return;
		}
		GameObject parentObj = GameObject.Find(uiName);
		if(parentObj == null)
		{
			return;
		}
		cloneObj = Instantiate(srcObj);
		cloneObj.transform.SetParent(parentObj.transform, false);
		cloneObj.transform.localPosition = pos;
		
		cloneObj.SetActive(true);
		
		var text = cloneObj.transform.FindChild("infoTips").GetComponent<Text>();
		var shownText = text_EN;
		if(GlobalConfig.instance.Language == LanguageType.zh_CN)
			shownText = text_CN;
		text.text = shownText.Replace("\\n","\n");
	}

	GameObject getTextDialogObj()
	{
		GameObject selectObj = null;
		LanguageType language = GlobalConfig.instance.Language;
		// Only en_US and zh_CN have templates; any other language yields null, so no dialog
		// appears.
		if(language == LanguageType.en_US)
		{
			selectObj = GameObject.Find("gui_root/guide_panel/guide_dialog/Guide_TextPanel_EN");
		}
		else if(language == LanguageType.zh_CN)
		{
			selectObj = GameObject.Find("gui_root/guide_panel/guide_dialog/Guide_TextPanel_CN");
		}
		return selectObj;
	}
}
