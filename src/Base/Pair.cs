namespace Base
{
    /// <summary>
    /// Two values kept together: a callback and the thread it runs on, a request context and its
    /// died handler, a parameter's name and value.
    /// </summary>
    public class Pair<A, B>
    {
        public A First;
        public B Second;

        public Pair(A first, B second)
        {
            First = first;
            Second = second;
        }
    }
}
