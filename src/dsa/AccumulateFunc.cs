/*
 * Declares two fold delegates: one combining same-typed values, one folding a value into a result.
 */
namespace dsa
{
    public delegate T AccumulateFunc<T>(T a, T b);

    public delegate TResult AccumulateFunc2<TResult, TValue>(TResult a, TValue b);
}
