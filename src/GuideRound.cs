/*
 * Guide step that shows GuideRoundPanel under the base UI root, hides both turn-end banners and
 * picks the turn-start tip to display from type. It also makes sure a balance panel exists,
 * reusing a BalancePanelCtrl already in the base UI or loading Fight/BalancePanel hidden under it.
 * onLeave hides the round panel again.
 */
using UnityEngine;

/*
 * 引导-回合
 */
public class GuideRound : GuideBase
{
    public EffectType type;

    private GameObject roundObj;

    // 游戏开始我的回合
    private GameObject myselfTurnTip;

    // 教学的提示
    private GameObject teachTurnTip;

    // 敌人的回合
    private GameObject enemyTurnTip;

    // 回合结束成功
    private GameObject turnEndSucceed;

    // 回合失败
    private GameObject turnEndFailed;

    // balance
    private GameObject balanceObj;

    // Use this for initialization
    void Start ()
	{
	    
	}

    public override void onEnter()
    {
        base.onEnter();

        Transform baseUIRoot = UIManager.instance.getBaseUIRoot();
        // GuideRoundPanel must already be under the base UI root; if Find returns null, reading
        // .gameObject throws.
        roundObj = baseUIRoot.Find("GuideRoundPanel").gameObject;
        roundObj.SetActive(true);

        myselfTurnTip = roundObj.transform.Find("turn_begin/myself").gameObject;
        teachTurnTip = roundObj.transform.Find("turn_begin/teach").gameObject;
        enemyTurnTip = roundObj.transform.Find("turn_begin/enemy").gameObject;
        turnEndSucceed = roundObj.transform.Find("turn_end_succeed").gameObject;
        turnEndFailed = roundObj.transform.Find("turn_end_failed").gameObject;

        turnEndSucceed.SetActive(false);
        turnEndFailed.SetActive(false);

        // StartBattleEffect hides all three tips; any other type value leaves them as they were.
        switch(type)
        {
            case EffectType.MyTurnEffect:
                myselfTurnTip.SetActive(true);
                enemyTurnTip.SetActive(false);
                teachTurnTip.SetActive(false);
                break;
            case EffectType.EnemyEffect:
                myselfTurnTip.SetActive(false);
                enemyTurnTip.SetActive(true);
                teachTurnTip.SetActive(false);
                break;
            case EffectType.TeachEffect:
                myselfTurnTip.SetActive(false);
                enemyTurnTip.SetActive(false);
                teachTurnTip.SetActive(true);
                break;
            case EffectType.StartBattleEffect:
                myselfTurnTip.SetActive(false);
                enemyTurnTip.SetActive(false);
                teachTurnTip.SetActive(false);
                break;
        }

        // balanceObj is kept across entries, so the lookup or load runs again only while no panel
        // has been obtained.
        if(balanceObj == null)
        {
            loadGuideBalancePanel();
        }

    }

    public override void onLeave()
    {
        base.onLeave();
        if (roundObj)
        {
            roundObj.SetActive(false);
        }
    }

    // 加载结算界面
    void loadGuideBalancePanel()
    {
        // 首先判断界面是否已经存在了
        BalancePanelCtrl panel = UIManager.instance.getPanelInBase<BalancePanelCtrl>();
        if(panel != null)
        {
            balanceObj = panel.gameObject;
            return;
        }

        // Passing false to SetParent keeps the loaded panel's own layout values relative to the UI
        // root.
        ResourceLoader.loadUIResource("Fight/BalancePanel", (GameObject go) =>
        {
            balanceObj = go;
            balanceObj.transform.SetParent(UIManager.instance.getBaseUIRoot(), false);
            balanceObj.SetActive(false);
        });
    }
}
