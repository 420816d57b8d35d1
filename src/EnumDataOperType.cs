// 值为服务器 onPackOperRst 的 opType
public enum EnumDataOperType
{
    EnumDataOperType_BuyItem = 1,       //购买道具
    EnumDataOperType_ChangeItem = 2,    //修改道具
}
