/*
 * Holds two values of one type under two sets of names: x and bottom both read and write the first
 * value, and y and top both read and write the second.
 */
namespace dsa
{
    public class Pair<T>
    {
        private T _first;
        private T _second;
        public Pair(T _a_x_b, T _a_y_t)
        {
            _first = _a_x_b; _second = _a_y_t;
        }

        public T x
        {
            set { _first = value; }
            get { return _first; }
        }

        public T y
        {
            set { _second = value; }
            get { return _second; }
        }

        public T bottom
        {
            set { _first = value; }
            get { return _first; }
        }

        public T top
        {
            set { _second = value; }
            get { return _second; }
        }

    }
}
