namespace TaggerSharp
{
    /// <summary>
    /// Receives the current value of each field option that is read without a value.
    /// </summary>
    public interface IWriter
    {
        void WriteLine(string value);
    }
}
