/*
 * Declares dialog outcomes and the callback shape that receives them; values run from OK at 0 to
 * ShopRequest at 9.
 */
using UnityEngine;

namespace stick.ui
{
    // 消息处理的回调函数
    public delegate void DialogAction(EDialogEvent msg);

    // 关心的消息
    public enum EDialogEvent
    {
        OK = 0, 
        Cancel,
        Close, 

        Resume,
        Pause,

        Continue,
        Retry,
        ReturnMap,

        ShopClose,
        ShopRequest,

    }
}
