/*
 * Turns KBEngine connection events and NetworkListener status changes into game-state changes. A
 * lost connection during Start or Gaming pauses time and shows a message box whose confirm or
 * close returns to Login; kicks and failed base-app relogins switch to Login at once, and
 * successful logins are passed to GameStateManager.
 */
using UnityEngine;
using KBEngine;

public class ConnectionManager : MonoBehaviour {
	
	public static ConnectionManager instance;
	private NetworkListener networkListener;

	void Awake()
	{
		// Set in Awake so other components can reach it from their Start.
		instance = this;
	}

	void Start () {
		KBEngine.Event.registerOut("onKicked", this, "onKicked");
		KBEngine.Event.registerOut("onDisableConnect", this, "onDisableConnect");
		KBEngine.Event.registerOut("onConnectStatus", this, "onConnectStatus");
		KBEngine.Event.registerOut("onLoginSuccessfully", this, "onLoginSuccessfully");
		KBEngine.Event.registerOut("onReLoginBaseappFailed", this, "onReLoginBaseappFailed");
		
		networkListener = this.gameObject.AddComponent<NetworkListener>();
		// Only a change to false is acted on; regaining the network does nothing here.
		networkListener.networkStatusChanged += (state) => { if (!state) onDisableConnect(); };
	}
	
	void OnDestroy()
	{
		KBEngine.Event.deregisterOut(this);
	}

	public void onConnectStatus(bool success)
	{
		//连接失败，连接异常，提示玩家并回到登录界面
		if(!success)
		{
			//连接失败，认为是服务器故障引起无法连接网关
			//提示玩家需要手动重进
			onDisableConnect();
		}
	}
	
	public void onDisableConnect()
	{
		Debug.Log("onDisableConnect，连接断开！！！");
		//在关卡界面掉线要提示回登录界面
		if(GameStateManager.instance.currentState == GameState.Start || GameStateManager.instance.currentState == GameState.Gaming)
		{
			GameStateManager.instance.hideLoadingPanel();
			// A time scale of 0 halts time-based updates behind the prompt; both buttons share
			// onOK, so time is restored before the switch to Login.
			Time.timeScale = 0;
			UnityEngine.Events.UnityAction onOK = () =>
			{
				Time.timeScale = 1;
				GameStateManager.instance.changeState(GameState.Login);
			};
			MsgboxManager.instance.setMsgboxInfo(LocalUtil.getText("Common.Sure"), LocalUtil.getText("Login.ConnectionErrorTile"), LocalUtil.getText("Login.ConnectionErrorTip"), onOK, onOK);
		}
	}
	
	public void onKicked(ushort failedcode)
	{
		Debug.Log("onKicked , 被踢出服务器");
		GameStateManager.instance.changeState(GameState.Login);
	}

	public void onLoginSuccessfully()
	{
		GameStateManager.instance.onLoginSuccessfully();
	}
	
	public void onReLoginBaseappFailed(ushort failCode)
	{
		Debug.Log("重新登陆失败！");
		GameStateManager.instance.changeState(GameState.Login);
	}
}
