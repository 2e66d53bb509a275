/*
 * Contract for objects with a settable uuid string and a parameterless updateMoney call.
 */
namespace stick{
    public interface IUpdateMoney {
        string uuid{ get; set; }
        void updateMoney();
    }
}
