using UnityEngine;

/// <summary>
/// 语音功能
/// </summary>
public class Voice : MonoBehaviour {

    /// <summary>
    /// Awake never assigns this, so it stays null unless something else sets it.
    /// </summary>
    public static Voice instance;
    void Awake()
    {
    }

    #region 录音设置

    /// <summary>
    /// Every method in this class is empty: calls are accepted and do nothing.
    /// </summary>
    void Update()
    {
    }

    void OnDestroy()
    {
    }

    private void setRecordSolo(bool isSolo)
    {    
    }

    /// <summary>
    /// 是否开启声音
    /// </summary>
    private void enableSound(bool isEnable)
    {
    }

    /// <summary>
    /// 开始录音——按下说话按钮的时候执行
    /// </summary>
    public void startRecord()
    {
    }

    /// <summary>
    /// 录音失败
    /// </summary>
    /// <param name="error"></param>
    public void recordFail(string error, bool localKey = true)
    {
    }

    /// <summary>
    /// 停止录音(按下取消按钮的时候调用)
    /// </summary>
	public void endRecord()
    {
    }

    /// <summary>
    /// 取消录音(当取消开始录制的录音)
    /// </summary>
    public void cancelRecord()
    {
    }


    /// <summary>
    /// 录音结束
    /// </summary>
    /// <param name="recordTime">录音时间</param>
    /// <param name="file">文件路径</param>
    public void recordSucess(float recordTime, string file)
    {
    }

    /// <summary>
    /// 转换成功
    /// </summary>
    /// <param name="file"></param>
    /// <param name="words"></param>
    public void convertSuccess(string file, string words)
    {
    }


    /// <summary>
    /// 转换失败
    /// </summary>
    /// <param name="file"></param>
    /// <param name="error"></param>
    public void convertFail(string file, string error)
    {
    }  

    /// <summary>
    /// 播放录音
    /// </summary>
    public void playVoiceByFile(string file)
    {
    }

    /// <summary>
    /// 播放网上的录音
    /// </summary>
    public void playVoiceByURL(string url)
    {
    }

    /// <summary>
    /// 停止播放
    /// </summary>
    public void stopVoice()
    {
    }

    /// <summary>
    /// 播放失败
    /// </summary>
    public void playFail()
    {
    }

    /// <summary>
    /// 播放开始
    /// </summary>
    public void playStart()
    {
    }

    /// <summary>
    /// 播放结束
    /// </summary>
    public void playEnd()
    {
    }

    /// <summary>
    /// 录音上传成功
    /// </summary>
    public void uploadSuccess(string file, string url)
    {
    }

    /// <summary>
    /// This always returns an empty string.
    /// </summary>
    private string getURL(string file)
    {
        return string.Empty;
    }

    /// <summary>
    /// 下载失败
    /// </summary>
    public void downloadFail()
    {
    }


    /// <summary>
    /// 下载成功——表示可以播放了
    /// </summary>
    /// <param name="file"></param>
    public void downloadSuccess(string file, string url)
    {
    }

    private void addURL(string file, string url)
    {
    }

    #endregion

    #region 删除当前录音
    /// <summary>
    /// 删除当前的录音
    /// </summary>
    public void deleteVoice()
    {
    }
    #endregion

    /// <summary>
    /// The maximum recording length, assumed to be in seconds since it is stored as a float.
    /// </summary>
    public static float maxTime = 10;
    private string curDownloadURL = null;
}
