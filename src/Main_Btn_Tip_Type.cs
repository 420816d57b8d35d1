namespace TDTank
{
    // 值为 MainPanelCtrl.onBtnResTips 的 iType, 即 MainBtnTipCtrl.setTipsType 的 case
    public enum Main_Btn_Tip_Type
    {
        ShowScore = 0,
        ShowStarBox = 1,
        ShowMoney = 2,
        ShowDiamond = 3,
    }
}
