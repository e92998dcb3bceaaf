namespace DalnoLin.SSIS
{
    /// <summary>
    /// Interface for objects that can encode their state as a string and
    /// restore it from that string.
    /// </summary>
    public interface ISerializableObject
    {
        /// <summary>
        /// Encode the object's state as a string so that it can be stored in the package
        /// metadata.
        /// </summary>
        /// <returns></returns>
        string EncodeToString();

        /// <summary>
        /// Reconstitute the object from information encoded by a prior call
        /// to EncodeToString.
        /// </summary>
        /// <param name="encodedSerializableObject"></param>
        void DecodeFromString(string encodedSerializableObject);
    } // end of ISerializableObject
} // end of namespace DalnoLin.SSIS
