// MD5 運算用的四個狀態值
internal struct ABCDStruct
{
    /// <summary>
    /// Public mutable fields of a value type, so assignment copies all four words.
    /// </summary>
    public uint A;
    public uint B;
    public uint C;
    public uint D;
}
