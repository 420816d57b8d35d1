/// <summary>
/// A default instance has sceneID zero and a null name, icon and address.
/// </summary>
public struct SceneDataInfo
{
	public int		sceneID;				//场景ID
	public string 	name;					//场景名字
	public string	icon;					//图片
	public string	resourceAddr;			//资源地址
}
