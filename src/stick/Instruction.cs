/*
 * Defines four instruction values, numbered 0 through 3 in declared order.
 */
namespace stick{ 
    public enum Instruction {
        Garrison = 0,
        Defense,
        Attack,
        Pause
    }
}
