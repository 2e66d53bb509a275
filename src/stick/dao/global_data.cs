namespace stick.dao
{
    /// <summary>
    /// 所有存档共用的数据：钻石和八种道具的数量
    /// </summary>
    public class global_data
    {
        public int diamond;
        /// <summary>
        /// Eight slots; a PropType value above 7 falls outside the array.
        /// </summary>
        public int[] propCount = new int[8];    //下标为PropType
    }
}
