using UnityEngine;

/// <summary>
/// Tank shop entry: ID, unsigned price, name, and image and animation resource strings.
/// </summary>
public struct tankDataBuyInfo {
	public int		tankID;
	public uint		price;
	public string	name;
	public string   activeBG;
	public string   deactBG;
	public string	imgName;
	public string	anim;
	public string	iconDisable;
}
