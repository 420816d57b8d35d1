/*
 * Resource purchase record: price, purchase and reward types, reward count, name, icon and
 * language.
 */
using UnityEngine;

public struct resDataBuyInfo {
	 public int			resID;	
	 public uint		buyType;
	 public float		price;
	 public uint		getType;
	 public uint		getNum;
	 public string		name;
	 public string		icon;
	 public int			language;
}
