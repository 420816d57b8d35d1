namespace KBEngine
{
	// 值为 SceneEntity.getTankAttrList() 的下标 (1..9, 0 不用)
	public enum EnumTankAttribute
	{
		/// <summary>
		/// Values are used directly as list indexes, so renumbering them changes which attribute is
		/// read.
		/// </summary>
		EnMoveDist = 1,         //每回合移动距离
		EnMoveCost = 2,         //移动单位距离的消耗
		EnMinGunAngle = 3,      //炮的最小角度
		EnMaxGunAngle = 4,      //炮的最大角度
		EnMaxObscaleAngle = 5,  //坡度上限
	}
}
