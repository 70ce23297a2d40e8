namespace BaseClasses
{
    /// <summary>The backing store of a ThreadSafeDictionaryWrapper: hashed, or sorted by key.</summary>
    public enum ThreadSafeDictionaryWrapperMode
    {
        Standard,
        Sorted
    }
}
