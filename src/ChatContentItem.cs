/*
 * Renders one chat message row. updateInfo writes the name and rich-text content for the message's
 * chat type, updateVoice shows a clickable voice icon after the last character, and a coroutine
 * sets the LayoutElement height after layout. setSize sets curChatType and chatWidth, which the
 * height and icon placement read, so it needs to run before updateInfo. Game and team messages
 * fade out and raise recoveryEvent when the fade ends.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Linq;
using DG.Tweening;

public class ChatContentItem : MonoBehaviour
{
    const byte frameRate = 4;

    Text contentText;
    Text nameText;
    Image voiceImage;
    string voice;
    LayoutElement layoutElemnt;

    CanvasGroup canvasGroup;
    Tweener fadeOutTweener;

    public event Action<ChatContentItem> recoveryEvent;

    /// <summary>
    /// Reflects the generator's last layout pass.
    /// </summary>
    public int lineCount { get { return contentText.cachedTextGenerator.lineCount; } }

    /// <summary>
    /// Negates the last generated character's cursor y and adds 40, so a cursor y of -60 gives 100.
    /// With no generated characters the height is 0.
    /// </summary>
    public float height {
        get {
            if (contentText.cachedTextGenerator.characters.Any())
            {
                var info = contentText.cachedTextGenerator.characters.LastOrDefault();
                return -info.cursorPos.y + 40;
            }
            else
            {
                return 0;
            }
        }
    }

    void Awake()
    {
        nameText = transform.findChild<Text>("Name");
        contentText = transform.findChild<Text>("Content");
        // includeInactive true finds the icon even when it starts hidden.
        voiceImage = contentText.GetComponentInChildren<Image>(true);
        voiceImage.gameObject.SetActive(false);
        // The handler reads isSelf and voice at click time, so it plays whatever was set last;
        // nothing plays when Voice.instance is missing.
        EventTriggerListener.Get(voiceImage.gameObject).onClick += (go =>{
			Debug.Log ("voiceImage onClick  isSelf:" + isSelf);

			if(Voice.instance){
				//根据是否是自已发的来区分播放逻辑
				if(isSelf){
					Voice.instance.playVoiceByFile (voice);
				}else{
					Voice.instance.playVoiceByURL (voice);
				}
			}
		});

		layoutElemnt = GetComponent<LayoutElement>();
		// Added when absent so updateHeight always has a LayoutElement.
		if (!layoutElemnt) {
			layoutElemnt = gameObject.AddComponent<LayoutElement>();
		}
    }

    IEnumerator updateVoiceImage()
    {
		// Waiting for the end of the frame lets the text generator hold the characters of the text
		// just set.
		yield return new WaitForEndOfFrame();

        voiceImage.gameObject.SetActive(true);
        var info = contentText.cachedTextGenerator.characters.LastOrDefault();
        var position = (info.cursorPos / UIUtil.getReferenceResolutionScale()) + new Vector2(3, 6);
        // Past chatWidth, the icon drops to x 0 one 28-unit row lower; for example, x 260 with
        // chatWidth 250. chatWidth is 0 until setSize runs.
        if (position.x > chatWidth)
        {
            position = new Vector2() { y = position.y - 28 };
        }
        voiceImage.rectTransform.anchoredPosition = position;
    }
		
	IEnumerator updateHeight()
	{
		yield return new WaitForEndOfFrame();
        // The height is at least the name font size, even for an empty message.
        layoutElemnt.preferredHeight = Math.Max(nameText.fontSize, contentText.rectTransform.sizeDelta.y);

        if (curChatType == EnumChatType.EnumChatType_Team || curChatType == EnumChatType.EnumChatType_Game) {
			layoutElemnt.preferredHeight += 2;
		}

        if (voiceImage.gameObject.activeInHierarchy) {
            // x 0 means updateVoiceImage moved the icon onto its own row, so that row's 28 units
            // are added.
            if (voiceImage.transform.localPosition.x == 0)
            {
                layoutElemnt.preferredHeight += 28;
			}
		}
	}

    private void updateInfoForP2PChat(string context, string audioData, bool isSelf, bool isOfflineTip) {
        string color = string.Empty;
        if (isSelf) {
            // Own messages get one color, or another when isOfflineTip is set; other senders'
            // messages get a third.
            color = isOfflineTip ? "<color=#EA5D4AFF>" : "<color=#FFFFFFFF>";
        } else {
            color = "<color=#8CFF4AFF>";
        }
		contentText.text = color + context + "</color>";

    }

    private void updateVoice(string audioData) {
		voice = audioData;

        if (string.IsNullOrEmpty(audioData)) {
            voiceImage.gameObject.SetActive(false);
        }
        else {
            StartCoroutine(updateVoiceImage());
        }

		StartCoroutine(updateHeight());
    }

    private void updateInfo(EnumChatType chatType, string name, string context, UInt64 sendDBID, bool isSelf, string audioData) {
        var nameString = string.Empty;
        if (isSelf)
        {
            name = LocalUtil.getText("Common.You");
        }

		nameString = ChatManager.instance.getNameColor(sendDBID) + "[" + name + "]：" + "</color>";
        nameText.text = nameString;
        // The name is repeated in a fully transparent color at the start of the content, so the
        // visible message starts after the space the name takes in nameText.
        contentText.text = "<color=#00000000>[" + name + "]：:</color>" + "<color=#5A5959>" + context + "</color>";
    }

    private void updateInfoForGame(EnumChatType chatType, uint sendID, string name, string context, UInt64 sendDBID, bool isSelf, string audioData)
    {
		var nameString = string.Empty;
		if (isSelf)
        {
            name = LocalUtil.getText("Common.You");
        }
		var nameColor = RoomInfoMgr.Instance.getNameColor(sendDBID, sendID);
		// nameColor is a format string whose {0} receives the text, so name and message share this
		// sender's color.
		nameString = string.Format(nameColor,  "["+name+"]：");
        nameText.text = nameString;
		contentText.text = "<color=#00000000>[" + name + "]：:</color>" + string.Format(nameColor, context);
    }

    public void updateInfo(chatDataInfo info)
    {
        // isSelf is stored first because the voice click handler reads it.
        this.isSelf = info.isSelf;
        if (info.chatType == EnumChatType.EnumChatType_p2p)
        {
            updateInfoForP2PChat(info.content, info.audioData, info.isSelf, info.isFriendOfflineTip);
        }		else if(info.chatType == EnumChatType.EnumChatType_Game)
		{
			updateInfoForGame (info.chatType,info.sendID, info.sender, info.content, info.sendDBID, info.isSelf, info.audioData);
			fadeOut ();
		}
		else if(info.chatType == EnumChatType.EnumChatType_Team)
		{
			updateInfoForGame (info.chatType,info.sendID, info.sender, info.content, info.sendDBID, info.isSelf, info.audioData);
			fadeOut ();
		}
		else
        {
            updateInfo(info.chatType, info.sender, info.content, info.sendDBID, info.isSelf, info.audioData);
        }


        // Runs for every chat type and also starts updateHeight.
        updateVoice(info.audioData);
    }

    public void clear()
    {
        // nameText and the layout height are left as they were.
        contentText.text = string.Empty;
		voice = string.Empty;
        voiceImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Seconds the row stays fully visible, then seconds the fade takes.
    /// </summary>
    float showTime = 3f;
	float fadeOutTime = 3f;

    public void fadeOut()
    {
        if (!canvasGroup)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }

        // A new tween is built only when none exists or the last one is no longer active. A
        // running tween is restarted instead, so a new message pushes the fade back to a full 3 +
        // 3 seconds rather than stacking tweens.
        if (fadeOutTweener == null || !fadeOutTweener.IsActive())
        {
            canvasGroup.alpha = 1;
			fadeOutTweener = canvasGroup.DOFade(0, fadeOutTime).SetDelay(showTime)
				.OnComplete(() =>{
					// Listeners receive this row when its fade completes.
					if(recoveryEvent != null){
						recoveryEvent(this);
					}
				});
        }
        else
        {
            fadeOutTweener.Restart();
        }
    }

	EnumChatType curChatType = EnumChatType.EnumChatType_Hall;
	bool isSelf;

	/// <summary>
	/// Decides when the voice icon moves to its own row; types missing from the switch leave it
	/// unchanged.
	/// </summary>
	int chatWidth;
    public void setSize(EnumChatType type)
    {
		curChatType = type;
        switch (type)
        {
            case EnumChatType.EnumChatType_p2p:
                nameText.fontSize = 24;
                contentText.fontSize = 24;
                voiceImage.rectTransform.sizeDelta = new Vector2(43, 43);
				chatWidth = 710;
                break;
            case EnumChatType.EnumChatType_Hall:
                nameText.fontSize = 22;
                contentText.fontSize = 22;
                voiceImage.rectTransform.sizeDelta = new Vector2(43, 43);
				chatWidth = 370;
				break;
            case EnumChatType.EnumChatType_Room:
                nameText.fontSize = 22;
                contentText.fontSize = 22;
                voiceImage.rectTransform.sizeDelta = new Vector2(43, 43);
				chatWidth = 340;
				break;
			case EnumChatType.EnumChatType_Game:
			case EnumChatType.EnumChatType_Team:
                nameText.fontSize = 22;
                contentText.fontSize = 22;
                voiceImage.rectTransform.sizeDelta = new Vector2(40, 40);
				chatWidth = 250;
				break;
        }
    }
}
