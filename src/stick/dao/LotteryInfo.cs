using System;

namespace stick.dao{
	//抽奖信息类
	[Serializable]
	public struct LotteryInfo{
		public long ticks;          //上次抽奖的时间
		public int  use_Times;      //可用的抽奖次数
		public int  enc_Times;      //鼓励次数的累积
		public int  i_Type;         //鼓励类型
	}
}
