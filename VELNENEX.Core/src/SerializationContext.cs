namespace VELNENEX.Core
{
    /// <summary>
    /// State passed through the _Serialize methods of the types. SerializeExprResults tells whether the
    /// results of expression fields are written too (network transfer, frozen objects) or left to be
    /// computed again after loading.
    /// </summary>
    public class SerializationContext
    {
        public SerializationContext(bool serializeExprResults)
        {
            SerializeExprResults = serializeExprResults;
        }

        public bool SerializeExprResults { get; set; }
    }
}
