/*
 * Carries values between scenes within one run: the chosen save, the level's global id, the
 * level's index on the map and a first-entry flag. One instance is created lazily and shared by
 * all callers. Nothing is stored, so every value is back to its default (-1 or true) after a
 * restart.
 */
namespace stick.dao
{
    /// <summary>
    /// 一次运行中在场景之间传递的临时配置，不写入数据库
    /// </summary>
    public class GameTmpConfigure
    {
        static GameTmpConfigure _instance = null;
        public static GameTmpConfigure getInstance()
        {
            if (_instance == null)
            {
                _instance = new GameTmpConfigure();
            }
            return _instance;
        }

        private int _selectedProgress = -1;     //选中的存档id
        private int _currentLevelId = -1;       //当前关卡的全局id(conf_game_level.id)
        private int _currLevelIndex = -1;       //当前关卡在地图上的序号
        /// <summary>
        /// Starts true and only enterGame clears it; nothing shown sets it back.
        /// </summary>
        private bool _isFirstEnter = true;

        private GameTmpConfigure() { }

        public int getSelectedProgress()
        {
            return _selectedProgress;
        }

        public void setSelectedProgress(int progressId)
        {
            _selectedProgress = progressId;
        }

        public void setCurrentLevel(int levelId)
        {
            _currentLevelId = levelId;
        }

        public int getCurrentLevelID()
        {
            return _currentLevelId;
        }

        /// <summary>
        /// mode与Server.getLevelId的isEndless相同(0为闯关)；levelIndex在通关时用来推进存档
        /// </summary>
        public void setCurrLevelInfo(int mode, int levelIndex)
        {
            // GameBaseLayer.endGame compares this index with the save's currLevel to decide
            // whether a win moves the save on.
            _currLevelIndex = levelIndex;
        }

        public int getCurrLevelIndex()
        {
            return _currLevelIndex;
        }

        public bool isFirstEnterGame()
        {
            return _isFirstEnter;
        }

        public void enterGame()
        {
            _isFirstEnter = false;
        }
    }
}
