namespace stick.dao
{
    /// <summary>
    /// 一个游戏存档(game_progress表的一行)；Server在遍历中直接修改，所以必须是引用类型
    /// </summary>
    public class game_progress
    {
        public int id;
        public int difficult;       //0简单 1困难 2地狱
        /// <summary>
        /// Counted in whole seconds; an int runs out after about 68 years.
        /// </summary>
        public int time;            //累计游戏时间(秒)
        public int upgradePoint;    //剩余技能点
        public int currLevel;       //第一个未完成的关卡
        public int isUnlimited;
        public int zombies;
    }
}
