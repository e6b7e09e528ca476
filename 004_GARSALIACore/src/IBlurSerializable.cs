namespace GARSALIA.Core
{
    /// <summary>
    /// A type BlurSerializer can write; it also needs a [Blur] attribute and a protected
    /// constructor taking a BlurSerializer that reads what Serialize writes, in the same order.
    /// </summary>
    public interface IBlurSerializable
    {
        void Serialize(BlurSerializer s);
    }

    /// <summary>
    /// BlurSerializer calls OnGraphDeserialized once the whole object graph has been read.
    /// </summary>
    public interface IBlurSerializableWithCallback : IBlurSerializable
    {
        void OnGraphDeserialized(BlurSerializer s);
    }
}
