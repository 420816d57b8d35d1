// 值为服务器 onPackOperRst 的 opResult
public enum EnumDataOperErrCode
{
    EnumDataOperErrCode_Success = 0,
}
