/*
 * Plain data for one level, filled from the XML level node; GameBaseLayer.endGame reads its reward
 * and its success and failure texts.
 */
namespace stick.dao
{
    /// <summary>
    /// 一个关卡的配置(game_level_configure.xml的level节点)
    /// </summary>
    public class LevelConfigure
    {
        public int levelId;
        public int mapType;         //场景GameScene_{mapType}
        public int statueType;      //敌方雕像的样式，-1表示没有雕像，按时出兵
        public int reward;          //通关奖励的钻石
        public string name;
        public string desc;
        public string cond;
        public string str_succ;
        public string str_fail;
        public StageItem[][] stageInfo;     //[0]为默认出兵，之后依次为各个阶段
        public StageItem[] reinforcement;   //援军
    }
}
