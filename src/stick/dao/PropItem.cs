/*
 * Shop item record holding its price, name, description and PropType.
 */
namespace stick.dao
{
    /// <summary>
    /// 商店出售的道具
    /// </summary>
    public class PropItem
    {
        public int price;
        public string name;
        public string desc;
        public PropType type;
    }
}
