/// <summary>
/// Plain value record linking a camp ID to small and large icon strings.
/// </summary>
public struct CampDataInfo {
	public int campID;
	public string iconSmall;
	public string iconLarge;
}
