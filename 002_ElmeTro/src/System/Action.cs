namespace System
{
    /// <summary>
    /// See Microsoft documentation on Action.
    /// </summary>
    /// <param name="t1">generic parameter 1</param>
    /// <param name="t2">generic parameter 2</param>
    public delegate void Action<T1, T2>(T1 t1, T2 t2);
    /// <summary>
    /// See Microsoft documentation on Action.
    /// </summary>
    /// <param name="t1">generic parameter 1</param>
    /// <param name="t2">generic parameter 2</param>
    /// <param name="t3">generic parameter 3</param>
    public delegate void Action<T1, T2, T3>(T1 t1, T2 t2, T3 t3);
}
