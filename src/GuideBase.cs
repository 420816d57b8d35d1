/*
 * Base class for one step of a guide: each GuideQuitInfo can move on to later steps ("next") and
 * can leave this step ("quit"), each either after a delay or when a named event arrives. onEnter
 * starts the delay coroutines and registers the event handlers, then fires a step-specific enter
 * name on both channels. onLeave fires a leave name, stops pending timers and deregisters all of
 * this object's handlers. The ListenOnce flags with hasNextListen and hasQuitListen allow only one
 * trigger of each kind per entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GuideBase : MonoBehaviour {

	public List<GuideQuitInfo>		quitInfos;
	
	public bool						nextSection;
	public int						sectionID;
	public int						guideID;
	
	/// <summary>
	/// When set, only the first successful advance or leave per entry takes effect; onEnter clears
	/// the matching has flag.
	/// </summary>
	public bool						nextListenOnce;
	public bool						quitListenOnce;
	
	private bool					hasNextListen;
	private bool					hasQuitListen;

	void Start () {
	
	}

	/// <summary>
	/// Raises the enter event.
	/// </summary>
	public virtual void onEnter()
	{
		foreach(GuideQuitInfo info in quitInfos)
		{
			//处理退出此步引导事件 在这都注册一下
			if(info.nextMode == GuideQuitMode.Time)
			{
				//定时退出
				float delay;
				// A missing, unparsable or zero delay starts no timer.
				if(float.TryParse(info.nextParam, out delay) && delay != 0)
				{
					StartCoroutine(delayNextGuide(delay, info.nextGuide));
				}
			}
			else if(info.nextMode == GuideQuitMode.Event && info.nextParam != string.Empty)
			{
				//事件退出
				KBEngine.Event.registerOut("guide_next_event", this, "nextEvent");
			}

			//处理退出触发器， 无参数时 沿用个下个引导步骤流程， 带参数时 在这里处理
			if(info.quitMode == GuideQuitMode.Time)
			{
				float quitDelay;
				if(float.TryParse(info.quitParam, out quitDelay) && quitDelay != 0)
				{
					StartCoroutine(delayQuitGuide(quitDelay));
				}
			}else if(info.quitMode == GuideQuitMode.Event && info.quitParam != string.Empty)
			{
				KBEngine.Event.registerOut("guide_quit_event", this, "quitEvent");
			}
		}

		//触发进入此步引导的事件， 防止初始化之前没收到此事件
		string enterEvent = "guide_enter_" + sectionID + "_" + guideID + "_event";
		// For section 2, guide 5 the name is guide_enter_2_5_event; a next or quit info whose
		// param equals it reacts to the step being entered.
		KBEngine.Event.fireOut("guide_next_event", enterEvent);
		KBEngine.Event.fireOut("guide_quit_event", enterEvent);
		
		if(nextListenOnce)
		{
			hasNextListen = false;
		}
		
		if(quitListenOnce)
		{
			hasQuitListen = false;
		}
		
		KBEngine.Event.fireIn("freshguide", GuideSectionManager.instance.curSection, guideID, 1);
	}

	/// <summary>
	/// Raises the leave event.
	/// </summary>
	public virtual void onLeave()
	{		
		//注销所有事件
		string leaveEvent = "guide_quit_" + sectionID + "_" + guideID + "_event";
		// Listeners can match guide_quit_<section>_<guide>_event to react to this step ending.
		KBEngine.Event.fireOut("guide_next_event", leaveEvent);
		KBEngine.Event.fireOut("guide_quit_event", leaveEvent);
		
		KBEngine.Event.fireIn("freshguide", GuideSectionManager.instance.curSection, guideID, 0);

		// Cancels timers that have not fired yet, so a left step cannot advance or leave again
		// later.
		StopAllCoroutines();

		KBEngine.Event.deregisterOut(this);
	}

	/// <summary>
	/// Leaves at most once per call: the first quit info whose param equals the event name triggers
	/// onLeave.
	/// </summary>
	public void quitEvent(string eventName){
		if(quitListenOnce && hasQuitListen){
			return;
		}
		foreach(GuideQuitInfo info in quitInfos)
		{
			if(info.quitMode == GuideQuitMode.Event && info.quitParam == eventName)
			{
				onLeave();
				hasQuitListen = true;
				break;
			}
		}
	}

	public void nextEvent(string eventName){
		if(nextListenOnce && hasNextListen){
			return;
		}
		string param = string.Empty;
		foreach(GuideQuitInfo info in quitInfos)
		{
			if(info.nextMode == GuideQuitMode.Event && info.nextParam == eventName)
			{
				param = info.nextGuide;
				break;
			}
		}

		// nextGuide holds semicolon-separated indices, so "3;4" calls nextGuide(3) then
		// nextGuide(4). Pieces that are not integers are skipped, and an unmatched event leaves
		// param empty, so nothing is called. hasNextListen is set only when a manager existed.
		string[] ps = param.Split(';');
		foreach(string s in ps)
		{
			int index;
			if(int.TryParse(s, out index))
			{
				GuideManager manager = GuideSectionManager.instance.getGuideManager();
				if(manager != null)
				{
					manager.nextGuide(index);
					hasNextListen = true;
				}
			}
		}
	}

	/// <summary>
	/// Leaves the step once the delay ends, unless a quit already happened and quitListenOnce is
	/// set.
	/// </summary>
	private IEnumerator delayQuitGuide(float sec)
	{
		yield return new WaitForSeconds(sec);
		if(quitListenOnce && hasQuitListen)
		{
			yield break;
		}
		
		onLeave();
		hasQuitListen = true;
	}

	/// <summary>
	/// Same index handling as nextEvent, run after the delay.
	/// </summary>
	private IEnumerator delayNextGuide(float sec, string nextGuide)
	{
		yield return new WaitForSeconds(sec);
		
		if(nextListenOnce && hasNextListen)
		{
			yield break;
		}

		string[] param = nextGuide.Split(';');
		foreach(string s in param)
		{
			int index;
			if(int.TryParse(s, out index))
			{
				GuideManager manager = GuideSectionManager.instance.getGuideManager();
				if(manager != null)
				{
					manager.nextGuide(index);
					hasNextListen = true;
				}
			}
		}
	}
}
