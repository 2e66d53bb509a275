/*
 * Lists event source identifiers numbered from zero in declared order, with no explicit values.
 */
namespace stick.dao
{
        public enum EventSource
        {
                ESMainUI = 0,
                ESSignUI,
                ESRewardResult,

                ESShopUI,
                ESHelpUI,
                ESEquipmentUI,
                ESProgressUI,
                ESMapUI,
                ESLevelDesc,

                ESGamePause,
                ESGameResult,
                ESGameExit,

                ESEnterForground,
                /// <summary>
                /// ESCount is 13, which equals the number of entries above it.
                /// </summary>
                ESCount,

                ESEncourageA,
                ESEncourageB,
                ESEncourageC,
                ESEncourageD,
                ESEncourageE,
                ESEncourageF,
                /// <summary>
                /// ESAmount is 20, which equals the number of entries above it.
                /// </summary>
                ESAmount
        }
}
