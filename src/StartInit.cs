/*
 * Sets up the lobby: it lists the panels to preload, queues a player refresh when returning from a
 * battle, shows the main and level-up panels, opens the guide text in guide mode and makes sure a
 * Voice component exists before the base initialisation runs. loadUIComplete then reacts to
 * individual panels as each finishes loading.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using KBEngine;
using Event = KBEngine.Event;

/// <summary>
/// 大厅初始化
/// </summary>
public class StartInit : InitBase
{
    protected override void Awake()
    {
        List<string> panels = new List<string>();
        panels.Add("RankPanel");
        panels.Add("HallPanel");
        panels.Add("ShopPanel");
        panels.Add("DailyTaskPanel");
        panels.Add("DailytaskTipsPanel");
        panels.Add("LevelUpgradePanel");
        preLoadPanel = panels;

        // The player refresh is queued only when the previous state was a battle.
        if (GameStateManager.instance.preState == GameState.Gaming)
        {
            this.updatePanelInfo.Add("updatePlayer");
        }

        UIManager.instance.showUI("Main/MainPanel", UIManager.instance.getMainUIRoot());
        UIManager.instance.showUI("Main/LevelUpgradePanel", UIManager.instance.getTipUIRoot());

        if (RoomManager.instance.isGuideMode())
        {
            StartCoroutine(loadGuidePanel());
        }

        if (!Global.instance.GetComponent<Voice>())
        {
            Global.instance.gameObject.AddComponent<Voice>();
        }

        // Panel lists are set before base.Awake, which counts them as tasks.
        base.Awake();
    }

    /// <summary>
    /// 加载引导界面
    /// </summary>
    /// <returns></returns>
    IEnumerator loadGuidePanel()
    {
        // Waits 0.1 s, then looks up the guide dialog by its full hierarchy path.
        yield return new WaitForSeconds(0.1f);
        GameObject guide_panel = GameObject.Find("gui_root/guide_panel/guide_dialog");
        LanguageType lang = GlobalConfig.instance.Language;
        // Only English and Chinese have guide text, so any other language shows nothing.
        switch (lang)
        {
            case LanguageType.en_US:
                UIManager.instance.showUI("Main/Guide_TextPanel_EN", guide_panel.transform);
                break;
            case LanguageType.zh_CN:
                UIManager.instance.showUI("Main/Guide_TextPanel_CN", guide_panel.transform);
                break;
        }
    }

    protected override void loadUIComplete(string uiName)
    {
        // Names are matched with Contains, so any panel name that includes these strings triggers
        // the branch.
        if (uiName.Contains("HallPanel"))
        {
            Event.fireOut("onLoadDailytaskTipsPanel");
        }
        else if (uiName.Contains("LevelUpgradePanel"))
            {
            // The level-up panel is hidden as soon as it has loaded.
            UIManager.instance.getPanelInTip<LevelUpgradeCtrl>().gameObject.SetActive(false);
            }
    }
}
