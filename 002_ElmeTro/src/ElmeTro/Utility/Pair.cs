/*
 * A mutable holder of two values of any types; both can be read and replaced after construction.
 */
namespace ElmeTro.Utility
{
    public class Pair<T1, T2>
    {
        private T1 m_first;
        private T2 m_second;

        public Pair(T1 first, T2 second)
        {
            m_first = first;
            m_second = second;
        }

        public T1 First
        {
            get { return m_first; }
            set { m_first = value; }
        }

        public T2 Second
        {
            get { return m_second; }
            set { m_second = value; }
        }
    }
}
